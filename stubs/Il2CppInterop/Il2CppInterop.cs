// Stand-in for Il2CppInterop and Il2CppSystem: in the game these wrap objects of the IL2CPP runtime;
// here they are plain managed types with the members the mod calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime
{
    public class Il2CppObjectBase
    {
        // In IL2CPP a cast needs the runtime's type check; here it is an ordinary one.
        public T TryCast<T>() where T : class => this as T;

        public Type GetIl2CppType() => GetType();
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStructArray<T> : IEnumerable<T> where T : struct
    {
        private readonly T[] _items;

        public Il2CppStructArray(long length) => _items = new T[length];

        private Il2CppStructArray(T[] items) => _items = items;

        public int Length => _items.Length;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public static implicit operator Il2CppStructArray<T>(T[] items) => items == null ? null : new Il2CppStructArray<T>(items);

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}

namespace Il2CppSystem.Collections.Generic
{
    // The game's lists live in the IL2CPP runtime; a managed list does the same work here.
    public class List<T> : System.Collections.Generic.List<T>
    {
    }
}
