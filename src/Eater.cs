/*
 * Lets the local player press E to eat a snack, either from a food stall they aim at with empty
 * hands or from a food item they already hold. Tick runs every frame: it expires any running speed
 * boost, passes an active meal on to TickEat, and otherwise rescans ten times a second for a stall
 * or held food, shows a localized prompt, and starts eating when E is pressed. Starting at a stall
 * uses up one unit of stock and puts food in the hand in one of three ways: the stall's own item,
 * a game carrier item with the stall's model shown over it, or a copy of the model on the hand
 * bone. LateTick then bends the right arm toward the mouth by _armWeight. Stop and Cleanup reset
 * the shared static state, and a finished meal applies a timed speed multiplier.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using I2.Loc;
using Il2CppInterop.Runtime;
using UnityEngine;
using UnityEngine.InputSystem;

namespace WaterparkSnacks
{
    /// Look at a food stall (or hold a snack) and press E: the food is eaten, shown in front of
    /// your mouth while eating, and a short speed boost follows.
    internal static partial class Eater
    {
        /// <summary>
        /// Created by Bind, which must run before Tick. ScanShop and StartBoost read .Value with no
        /// null check.
        /// </summary>
        static ConfigEntry<float> _reach, _eatSeconds, _boostMult, _boostSeconds;
        /// <summary>
        /// None means idle. Held means the food sits in the inventory hand (the stall's item, a
        /// carrier, or a snack the player already held). Bone means a copy of the model is parented
        /// to the right-hand bone.
        /// </summary>
        enum Mode { None, Held, Bone }
        static Mode _mode = Mode.None;
        /// <summary>
        /// Negative means eating has not begun, and LateTick does nothing then. Held starts leave
        /// it at -1 with _waitUntil as a deadline, while Bone mode stamps it at once.
        /// </summary>
        static float _eatStart = -1f;
        static ShopInteraction _target;          // stall in front of us (nothing in hand)
        static ItemSO _heldTarget;               // food already in our hand
        static string _what = "";                // for the log
        /// <summary>
        /// _boostUntil is -1 when no boost is running. _savedMult is the movement multiplier from
        /// before the first boost, and it is restored when the boost expires.
        /// </summary>
        static float _boostUntil = -1f, _savedMult = 1f;

        // bone-mode state
        static readonly List<Renderer> _hidden = new List<Renderer>();
        static float _heldSince = -1f;
        /// <summary>
        /// _boneFood is the copy on the hand bone. _carrierShown is the stall model Dress places
        /// over a carrier. _carrierModel is the stall prefab kept for Dress.
        /// </summary>
        static GameObject _boneFood, _carrierShown, _carrierModel;
        /// <summary>
        /// Transform of the visible food. LateTick moves it, and Stop restores its scale and
        /// position or destroys it.
        /// </summary>
        static Transform _eatTr;
        static ItemSO _heldSO;                   // what we put in the hand; held while eating
        static Vector3 _baseScale;
        /// <summary>
        /// Blend from 0 to 1 toward the mouth, used by LateTick. At or below 0.001 the body is left
        /// untouched. Stop, Cleanup and an IK exception set it back to 0.
        /// </summary>
        static float _armWeight;

        /// <summary>
        /// Registers the settings under the "Snacks" section. The defaults are 3 m reach, 4 s
        /// eating, and a 1.2x boost lasting 30 s.
        /// </summary>
        public static void Bind(ConfigFile cfg)
        {
            _reach = cfg.Bind("Snacks", "Reach", 3f, "How far (m) the machine/stall can be when you look at it.");
            _eatSeconds = cfg.Bind("Snacks", "EatSeconds", 4f, "How long eating/drinking takes (3 bites, hand to mouth).");
            _boostMult = cfg.Bind("Snacks", "SpeedBoost", 1.2f, "Speed multiplier after eating (1 = no boost).");
            _boostSeconds = cfg.Bind("Snacks", "SpeedBoostSeconds", 30f, "How long the speed boost lasts.");
        }

        /// <summary>
        /// True only when this code added an item to the inventory, so Stop takes it back if the
        /// meal is cancelled. Held snacks keep it false, so the player's own item stays.
        /// </summary>
        static bool _removeOnAbort;
        /// <summary>
        /// Last text sent to the interaction event, so SetPrompt fires only on change. Null means
        /// none of our text is shown.
        /// </summary>
        static string _shownPrompt;

        /// <summary>
        /// Per-frame driver. TickBoost runs first so a boost can expire even while idle, eating, or
        /// when p is null.
        /// </summary>
        public static void Tick(PlayerCharacter p)
        {
            TickBoost(p);
            if (_mode != Mode.None)
            {
                // Clears our prompt during a meal so it does not hang on screen.
                SetPrompt(p, null);
                TickEat(p);
                return;
            }
            // Dropping the targets here keeps a stale stall from being eaten once the checks
            // resume.
            if (p == null || !p.IsOwner) { _target = null; _heldTarget = null; return; }    // local player only

            // The raycast and inventory checks are throttled to every 0.1 s of unscaled time.
            // Between scans the previous targets are reused, so E can act on a target up to 0.1 s
            // old.
            if (Time.unscaledTime >= _nextScan)
            {
                _nextScan = Time.unscaledTime + 0.1f;
                _target = ScanShop(p);                                   // stall in front (needs empty hands)
                // A stall wins over held food. ScanShop already needs empty hands, so the two
                // cannot both be set.
                _heldTarget = _target == null ? HeldFood(p) : null;      // food already in our hand
                // For example, a stall whose prefab name contains "hotdog" shows "Eat: Hot dog"
                // with stock 2, and "Sold out" with stock 0. The target stays set, and EatFromShop
                // then declines the press.
                string prompt = _target != null
                    ? (Stock(_target) > 0 ? Verb(ShopKey(_target)) + ": " + Title(ShopKey(_target)) : EmptyText)
                    : (_heldTarget != null ? Verb(SoKey(_heldTarget)) + ": " + Title(SoKey(_heldTarget)) : null);
                SetPrompt(p, prompt);
            }
            if (_target == null && _heldTarget == null) return;
            var k = Keyboard.current;
            // wasPressedThisFrame is true for one frame per press, so holding E does not restart
            // eating.
            if (k == null || !k.eKey.wasPressedThisFrame) return;
            if (_target != null) { EatFromShop(p, _target); return; }
            EatHeld(p, _heldTarget);
        }

        // The interaction text is shown through InteractionSystem's own channel, so you see ONE
        // prompt instead of game + ours stacked. We never clear it while a game prompt is active.
        static void SetPrompt(PlayerCharacter p, string text)
        {
            if (text == _shownPrompt) return;
            var sys = p != null ? p.InteractionSystem : null;
            // No prompt channel: forget our text so a later call tries again.
            if (sys == null || sys.OnInteractionUpdatedEvent == null) { _shownPrompt = null; return; }
            // Sending an empty string now would wipe the game's own prompt, so we only forget
            // ours.
            if (text == null && sys.CurrentInteractable != null) { _shownPrompt = null; return; }   // game owns it
            try { sys.OnInteractionUpdatedEvent.Invoke(text ?? ""); }
            catch (Exception e) { Plugin.L.LogWarning($"Snacks: prompt failed: {e.Message}"); }
            _shownPrompt = text;
        }

        /// Cursor locked + no game interaction in progress: it's safe to prompt and eat now.
        static bool GameIsFree(PlayerCharacter p)
        {
            // This game locks the cursor while walking around; an unlocked cursor means a menu is open.
            if (Cursor.lockState != CursorLockMode.Locked) return false;
            // A missing interaction system counts as free.
            var isys = p.InteractionSystem;
            return isys == null || isys.CurrentInteractable == null;
        }

        static ShopInteraction ScanShop(PlayerCharacter p)
        {
            if (!HandEmpty(p) || !GameIsFree(p)) return null;     // don't interfere with any menus/holding
            var cam = Camera.main;
            if (cam == null) return null;
            // Every layer bit is set. The player's own layer is removed if it exists, along with
            // Unity's built-in Ignore Raycast layer.
            int mask = Physics.AllLayers;
            int playerLayer = LayerMask.NameToLayer("PlayerController");
            if (playerLayer >= 0) mask &= ~(1 << playerLayer);
            mask &= ~Physics.IgnoreRaycastLayer;
            // Triggers are ignored so trigger volumes around a stall do not stop the ray. Range is
            // the Reach setting.
            if (!Physics.Raycast(cam.transform.position, cam.transform.forward, out var hit, _reach.Value, mask,
                                 QueryTriggerInteraction.Ignore)) return null;
            // IsChildOf also catches colliders deeper in the player's own hierarchy.
            if (hit.collider == null || hit.collider.transform.IsChildOf(p.transform)) return null;  // hit ourselves
            // Searching parents lets the ray hit any child collider of the stall.
            var shop = hit.collider.GetComponentInParent<ShopInteraction>();
            if (shop == null || !shop.IsSpawned || shop.FoodItemPrefab == null) return null;          // not aiming at a stall
            return shop;
        }

        // Food already in the hand (picked up from a stall earlier): eat by pressing E.
        static ItemSO HeldFood(PlayerCharacter p)
        {
            var inv = p.InventorySystem;
            var so = inv != null ? inv.CurrentlyHoldItem : null;
            // SoKey joins the type and the asset name, so a food word in either one qualifies. For
            // example, type Lemonade gives "lemonade ...".
            if (so == null || so.Slot != EItemSlot.Hand || !IsFoodKey(SoKey(so))) return null;
            // A null CurrentItemLogic means the item is listed but not equipped.
            if (inv.CurrentItemLogic == null || !GameIsFree(p)) return null;   // needs a real equipped item
            return so;
        }

        static bool HandEmpty(PlayerCharacter p)
        {
            var inv = p.InventorySystem;
            if (inv == null) return false;
            var so = inv.CurrentlyHoldItem;
            if (so == null) return true;
            var hands = inv.HandsSO;
            // HandsSO stands for empty hands. Comparing Pointer compares the native objects
            // themselves.
            return hands != null && so.Pointer == hands.Pointer;     // "nothing" counts as empty
        }

        /// <summary>
        /// Any exception while reading the count is treated as 0. That shows "Sold out" and blocks
        /// eating.
        /// </summary>
        static int Stock(ShopInteraction s) { try { return s.CurrentStockCount; } catch { return 0; } }

        // --- eat straight from the stall: hold the stall's own item in hand, then eat it ---
        static void EatFromShop(PlayerCharacter p, ShopInteraction shop)
        {
            // Checked again because the prompt can be up to one scan old.
            int stock = Stock(shop);
            if (stock <= 0 || shop.IsRestocking) return;     // empty stall / being restocked
            var inv = p.InventorySystem;
            var so = shop.ShopItemSO;
            // The stall's own ItemSO is used only if it goes in the hand slot, has a prefab and
            // matches a food word.
            bool have = inv != null && so != null && so.Slot == EItemSlot.Hand
                        && so.ItemPrefab != null && IsFoodKey(SoKey(so));
            _what = Title(ShopKey(shop));
            if (have)
            {
                inv.AddItem(so);                         // game's own machinery equips it in the hand
                // Held mode with _eatStart at -1 and a 1.5 s _waitUntil gives the inventory time
                // to equip the item.
                _removeOnAbort = true; _heldSO = so;
                // the food goes into the hand a little later
                _mode = Mode.Held; _eatStart = -1f;
                _waitUntil = Time.unscaledTime + 1.5f;
            }
            else
            {
                // no usable stall item: equip a game food as carrier instead
                // (lemonade for drinks, hot dog otherwise).
                bool drink = IsDrink(ShopKey(shop));
                // Matched against the lowercased ItemSO Type, so "hotdog" needs a Type named
                // Hotdog in any case.
                var carrier = inv != null ? FindItemSO(drink ? "lemonade" : "hotdog") : null;
                if (carrier != null)
                {
                    inv.AddItem(carrier);                // game equips its own suitable model
                    _removeOnAbort = true; _heldSO = carrier;
                    // The stall prefab is kept so Dress can hide the carrier's renderers and show
                    // this model over it.
                    _carrierModel = shop.FoodItemPrefab;     // ...which we hide and wear the stall's item over
                    _mode = Mode.Held; _eatStart = -1f;
                    _waitUntil = Time.unscaledTime + 1.5f;
                }
                else if (!StartBoneFood(p, shop.FoodItemPrefab, 0f)) return;   // no bone either: untouched
            }
            // One unit is consumed once the food is on its way. The log reports stock minus one.
            shop.RequestStockConsume_Rpc(true);              // official stock refresh, mirrors vanilla
            // Clearing the targets keeps the next frames from starting a second meal.
            _target = null; _heldTarget = null;
            // The tail of the log line names which of the three paths was taken.
            Plugin.L.LogInfo($"Snacks: {_what} from '{shop.gameObject.name}' (stock {stock} -> {stock - 1}, free, " +
                             (have ? "game item in hand" : _carrierModel != null ? "shown on the game's " + _heldSO.name : "model on hand bone") + ")");
        }

        /// <summary>
        /// Uses a shorter 0.5 s wait because the item is already equipped. _removeOnAbort is still
        /// false from Stop or Cleanup, so cancelling keeps the player's item.
        /// </summary>
        static void EatHeld(PlayerCharacter p, ItemSO held)
        {
            // held snack: the game's item is not touched here.
            _heldSO = held; _what = Title(SoKey(held));
            _mode = Mode.Held; _eatStart = -1f; _waitUntil = Time.unscaledTime + 0.5f;
            _target = null; _heldTarget = null;
            Plugin.L.LogInfo($"Snacks: eating held {_what} (no stock change, free)");
        }

        /// <summary>
        /// Returns false without changing any state when there is no bone or prefab. An exception
        /// from GetAttachmentLocation counts as having no bone.
        /// </summary>
        static bool StartBoneFood(PlayerCharacter p, GameObject prefab, float unused)
        {
            Transform handBone = null;
            try { handBone = p.GetAttachmentLocation(AttachLocation.RightHand); } catch { }
            if (handBone == null || prefab == null) return false;         // no reachable model: not eatable
            // Passing false for worldPositionStays keeps the prefab's local offsets relative to
            // the bone.
            _boneFood = UnityEngine.Object.Instantiate(prefab, handBone, false);
            _boneFood.name = "WaterparkSnacks_Food";
            // Colliders are turned off so the copy does not collide with the player or catch the
            // stall raycast.
            foreach (var c in _boneFood.GetComponentsInChildren<Collider>(true)) c.enabled = false;
            var cam = Camera.main;
            // If the main camera culls the root's layer, the whole copy moves to layer 0 so it is
            // drawn.
            if (cam != null && (cam.cullingMask & (1 << _boneFood.layer)) == 0)
                foreach (var t in _boneFood.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = 0;
            _eatTr = _boneFood.transform;                               // the visible item
            // Scale and position are saved so they can be restored later.
            _baseScale = _eatTr.localScale;
            _origLocalPos = _eatTr.localPosition;
            _mode = Mode.Bone;
            // Bone mode starts eating at once, with no equip wait.
            _eatStart = Time.unscaledTime; _bitesDone = 0;
            return true;
        }

        // Runs after the game has posed the body each frame.
        public static void LateTick(PlayerCharacter p)
        {
            // Needs a started meal and a food transform. Otherwise the body is left as the game
            // posed it.
            if (_mode == Mode.None || _eatStart < 0f || _eatTr == null || p == null) return;
            try
            {
                // In Held mode the item snaps back to its original local position every frame.
                if (_mode == Mode.Held) _eatTr.localPosition = _origLocalPos;     // no extra arm movement
                float w = _armWeight;
                if (w <= 0.001f) return;                                           // idle: leave the body alone

                // two-bone IK: right upper arm->forearm->hand swing toward the mouth, so the elbow
                // just bends. Both bones keep their length. Bones are found via the humanoid rig.
                var anim = p.Animator;
                Transform shoulder = null, forearm = null, wrist = null;
                if (anim != null && anim.isHuman)
                {
                    shoulder = anim.GetBoneTransform(HumanBodyBones.RightUpperArm);
                    forearm = anim.GetBoneTransform(HumanBodyBones.RightLowerArm);
                    wrist = anim.GetBoneTransform(HumanBodyBones.RightHand);
                }
                Vector3 itemNow = _eatTr.position;
                Vector3 mouth = MouthPoint(p);
                if (shoulder != null && forearm != null && wrist != null)
                {
                    Vector3 wristPos = wrist.position;
                    Vector3 held = itemNow - wristPos;        // item hanging off the hand
                    // An item within 0.35 m of the wrist counts as held. The wrist target is then
                    // shifted so the item, not the wrist, reaches the mouth. For example, with an
                    // item 0.1 m ahead of the wrist and w = 1, the wrist stops 0.1 m short.
                    bool holding = held.magnitude < 0.35f;
                    Vector3 wristTgt = Vector3.Lerp(wristPos, mouth - (holding ? held : Vector3.zero), w);
                    // The player's right axis is the bend axis used when the arm is perfectly
                    // straight.
                    TwoBoneIK(shoulder, forearm, wrist, wristTgt, p.transform.right);
                    // Item at the hand but not parented to it: carry it ourselves.
                    if (holding && !_eatTr.IsChildOf(wrist))
                        _eatTr.position = Vector3.Lerp(itemNow, mouth, w);
                }
                else
                {
                    // Without humanoid bones, only the item is moved toward the mouth.
                    _eatTr.position = Vector3.Lerp(itemNow, mouth, w);       // best effort: translate the item
                }
            }
            catch (Exception e)
            {
                Plugin.L.LogWarning($"Snacks: arm move failed: {e.Message}");
                // Zeroing the weight makes later LateTick calls return early, so a failure does
                // not repeat every frame.
                _armWeight = 0f;
            }
        }

        /// <summary>
        /// In first person the point is 0.30 m ahead of the camera and 0.13 m below it. Otherwise
        /// it is the head bone (or 1.6 m above the root) plus 0.13 m forward and 0.07 m down. If
        /// the camera mode cannot be read, first person is assumed.
        /// </summary>
        static Vector3 MouthPoint(PlayerCharacter p)
        {
            bool firstPerson = true;
            try { firstPerson = p.CameraSystem == null || p.CameraSystem.CurrentCameraMode == CameraSystem.ECameraMode.FirstPerson; } catch { }
            var cam = Camera.main;
            if (firstPerson && cam != null)
                return cam.transform.position + cam.transform.forward * 0.30f - cam.transform.up * 0.13f;   // just below the lips
            var anim = p.Animator;
            var head = anim != null && anim.isHuman ? anim.GetBoneTransform(HumanBodyBones.Head) : null;
            return (head != null ? head.position : p.transform.position + Vector3.up * 1.6f)
                 + p.transform.forward * 0.13f - Vector3.up * 0.07f;
        }

        // Classic two-bone IK in the upper arm->forearm->hand plane, bending about the arm's
        // current plane (or the fallback axis when the arm is straight).
        static void TwoBoneIK(Transform a, Transform b, Transform c, Vector3 t, Vector3 fallbackAxis)
        {
            Vector3 pa = a.position, pb = b.position, pc = c.position;
            float l1 = (pb - pa).magnitude, l2 = (pc - pb).magnitude;
            // A bone of near-zero length would divide by zero below, so the pose is left alone.
            if (l1 < 1e-4f || l2 < 1e-4f) return;
            // The distance is clamped just under full reach so the cosines stay valid. For
            // example, with l1 = 0.3, l2 = 0.25 and a target 0.7 m away, d becomes 0.549.
            float dTarget = Mathf.Clamp((t - pa).magnitude, 0.01f, l1 + l2 - 1e-3f);
            // curA is the current shoulder angle between shoulder-to-wrist and shoulder-to-elbow.
            // curB is the current inner elbow angle.
            float curA = Mathf.Acos(Mathf.Clamp(Vector3.Dot((pc - pa).normalized, (pb - pa).normalized), -1f, 1f));
            float curB = Mathf.Acos(Mathf.Clamp(Vector3.Dot((pa - pb).normalized, (pc - pb).normalized), -1f, 1f));
            float targA = Mathf.Acos(Mathf.Clamp(Vector3.Dot((pc - pa).normalized, (t - pa).normalized), -1f, 1f));
            // The law of cosines gives the angles for distance d. For example, with l1 = 0.3, l2 =
            // 0.25 and d = 0.4, newA = acos(0.78125), about 38.6 degrees, and newB = acos(-0.05),
            // about 92.9 degrees.
            float newA = Mathf.Acos(Mathf.Clamp((l2 * l2 - l1 * l1 - dTarget * dTarget) / (-2f * l1 * dTarget), -1f, 1f));
            float newB = Mathf.Acos(Mathf.Clamp((dTarget * dTarget - l1 * l1 - l2 * l2) / (-2f * l1 * l2), -1f, 1f));

            // Normal of the current arm plane, so the elbow keeps bending the way it already does.
            Vector3 bendAxis = Vector3.Cross(pc - pa, pb - pa);
            if (bendAxis.sqrMagnitude < 1e-8f) bendAxis = fallbackAxis;
            bendAxis.Normalize();
            // Axis that swings the shoulder-to-wrist line onto the target direction by targA.
            Vector3 liftAxis = Vector3.Cross(pc - pa, t - pa);
            if (liftAxis.sqrMagnitude < 1e-8f) liftAxis = bendAxis;
            liftAxis.Normalize();

            Quaternion rotA = a.rotation, rotB = b.rotation;   // current pose
            // World axes are turned into each bone's local frame because the rotations are
            // multiplied onto localRotation.
            var qA = Quaternion.AngleAxis((newA - curA) * Mathf.Rad2Deg, Quaternion.Inverse(rotA) * bendAxis);
            var qB = Quaternion.AngleAxis((newB - curB) * Mathf.Rad2Deg, Quaternion.Inverse(rotB) * bendAxis);
            var qAim = Quaternion.AngleAxis(targA * Mathf.Rad2Deg, Quaternion.Inverse(rotA) * liftAxis);
            // The forearm is rotated only by the elbow change. Its parent's turn carries it along.
            a.localRotation = a.localRotation * (qA * qAim);   // reach plane
            b.localRotation = b.localRotation * qB;            // elbow bend about the same plane
        }

        /// Find a real game hand item whose type matches the given key (e.g. hotdog / lemonade).
        static ItemSO FindItemSO(string key)
        {
            // A destroyed Unity object compares equal to null, so a dead cache entry leads to a
            // rescan.
            if (_soCache.TryGetValue(key, out var cached) && cached != null) return cached;
            // FindObjectsOfTypeAll also returns loaded assets that are not in the scene, which is
            // where item definitions live.
            var all = Resources.FindObjectsOfTypeAll(Il2CppType.Of<ItemSO>());
            for (int i = 0; i < all.Length; i++)
            {
                var so = all[i].TryCast<ItemSO>();
                if (so == null || so.Slot != EItemSlot.Hand || so.ItemPrefab == null) continue;
                // Failed lookups are not cached, so each miss scans again and logs again.
                if (so.Type.ToString().ToLowerInvariant() == key)
                {
                    _soCache[key] = so; return so;
                }
            }
            Plugin.L.LogWarning($"Snacks: no game item '{key}' found, the food goes on the hand bone");
            return null;
        }

        static void Dress(GameObject item, GameObject prefab)
        {
            _hidden.Clear();
            // Only active, enabled renderers are recorded, so Undress never turns on one that was
            // already off.
            foreach (var r in item.GetComponentsInChildren<Renderer>(false))
                if (r.enabled) { r.enabled = false; _hidden.Add(r); }   // carrier goes invisible, still gameplay

            _carrierShown = UnityEngine.Object.Instantiate(prefab, item.transform, false);
            _carrierShown.name = "WaterparkSnacks_Food";
            foreach (var c in _carrierShown.GetComponentsInChildren<Collider>(true)) c.enabled = false;
            // Undo the carrier's world scale so the stall's item keeps its own prefab scale.
            var gs = item.transform.lossyScale; var sz = prefab.transform.localScale;
            // This cancels the carrier's world scale. For example, a carrier lossyScale of 0.5 and
            // a prefab scale of 1 give a local scale of 2, so the model shows at world scale 1.
            // Max keeps a zero scale from dividing by zero.
            _carrierShown.transform.localScale = new Vector3(sz.x / Mathf.Max(gs.x, 1e-4f), sz.y / Mathf.Max(gs.y, 1e-4f), sz.z / Mathf.Max(gs.z, 1e-4f));
            // Put the shown item on the carrier's layer so the player camera draws it.
            foreach (var t in _carrierShown.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = item.layer;
        }

        static void Undress()
        {
            // Each renderer hidden by Dress is turned back on. Destroyed ones are skipped.
            foreach (var r in _hidden) if (r != null) r.enabled = true;
            _hidden.Clear();
            if (_carrierShown != null) UnityEngine.Object.Destroy(_carrierShown);
            _carrierShown = null;
        }

        /// <summary>
        /// Ends a meal either way. The eaten flag chooses between handing back the temporary item
        /// and starting the boost.
        /// </summary>
        static void Stop(PlayerCharacter p, bool eaten)
        {
            // The bone copy is this code's own object, so it is destroyed. Otherwise the item
            // belongs to the game and only its pose is restored.
            if (_boneFood != null) UnityEngine.Object.Destroy(_boneFood);
            else if (_eatTr != null) { _eatTr.localScale = _baseScale; _eatTr.localPosition = _origLocalPos; }
            Undress();
            // Abort: take the temporary item back so the hand is not left holding it.
            if (!eaten && _removeOnAbort && _mode == Mode.Held && p != null && p.InventorySystem != null
                && _heldSO != null && p.InventorySystem.HasItem(_heldSO))
                p.InventorySystem.RemoveTemporaryItem();
            // The abort check above reads _mode and _heldSO, so these resets must come after it.
            // _what is kept for the log line.
            _boneFood = null; _eatTr = null; _heldSO = null; _mode = Mode.None; _eatStart = -1f; _armWeight = 0f;
            _removeOnAbort = false; _carrierModel = null; _heldSince = -1f;
            if (eaten)
            {
                Plugin.L.LogInfo($"Snacks: {_what} eaten");
                StartBoost();
            }
        }

        static void SpawnCrumbs(PlayerCharacter p)
        {
            try
            {
                bool firstPerson = true;                       // no eating VFX in first person
                try { firstPerson = p == null || p.CameraSystem == null || p.CameraSystem.CurrentCameraMode == CameraSystem.ECameraMode.FirstPerson; } catch { }
                if (firstPerson) return;
                var vfx = VFXManager.Instance;
                if (vfx != null && _eatTr != null)
                    vfx.SpawnVFX(EVFXType.VFX_GameItemPickUp, _eatTr.position, Vector3.zero);
            }
            catch (Exception e) { Plugin.L.LogWarning($"Snacks: eating VFX failed: {e.Message}"); }
        }

        /// <summary>
        /// True from the moment a meal starts until Stop or Cleanup runs.
        /// </summary>
        public static bool Busy => _mode != Mode.None;

        static void StartBoost()
        {
            float m = _boostMult.Value;
            // A multiplier of 1.001 or less, or a duration of 0 or less, turns the boost off.
            if (m <= 1.001f || _boostSeconds.Value <= 0f) return;
            var mc = PlayerCharacter.Local != null ? PlayerCharacter.Local.PlayerMovementController : null;
            if (mc == null) return;
            // The base is saved only when no boost is running, so a second meal only extends the
            // timer. With a base of 1.0 and m = 1.2, both meals set 1.2, never 1.44.
            if (_boostUntil < 0f) _savedMult = mc.SpeedMultiplayer;       // first boost: remember the real base
            mc.SetSpeedMultiplayer(_savedMult * m);                           // use the game's own API
            _boostUntil = Time.unscaledTime + _boostSeconds.Value;
        }

        static void TickBoost(PlayerCharacter p)
        {
            // Unscaled time keeps counting while the game's time scale is 0.
            if (_boostUntil < 0f || Time.unscaledTime < _boostUntil) return;
            _boostUntil = -1f;
            var mc = p != null ? p.PlayerMovementController : null;
            // The deadline is cleared even when there is no movement controller to reset.
            if (mc != null) mc.SetSpeedMultiplayer(_savedMult);
        }

        /// Called when the player leaves the scene: put visuals back so the next session starts clean.
        public static void Cleanup()
        {
            // Clears the same fields as Stop, plus the targets, the prompt and the boost deadline,
            // without touching the inventory or the speed multiplier.
            if (_boneFood != null) UnityEngine.Object.Destroy(_boneFood);
            _boneFood = null; _eatTr = null; _heldSO = null; _mode = Mode.None; _eatStart = -1f; _armWeight = 0f;
            _removeOnAbort = false;
            Undress(); _carrierModel = null; _heldSince = -1f;
            _target = null; _heldTarget = null; _boostUntil = -1f; _shownPrompt = null;
        }

        /// <summary>
        /// Without a prefab the key is empty, matches no word, and Title returns "Food".
        /// </summary>
        static string ShopKey(ShopInteraction s)
            => (s.FoodItemPrefab != null ? s.FoodItemPrefab.name : "").ToLowerInvariant();

        static string SoKey(ItemSO so)
            => (so.Type.ToString() + " " + so.name).ToLowerInvariant();

        /// <summary>
        /// Substring tests, so "hotdog_stand" or "icecream_cone" both count.
        /// </summary>
        static bool IsFoodKey(string k)
            => k.Contains("hotdog") || k.Contains("popcorn") || k.Contains("lemonade") || k.Contains("icecream");

        /// <summary>
        /// Broader than the food list because stall prefab names can use other drink words.
        /// </summary>
        static bool IsDrink(string k)
            => k.Contains("lemonade") || k.Contains("soda") || k.Contains("drink") || k.Contains("cola") || k.Contains("juice");

        /// <summary>
        /// Keyed by "hotdog" or "lemonade", the only keys EatFromShop passes in.
        /// </summary>
        static readonly Dictionary<string, ItemSO> _soCache = new Dictionary<string, ItemSO>();
        /// <summary>
        /// _nextScan starts at 0, so the first Tick scans at once.
        /// </summary>
        static float _nextScan, _waitUntil;
        static int _bitesDone;
        static Vector3 _origLocalPos;
        /// <summary>
        /// -1 forces a language check on the first read.
        /// </summary>
        static float _langAt = -1f;
        static bool _ru;

        static bool Ru
        {
            get
            {
                // I2 language changes rarely: re-check it once a second, not every frame
                if (Time.unscaledTime >= _langAt)
                {
                    _langAt = Time.unscaledTime + 1f;
                    // Any code beginning with "ru" counts, such as "ru" or "ru-RU". A null code is
                    // treated as empty, and an exception falls back to English.
                    try { _ru = (LocalizationManager.CurrentLanguageCode ?? "").StartsWith("ru", StringComparison.OrdinalIgnoreCase); }
                    catch { _ru = false; }
                }
                return _ru;
            }
        }

        static string Verb(string k) => IsDrink(k) ? (Ru ? "Выпить" : "Drink") : (Ru ? "Съесть" : "Eat");
        static string EmptyText => Ru ? "Автомат пуст" : "Sold out";

        /// <summary>
        /// The first match wins, and "restock" is tested first so restock items get the generic
        /// name. For example, "popcorn_stall" gives Popcorn.
        /// </summary>
        static string Title(string k)
        {
            bool ru = Ru;
            if (k.Contains("restock")) return ru ? "Еда" : "Food";
            if (k.Contains("hotdog")) return ru ? "Хот-дог" : "Hot dog";
            if (k.Contains("lemonade")) return ru ? "Лимонад" : "Lemonade";
            if (k.Contains("icecream")) return ru ? "Мороженое" : "Ice cream";
            if (k.Contains("popcorn")) return ru ? "Попкорн" : "Popcorn";
            if (k.Contains("soda")) return ru ? "Газировка" : "Soda";
            if (k.Contains("granola")) return ru ? "Батончик" : "Granola bar";
            return ru ? "Еда" : "Food";
        }
    }
}
