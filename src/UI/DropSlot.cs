/*
 * Drop target that accepts a Draggable whose GameObject tag is listed in CompatibleDraggable.
 * OnDrop is reached both from Unity's event system and from Draggable.Update when the mouse button
 * is released. An item already owned by a different slot is destroyed rather than moved, and that
 * slot is notified. Otherwise the item replaces the current occupant, which is destroyed. It is
 * then reparented, centred and linked to this slot in both directions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Samples.UI
{
    [RequireComponent(typeof(RectTransform))]
    [System.Serializable]
    public class DropSlot : MonoBehaviour, IDropHandler
    {
        [HideInInspector]
        public Draggable CurrentDraggable;
        /// <summary>
        /// Tags are compared with the Draggable's GameObject tag; an empty list rejects every item.
        /// </summary>
        public List<string> CompatibleDraggable;
        public UnityEvent OnDraggableAdded;
        public UnityEvent OnDraggableDeleted;

        public void OnDrop(PointerEventData eventData)
        {
            Draggable draggable = eventData.pointerDrag.GetComponent<Draggable>();
            if (draggable != null && CompatibleDraggable.Contains(draggable.tag))
            {
                // Unity defers Destroy to the end of the frame, so draggable.DropSlot can still be
                // read on the following line.
                if (draggable.DropSlot != null && draggable.DropSlot != this)
                {
                    Destroy(draggable.gameObject);
                    draggable.DropSlot.OnDraggableDeleted.Invoke();
                }
                else
                {
                    // Dropping an item back onto its own slot skips the deletion and just
                    // re-centres it.
                    if (CurrentDraggable != null && CurrentDraggable != draggable)
                    {
                        Destroy(CurrentDraggable.gameObject);
                        OnDraggableDeleted.Invoke();
                    }

                    CurrentDraggable = draggable;
                    // Raised after CurrentDraggable is assigned, so listeners such as
                    // LobbyPlayerSlot.SetPlayerFromDraggable can read it.
                    OnDraggableAdded.Invoke();
                    draggable.transform.SetParent(transform);
                    // Zero anchored position places the item at the slot's anchor point.
                    draggable.RectTransform.anchoredPosition = Vector2.zero;
                    draggable.DropSlot = this;
                }
            }
        }
    }
}
