/*
 * Drag-and-drop item that works with DropSlot. Pressing a source item clones it (ItemToCreate, or
 * itself when unset) under the first Canvas found, and the clone is dragged instead. Clones are
 * marked so that pressing them later drags the clone itself rather than cloning again. While an
 * item is dragged, Update makes it follow the mouse. When the left button is released, Update
 * raycasts the UI, calls OnDrop on the first DropSlot hit, then calls OnEndDrag. OnEndDrag
 * destroys the item unless it now sits under a DropSlot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Samples.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Draggable : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Prefab cloned when a source item is pressed; when left empty, the pressed item clones
        /// itself.
        /// </summary>
        public Draggable ItemToCreate;
        [HideInInspector]
        public RectTransform RectTransform;
        [HideInInspector]
        public DropSlot DropSlot;
        [HideInInspector]
        public object Data;
        /// <summary>
        /// Invoked with (source item, new clone) right after a clone is created.
        /// </summary>
        public UnityEventDraggable OnDraggableCreated;
        private bool _isDragged = false;
        /// <summary>
        /// True for items placed in the scene; clones get false, so pressing a clone drags it.
        /// </summary>
        private bool _createNewDraggable = true;

        private void Start()
        {
            // Cached here because DropSlot.OnDrop sets anchoredPosition through this field.
            RectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            if (_isDragged)
            {
                // Only x and y are copied, so the dragged item's world z becomes 0.
                Vector3 v = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                transform.position = new Vector3(v.x, v.y);

                if (Input.GetMouseButtonUp(0))
                {
                    // pointerDrag is set to this object because DropSlot.OnDrop finds the
                    // Draggable by reading GetComponent on pointerDrag.
                    PointerEventData pointerEvent = new PointerEventData(EventSystem.current);
                    pointerEvent.position = Input.mousePosition;
                    pointerEvent.pointerDrag = gameObject;

                    GraphicRaycaster gr = FindObjectOfType<GraphicRaycaster>();
                    List<RaycastResult> results = new List<RaycastResult>();
                    gr.Raycast(pointerEvent, results);

                    // Finds the first hit, in result order, that has a DropSlot. When no hit
                    // matches, Find returns a default RaycastResult whose gameObject is null,
                    // which the next check catches.
                    RaycastResult r = results.Find(rr => rr.gameObject.GetComponent<DropSlot>());
                    if (r.gameObject != null)
                    {
                        DropSlot dropSlot = r.gameObject.GetComponent<DropSlot>();
                        dropSlot.OnDrop(pointerEvent);
                    }

                    // Runs whether or not a slot accepted the item.
                    OnEndDrag();
                }
            }
        }

        public void OnEndDrag()
        {
            // A rejected or missed drop leaves the item parented to the Canvas, so it is
            // destroyed. If it came from a slot, that slot then raises OnDraggableDeleted.
            // Dragging an item out of a slot into empty space therefore deletes it.
            if (transform.parent.GetComponent<DropSlot>() == null)
            {
                if (DropSlot != null)
                    DropSlot.OnDraggableDeleted.Invoke();
                Destroy(gameObject);
            }
            else
            {
                _isDragged = false;
            }
        }

        #region IPointerDownHandler
        public void OnPointerDown(PointerEventData eventData)
        {
            // The first Canvas found becomes the parent during the drag; SetAsLastSibling draws
            // the item above its siblings.
            Canvas c = FindObjectOfType<Canvas>();

            if (_createNewDraggable)
            {
                Draggable clone = Instantiate<Draggable>(ItemToCreate ?? this);
                clone._isDragged = true;
                clone.transform.SetParent(c.transform);
                clone.transform.position = this.transform.position;
                // SetParent keeps the world transform, which can change the local scale, so the
                // scale is reset to one.
                clone.transform.localScale = Vector3.one;
                clone.transform.SetAsLastSibling();
                clone._createNewDraggable = false;

                OnDraggableCreated.Invoke(this, clone);
            }
            else
            {
                _isDragged = true;
                // Moving an item out of a slot reparents it to the Canvas. The slot's
                // CurrentDraggable still points at it until the slot gets a new item or the item
                // is destroyed.
                transform.SetParent(c.transform);
                RectTransform.SetAsLastSibling();
            }
        } 
        #endregion IPointerDownHandler
    }

    /// <summary>
    /// Serializable UnityEvent so the (source, clone) callback can be wired in the Inspector.
    /// </summary>
    [System.Serializable]
    public class UnityEventDraggable : UnityEngine.Events.UnityEvent<Draggable, Draggable>
    {
    }
}
