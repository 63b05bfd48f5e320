// The host's part: loads the mod as BepInEx does, builds a tiny scene with the game's pieces, looks
// at the stall, presses E and steps frames at 60 per second until the meal and the boost are over.
// Arguments: the stall's prefab name (default hotdog_stand) and its stock (default 2).
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using WaterparkSnacks;

/// <summary>
/// Holds what the host and the tests read back after Build: the local player, the stall, and two
/// food items typed as hotdog and lemonade.
/// </summary>
public sealed class Park
{
    public PlayerCharacter Player;
    public ShopInteraction Stall;
    public ItemSO Hotdog, Lemonade;

    /// <summary>
    /// With a null parent the object stays at the scene root, so at is then its world position.
    /// </summary>
    static GameObject Node(string name, Transform parent, Vector3 at)
    {
        var g = new GameObject(name);
        g.transform.parent = parent;
        g.transform.localPosition = at;
        return g;
    }

    static ItemSO Item(string name, EItemType type, GameObject prefab)
        => new ItemSO { name = name, Slot = EItemSlot.Hand, Type = type, ItemPrefab = prefab };

    static GameObject Food(string name)
    {
        var g = new GameObject(name);
        g.AddComponent<Renderer>();
        return g;
    }

    /// The local player at the origin facing +z, and a stall 2 m ahead.
    public static Park Build(string prefab, int stock)
    {
        var park = new Park();
        var body = new GameObject("Player");
        // The player is also published as PlayerCharacter.Local, which the mod's Driver reads
        // every frame and passes to Eater.
        var p = park.Player = PlayerCharacter.Local = body.AddComponent<PlayerCharacter>();
        // TickEat stops any meal for a player that is not the owner.
        p.IsOwner = true;
        p.CameraSystem = body.AddComponent<CameraSystem>();
        p.PlayerMovementController = body.AddComponent<PlayerMovementController>();
        p.InteractionSystem = body.AddComponent<InteractionSystem>();
        p.InteractionSystem.OnInteractionUpdatedEvent += text => Console.WriteLine($"HUD: \"{text}\"");
        p.InventorySystem = body.AddComponent<InventorySystem>();
        // The same Hands item is both the held item and the empty-hands marker, so the player
        // starts with nothing in hand.
        p.InventorySystem.CurrentlyHoldItem = p.InventorySystem.HandsSO = Item("Hands", EItemType.None, null);
        Node("Camera", body.transform, new Vector3(0, 1.6f, 0)).AddComponent<Camera>();
        p.Animator = body.AddComponent<Animator>();
        // The head sits 5 cm above the camera; the arm chain puts the right hand, the bone under
        // which InventorySystem places equipped items, at (0.2, 0.92, 0), since 1.45 - 0.28 - 0.25
        // = 0.92.
        p.Animator.bones[HumanBodyBones.Head] = Node("Head", body.transform, new Vector3(0, 1.65f, 0)).transform;
        var upper = Node("RightUpperArm", body.transform, new Vector3(0.2f, 1.45f, 0)).transform;
        var lower = Node("RightLowerArm", upper, new Vector3(0, -0.28f, 0)).transform;
        p.Animator.bones[HumanBodyBones.RightUpperArm] = upper;
        p.Animator.bones[HumanBodyBones.RightLowerArm] = lower;
        p.Animator.bones[HumanBodyBones.RightHand] = Node("RightHand", lower, new Vector3(0, -0.25f, 0)).transform;
        Cursor.lockState = CursorLockMode.Locked;
        new GameObject("VFX").AddComponent<VFXManager>();

        var stall = Node("FoodStall", null, new Vector3(0, 1, 2));
        // The box spans x -0.75..0.75, y 0..2 and z 1.5..2.5, so a ray from the camera at (0, 1.6,
        // 0) along +z meets it 1.5 m out.
        stall.AddComponent<Collider>().size = new Vector3(1.5f, 2, 1);
        var shop = park.Stall = stall.AddComponent<ShopInteraction>();
        shop.IsSpawned = true;
        // The stall's food prefab carries the name given as the first argument, and the shop item
        // points at that same object.
        shop.FoodItemPrefab = Food(prefab);
        shop.ShopItemSO = Item(prefab, EItemType.None, shop.FoodItemPrefab);
        shop.CurrentStockCount = stock;
        park.Hotdog = Item("Hotdog", EItemType.Hotdog, Food("hotdog"));
        park.Lemonade = Item("Lemonade", EItemType.Lemonade, Food("lemonade"));
        return park;
    }

    static void Main(string[] args)
    {
        new Plugin().Load();
        // A second argument that is not a whole number makes int.Parse throw after the mod has
        // loaded but before the scene is built.
        var park = Build(args.Length > 0 ? args[0] : "hotdog_stand", args.Length > 1 ? int.Parse(args[1]) : 2);
        park.Player.CameraSystem.CurrentCameraMode = CameraSystem.ECameraMode.ThirdPerson;
        var speed = park.Player.PlayerMovementController;
        int stock = park.Stall.CurrentStockCount;
        // The 120 s cap is 7,200 frames at the default step; the loop ends sooner if the
        // multiplier changes and then returns to 1.
        float mult = speed.SpeedMultiplayer, end = Time.unscaledTime + 120f;
        Console.WriteLine($"stock {stock}, speed x{mult}");
        for (int frame = 0; Time.unscaledTime < end; frame++)
        {
            // The press is set before the frame's step, so the mod's Update sees it during that
            // frame, and Engine.Step clears it afterwards.
            if (frame == 10) { Console.WriteLine("E pressed"); Keyboard.current.eKey.Press(); }
            Engine.Step();
            // The message prints the old count before the assignment inside it updates stock,
            // because interpolation holes are evaluated left to right.
            if (park.Stall.CurrentStockCount != stock) Console.WriteLine($"{Time.unscaledTime:F2}s stock {stock} -> {stock = park.Stall.CurrentStockCount}");
            if (speed.SpeedMultiplayer == mult) continue;
            Console.WriteLine($"{Time.unscaledTime:F2}s speed x{mult} -> x{mult = speed.SpeedMultiplayer}");
            // The multiplier starts at 1, so coming back to 1 means a boost began and has now
            // ended.
            if (mult == 1f) break;
        }
    }
}
