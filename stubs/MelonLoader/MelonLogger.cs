// Stand-in for MelonLoader's logger: one line per message on the console, tagged with the mod's name.
using System;

namespace MelonLoader;

public static class MelonLogger
{
    public class Instance
    {
        private readonly string _name;

        public Instance(string name) { _name = name; }

        public void Msg(string msg) { Console.Out.WriteLine("[" + _name + "] " + msg); }
        public void Warning(string msg) { Console.Out.WriteLine("[" + _name + "] [Warning] " + msg); }
        public void Error(string msg) { Console.Out.WriteLine("[" + _name + "] [Error] " + msg); }
    }
}
