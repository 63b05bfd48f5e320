using System;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using UnityEngine;

namespace WaterparkSnacks
{
    /// The class BepInEx loads: binds the settings and adds the per-frame driver.
    [BepInPlugin("WaterparkSnacks", "WaterparkSnacks", "1.0.0")]
    public class Plugin : BasePlugin
    {
        internal static ManualLogSource L;

        public override void Load()
        {
            L = Log;
            Eater.Bind(Config);
            AddComponent<Driver>();
            L.LogInfo("WaterparkSnacks loaded: look at a food stall or hold a snack and press E");
        }
    }

    /// Runs Eater every frame for the local player, and cleans up when that player leaves the scene.
    internal sealed class Driver : MonoBehaviour
    {
        PlayerCharacter _player;

        public Driver(IntPtr ptr) : base(ptr) { }

        void Update()
        {
            var p = PlayerCharacter.Local;
            // A destroyed player compares equal to null, so it counts as gone too.
            if (!ReferenceEquals(_player, null) && (p == null || p != _player)) Eater.Cleanup();
            _player = p == null ? null : p;
            Eater.Tick(p);
        }

        void LateUpdate() => Eater.LateTick(PlayerCharacter.Local);
    }
}
