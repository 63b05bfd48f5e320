using UnityEngine;

namespace WaterparkSnacks
{
    internal static partial class Eater
    {
        /// <summary>
        /// One frame of a meal. Held mode first waits until _waitUntil for the hand to hold _heldSO.
        /// Eating then takes EatSeconds in 3 bites: the hand goes to the mouth and back in each, and
        /// at its end crumbs fall and the food shrinks by a third. The third bite ends the meal.
        /// </summary>
        static void TickEat(PlayerCharacter p)
        {
            if (p == null || !p.IsOwner) { Stop(p, false); return; }
            var inv = p.InventorySystem;
            // Compared by Pointer, as HandEmpty does.
            bool inHand = inv != null && _heldSO != null && inv.CurrentItemLogic != null
                          && inv.CurrentlyHoldItem != null && inv.CurrentlyHoldItem.Pointer == _heldSO.Pointer;
            if (_eatStart < 0f)
            {
                if (!inHand) { if (Time.unscaledTime >= _waitUntil) Stop(p, false); return; }
                _eatTr = inv.CurrentItemLogic.transform;
                _baseScale = _eatTr.localScale;
                _origLocalPos = _eatTr.localPosition;
                if (_carrierModel != null) Dress(_eatTr.gameObject, _carrierModel);
                _eatStart = Time.unscaledTime; _bitesDone = 0;
            }
            if (_mode == Mode.Held && !inHand) { Stop(p, false); return; }   // taken out of the hand

            float bite = _eatSeconds.Value / 3f, t = Time.unscaledTime - _eatStart;
            _armWeight = Mathf.Sin(Mathf.PI * Mathf.Clamp01(t / bite - _bitesDone));
            if (t < bite * (_bitesDone + 1)) return;
            _bitesDone++;
            SpawnCrumbs(p);
            _eatTr.localScale = _baseScale * (1f - _bitesDone / 3f);
            if (_bitesDone < 3) return;
            if (_mode == Mode.Held && inv.HasItem(_heldSO)) inv.RemoveTemporaryItem();
            Stop(p, true);
        }
    }
}
