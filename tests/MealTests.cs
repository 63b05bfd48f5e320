/*
 * Drives the snack feature through a scripted park. Each test starts a scene, presses E to buy or
 * eat, and advances simulated time with Frames. It then checks the stall's stock, the held item,
 * the food object and the player's speed. Timings follow the default settings: a four-second meal
 * in three bites, then a 1.2 speed boost that lasts 30 seconds. The frame counts are picked to
 * land just before or just after those edges.
 */
using UnityEngine;
using Xunit;
using static Host;

public class MealTests
{
    [Fact]
    public void StallMealPutsTheItemInHandEatsItInThreeBitesAndBoostsWithoutCompounding()
    {
        var park = Start();
        var inv = park.Player.InventorySystem;
        PressE();
        Frames(0.1f);
        Assert.Equal(1, park.Stall.CurrentStockCount);
        Assert.Equal(park.Stall.ShopItemSO, inv.CurrentlyHoldItem);
        var food = inv.CurrentItemLogic.transform;
        // At 1.5 s one bite of about 1.33 s has passed, so the food has shrunk to two thirds of
        // its size.
        Frames(1.4f);
        Assert.Equal(2f / 3f, food.localScale.x, 3);       // one bite of three
        Frames(2.6f);
        Assert.True(food == null);
        Assert.Equal(inv.HandsSO, inv.CurrentlyHoldItem);
        Assert.Equal(1.2f, Speed(park));

        // Tracing the clock: the first meal ran from 0 to 4 s, and its boost lasts until about 34
        // s. The second meal starts at 4.3 s and ends near 8.3 s.
        Frames(0.2f);
        PressE();
        Frames(4.2f);
        Assert.Equal(0, park.Stall.CurrentStockCount);
        Assert.Equal(1.2f, Speed(park));                  // not 1.44
        Frames(26f);                                      // past the first boost's end
        // At 34.5 s the first boost would have run out, yet speed holds because the second meal
        // restarted the 30 s timer. By 39.5 s that boost has ended too.
        Assert.Equal(1.2f, Speed(park));
        Frames(5f);
        Assert.Equal(1f, Speed(park));
    }

    [Theory]
    [InlineData("soda_machine", "Lemonade")]
    [InlineData("burger_stand", "Hotdog")]
    public void StallModelIsShownOverACarrier(string prefab, string carrier)
    {
        var park = Start(prefab);
        var inv = park.Player.InventorySystem;
        PressE();
        Frames(0.5f);
        Assert.Equal(carrier, inv.CurrentlyHoldItem.name);
        var item = inv.CurrentItemLogic.gameObject;
        // The carrier's own renderer is hidden, and the stall's model is parented under it and
        // shown in its place.
        Assert.False(item.GetComponentsInChildren<Renderer>(false)[0].enabled);
        Assert.Equal(item.transform, Food().transform.parent);
        Assert.True(Food().GetComponentsInChildren<Renderer>(false)[0].enabled);
        Frames(4f);
        Assert.Null(Food());
        // The carrier is lent only for the meal and is gone from the inventory once the meal is
        // eaten.
        Assert.False(inv.HasItem(inv.CurrentlyHoldItem));
        Assert.Equal(1.2f, Speed(park));
    }

    [Fact]
    public void WithoutACarrierACopyIsEatenOnTheHandBone()
    {
        var park = Start("burger_stand");
        // Removing the hotdog carrier and the right-hand bone leaves nowhere to show the food.
        Object.Destroy(park.Hotdog);
        var bones = park.Player.Animator.bones;
        var hand = bones[HumanBodyBones.RightHand];
        bones.Remove(HumanBodyBones.RightHand);
        PressE();
        PressE();
        Assert.Equal(2, park.Stall.CurrentStockCount);      // nothing to eat on: the stall keeps its stock
        // With the bone restored, a copy of the food is parented straight to the hand.
        bones[HumanBodyBones.RightHand] = hand;
        PressE();
        Assert.Equal(hand, Food().transform.parent);
        Assert.Equal(1, park.Stall.CurrentStockCount);
        Frames(4.1f);
        Assert.Null(Food());
        Assert.Equal(1.2f, Speed(park));
    }

    [Fact]
    public void HeldSnackIsEatenWithoutStock()
    {
        var park = Start();
        var inv = park.Player.InventorySystem;
        var popcorn = Popcorn();
        inv.AddItem(popcorn);
        // A held snack turns the prompt into an eat prompt even with the stall in reach. Eating it
        // leaves the stall's stock of 2 untouched.
        var shown = Prompts(park);
        Frames(0.2f);
        Assert.Equal("Eat: Popcorn", shown[^1]);
        PressE();
        Frames(4.2f);
        Assert.False(inv.HasItem(popcorn));
        Assert.Equal(2, park.Stall.CurrentStockCount);
        Assert.Equal(1.2f, Speed(park));
    }

    [Theory]
    [InlineData("never equipped")]
    [InlineData("stall item taken out")]
    [InlineData("own snack taken out")]
    public void CancelledMealGivesNoBoostAndTakesBackOnlyTheTemporaryItem(string how)
    {
        var park = Start();
        var inv = park.Player.InventorySystem;
        var own = Popcorn();
        if (how == "own snack taken out") { inv.AddItem(own); Frames(0.2f); }
        // Disabling the inventory keeps the stall item from ever being equipped.
        if (how == "never equipped") inv.enabled = false;
        PressE();
        Frames(1f);
        if (how != "never equipped") inv.CurrentlyHoldItem = inv.HandsSO;    // the player switches items
        Frames(1f);
        // Only the player's own snack survives the cancel, and the stall item is gone in every
        // case. At 6 s, past the 4 s meal, speed is still 1.
        Assert.Equal(how == "own snack taken out", inv.HasItem(own));
        Assert.False(inv.HasItem(park.Stall.ShopItemSO));
        Frames(4f);
        Assert.Equal(1f, Speed(park));
    }

    [Theory]
    [InlineData(0, false)]
    [InlineData(2, true)]
    public void EmptyOrRestockingStallDeclines(int stock, bool restocking)
    {
        var park = Start(stock: stock);
        park.Stall.IsRestocking = restocking;
        Frames(0.2f);
        // Zero stock and restocking with stock both refuse the sale: the stock is unchanged and
        // the hands stay empty.
        PressE();
        Frames(0.2f);
        Assert.Equal(stock, park.Stall.CurrentStockCount);
        Assert.Equal(park.Player.InventorySystem.HandsSO, park.Player.InventorySystem.CurrentlyHoldItem);
    }

    [Theory]
    [InlineData(CameraSystem.ECameraMode.ThirdPerson, 3)]
    [InlineData(CameraSystem.ECameraMode.FirstPerson, 0)]
    public void CrumbsFallEachBiteInThirdPersonAndTheHandGoesToTheMouth(CameraSystem.ECameraMode mode, int crumbs)
    {
        var park = Start();
        park.Player.CameraSystem.CurrentCameraMode = mode;
        var hand = park.Player.Animator.GetBoneTransform(HumanBodyBones.RightHand);
        var head = park.Player.Animator.GetBoneTransform(HumanBodyBones.Head);
        float atRest = Vector3.Distance(hand.position, head.position);
        PressE();
        // At 0.7 s the first bite is about half done, so the hand should be more than 0.3 nearer
        // the head.
        Frames(0.7f);                                     // mid-bite
        Assert.True(Vector3.Distance(hand.position, head.position) < atRest - 0.3f);
        Frames(3.6f);
        // By 4.3 s all three bites are done. That gives one spawned effect per bite in third
        // person and none in first person.
        Assert.Equal(crumbs, VFXManager.Instance.Spawned.Count);
    }
}
