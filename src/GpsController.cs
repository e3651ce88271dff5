/*
 * Hosts the GPS logic in a Unity component registered with Il2Cpp. EnsureCreated makes one
 * GameObject carrying it, Update builds a GpsCore lazily on the first frame and drives it every
 * frame, and OnDestroy tears the core down. Exceptions from a frame are caught so one failure does
 * not stop later frames, and their logging is throttled.
 */
using System;
using MelonLoader;
using UnityEngine;

namespace LannoVio
{
    [RegisterTypeInIl2Cpp]
    public class GpsController : MonoBehaviour
    {
        /// <summary>
        /// Il2Cpp-registered types need this pointer constructor so the runtime can wrap the native
        /// object.
        /// </summary>
        public GpsController(IntPtr ptr) : base(ptr) { }

        private static GpsController s_instance;
        private GpsCore _core;
        private int _errorCount;
        private float _nextErrorLog;

        internal static void EnsureCreated()
        {
            if (s_instance != null) return;
            var go = new GameObject("LannoVio");
            s_instance = go.AddComponent<GpsController>();
            GpsMod.Log.Msg("GPS controller created.");
        }

        private void Update()
        {
            try
            {
                if (_core == null) _core = new GpsCore(gameObject);
                _core.Update();
            }
            catch (Exception ex)
            {
                _errorCount++;
                // The first five errors are always logged; after that at most one per 10 seconds
                // of unscaled time, so an error thrown every frame logs #1–#5 and then roughly one
                // more every 10 s.
                if (_errorCount <= 5 || Time.unscaledTime >= _nextErrorLog)
                {
                    _nextErrorLog = Time.unscaledTime + 10f;
                    GpsMod.Log.Error($"Update error #{_errorCount}: {ex}");
                }
            }
        }

        private void OnDestroy()
        {
            try { _core?.Destroy(); }
            catch (Exception ex) { GpsMod.Log.Error("Cleanup error: " + ex); }
            _core = null;
            // Cleared only while it still points to this component, so EnsureCreated can later
            // build a fresh controller.
            if (s_instance == this) s_instance = null;
        }
    }
}
