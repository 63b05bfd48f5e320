/*
 * Checks the plugin's settings and prompts. A first start writes a [Snacks] section with default
 * values, and an edited file changes the meal length and the boost. The stall prompt follows the
 * stock and the language. No prompt and no meal appear without a stall in reach, and no boost
 * survives the player leaving mid-meal.
 */
using System.IO;
using I2.Loc;
using UnityEngine;
using Xunit;
using static Host;

public class PluginTests
{
    [Fact]
    public void SettingsAreBoundWithDefaultsAndEditedValuesAreUsed()
    {
        Start();
        var text = File.ReadAllText(Cfg);
        Assert.StartsWith("[Snacks]", text);
        foreach (var line in new[] { "Reach = 3", "EatSeconds = 4", "SpeedBoost = 1.2", "SpeedBoostSeconds = 30" })
            Assert.Contains(line, text);

        var park = Start(cfg: "[Snacks]\nEatSeconds = 2\nSpeedBoost = 1.5\n");
        PressE();
        // With EatSeconds at 2 the boost must be absent at 1.9 s but present, at 1.5, by 2.2 s.
        Frames(1.9f);
        Assert.Equal(1f, Speed(park));
        Frames(0.3f);
        Assert.Equal(1.5f, Speed(park));
    }

    [Theory]
    [InlineData("hotdog_stand", 2, "en", "Eat: Hot dog")]
    [InlineData("lemonade_stand", 2, "en", "Drink: Lemonade")]
    [InlineData("hotdog_stand", 0, "en", "Sold out")]
    [InlineData("hotdog_stand", 2, "ru", "Съесть: Хот-дог")]
    [InlineData("hotdog_stand", 0, "ru", "Автомат пуст")]
    public void StallPrompt(string prefab, int stock, string language, string prompt)
    {
        var park = Start(prefab, stock);
        LocalizationManager.CurrentLanguageCode = language;
        var shown = Prompts(park);
        Frames(0.2f);
        Assert.Equal(new[] { prompt }, shown);
    }

    [Theory]
    [InlineData("away")]
    [InlineData("beyond reach")]
    [InlineData("game interaction")]
    public void NoPromptAndNoMealWithoutAStallInReach(string how)
    {
        var park = Start();
        var shown = Prompts(park);
        Frames(0.2f);
        Assert.Equal("Eat: Hot dog", shown[^1]);
        shown.Clear();
        // Turning the camera around, or moving the stall to a depth of 4 past the default Reach of
        // 3, takes the stall out of reach.
        if (how == "away") Camera.main.transform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);
        if (how == "beyond reach") park.Stall.transform.localPosition = new Vector3(0, 1, 4);
        if (how == "game interaction") park.Player.InteractionSystem.CurrentInteractable = park.Stall;
        Frames(0.2f);
        // Our prompt is wiped, but never over the game's own.
        Assert.Equal(how == "game interaction" ? new string[0] : new[] { "" }, shown);
        PressE();
        Frames(0.2f);
        // E does nothing in any of the three cases, so the stall keeps both items.
        Assert.Equal(2, park.Stall.CurrentStockCount);
    }

    [Fact]
    public void LeavingMidMealResetsTheMeal()
    {
        var park = Start("burger_stand");
        Object.Destroy(park.Hotdog);
        PressE();
        Frames(1f);
        Object.Destroy(park.Player.gameObject);           // the player leaves the scene
        var next = Park.Build("hotdog_stand", 2);         // and the next scene spawns its own
        // At 5 s, well past the 4 s meal, the new player is at normal speed. The abandoned meal
        // neither finishes nor carries its boost over.
        Frames(5f);
        Assert.Equal(1f, Speed(next));
    }
}
