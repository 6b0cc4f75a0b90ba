// Stand-in for the engine's UnityEngine.EventSystems: pointer event data, raycast results and the pointer handler interfaces.
namespace UnityEngine.EventSystems;

/// <summary>The event system (a plain object here).</summary>
public class EventSystem
{
    /// <summary>The current event system.</summary>
    public static EventSystem current { get; } = new EventSystem();
}

/// <summary>Data of a UI event.</summary>
public class BaseEventData
{
    /// <summary>Makes the data.</summary>
    public BaseEventData(EventSystem eventSystem) { }
}

/// <summary>Data of a pointer event.</summary>
public class PointerEventData : BaseEventData
{
    /// <summary>The pointer's position.</summary>
    public Vector2 position;

    /// <summary>The object being dragged.</summary>
    public GameObject pointerDrag;

    /// <summary>The object pressed, as hit.</summary>
    public GameObject rawPointerPress;

    /// <summary>Makes the data.</summary>
    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
}

/// <summary>One object hit by a raycast.</summary>
public struct RaycastResult
{
    /// <summary>The object hit.</summary>
    public GameObject gameObject { get; set; }
}

/// <summary>Handles a pointer press.</summary>
public interface IPointerDownHandler
{
    /// <summary>Called on a press.</summary>
    void OnPointerDown(PointerEventData eventData);
}

/// <summary>Handles a drop.</summary>
public interface IDropHandler
{
    /// <summary>Called on a drop.</summary>
    void OnDrop(PointerEventData eventData);
}
