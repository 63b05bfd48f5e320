// Stand-in for the game's own types, which no registry serves: the local player and its systems,
// food stalls, items and the VFX manager, holding state and doing only what the members say.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum AttachLocation { RightHand }
public enum EItemSlot { None, Hand }
public enum EItemType { None, Hotdog, Lemonade }
public enum EVFXType { VFX_GameItemPickUp }

public class ItemSO : UnityEngine.Object
{
    public EItemSlot Slot;
    public EItemType Type;
    public GameObject ItemPrefab;
}

public class PlayerCharacter : MonoBehaviour
{
    public static PlayerCharacter Local;
    public bool IsOwner;
    public InteractionSystem InteractionSystem;
    public InventorySystem InventorySystem;
    public CameraSystem CameraSystem;
    public Animator Animator;
    public PlayerMovementController PlayerMovementController;

    /// The right hand is the rig's right-hand bone.
    public Transform GetAttachmentLocation(AttachLocation location)
        => Animator != null ? Animator.GetBoneTransform(HumanBodyBones.RightHand) : null;
}

public class InteractionSystem : MonoBehaviour
{
    /// The HUD shows the text it is invoked with.
    public Action<string> OnInteractionUpdatedEvent;
    /// The game's own interaction in progress; null when none.
    public MonoBehaviour CurrentInteractable;
}

public class InventorySystem : MonoBehaviour
{
    /// HandsSO is the item that stands for empty hands.
    public ItemSO CurrentlyHoldItem, HandsSO;
    /// The equipped item's object in the hand.
    public Component CurrentItemLogic;
    ItemSO _item;
    bool _equipping;

    /// The item goes into the right hand at the next Update, as the game equips it a frame later.
    public void AddItem(ItemSO so) { _item = so; _equipping = true; }

    public bool HasItem(ItemSO so) => _item != null && _item == so;

    public void RemoveTemporaryItem()
    {
        if (CurrentItemLogic != null) Destroy(CurrentItemLogic.gameObject);
        CurrentItemLogic = null;
        CurrentlyHoldItem = HandsSO;
        _item = null;
        _equipping = false;
    }

    void Update()
    {
        if (!_equipping) return;
        _equipping = false;
        var hand = GetComponentInParent<PlayerCharacter>().GetAttachmentLocation(AttachLocation.RightHand);
        CurrentItemLogic = Instantiate(_item.ItemPrefab, hand, false).transform;
        CurrentlyHoldItem = _item;
    }
}

public class CameraSystem : MonoBehaviour
{
    public enum ECameraMode { FirstPerson, ThirdPerson }
    public ECameraMode CurrentCameraMode;
}

public class PlayerMovementController : MonoBehaviour
{
    public float SpeedMultiplayer { get; private set; } = 1f;
    public void SetSpeedMultiplayer(float multiplier) => SpeedMultiplayer = multiplier;
}

public class ShopInteraction : MonoBehaviour
{
    public bool IsSpawned;
    public GameObject FoodItemPrefab;
    public int CurrentStockCount;
    public bool IsRestocking;
    public ItemSO ShopItemSO;

    /// Takes one unit of stock.
    public void RequestStockConsume_Rpc(bool value)
    {
        if (CurrentStockCount > 0) CurrentStockCount--;
    }
}

public class VFXManager : MonoBehaviour
{
    public static VFXManager Instance;
    public readonly List<(EVFXType type, Vector3 position)> Spawned = new();

    public VFXManager() => Instance = this;

    public void SpawnVFX(EVFXType type, Vector3 position, Vector3 rotation)
    {
        Console.WriteLine($"VFX: {type} at {position}");
        Spawned.Add((type, position));
    }
}
