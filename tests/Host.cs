using System.Collections.Generic;
using System.IO;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.InputSystem;
using WaterparkSnacks;
using Xunit;

// The mod and the stand-in engine hold static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// The host's part for a test: a fresh scene with the example's pieces, the mod loaded, and frames.
static class Host
{
    public const string Cfg = "BepInEx/config/WaterparkSnacks.cfg";

    /// The last test's player leaves (the mod cleans up), every object goes, and the mod loads anew.
    public static Park Start(string prefab = "hotdog_stand", int stock = 2, string cfg = null)
    {
        PlayerCharacter.Local = null;
        Engine.Step();
        foreach (var o in Resources.FindObjectsOfTypeAll(typeof(Object))) Object.Destroy(o);
        LocalizationManager.CurrentLanguageCode = "en";
        Frames(1f);                                     // the mod reads the language once a second
        Directory.CreateDirectory("BepInEx/config");
        File.Delete(Cfg);
        if (cfg != null) File.WriteAllText(Cfg, cfg);
        new Plugin().Load();
        return Park.Build(prefab, stock);
    }

    public static void Frames(float seconds)
    {
        for (float end = Time.unscaledTime + seconds; Time.unscaledTime < end;) Engine.Step();
    }

    public static void PressE()
    {
        Keyboard.current.eKey.Press();
        Engine.Step();
    }

    public static List<string> Prompts(Park park)
    {
        var shown = new List<string>();
        park.Player.InteractionSystem.OnInteractionUpdatedEvent += shown.Add;
        return shown;
    }

    public static ItemSO Popcorn() => new() { name = "popcorn", Slot = EItemSlot.Hand, ItemPrefab = new GameObject("popcorn") };

    /// The food model the mod shows, on a carrier or on the hand bone.
    public static GameObject Food()
        => (GameObject)Resources.FindObjectsOfTypeAll(typeof(GameObject)).FirstOrDefault(o => o.name == "WaterparkSnacks_Food");

    public static float Speed(Park park) => park.Player.PlayerMovementController.SpeedMultiplayer;
}
