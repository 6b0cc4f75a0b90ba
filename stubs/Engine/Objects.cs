// Stand-in for the engine's object model: UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

/// <summary>Base of engine objects; a destroyed object compares equal to null and is false as a bool.</summary>
public class Object
{
    internal bool destroyed;
    private string objectName;

    /// <summary>The object's name.</summary>
    public virtual string name { get => this.objectName; set => this.objectName = value; }

    internal static bool Alive(Object o) => !(o is null) && !o.destroyed;

    /// <summary>Equal when both are null or destroyed, or the same live object.</summary>
    public static bool operator ==(Object a, Object b) => !Alive(a) || !Alive(b) ? !Alive(a) && !Alive(b) : ReferenceEquals(a, b);

    /// <summary>Negation of ==.</summary>
    public static bool operator !=(Object a, Object b) => !(a == b);

    /// <summary>True for a live object.</summary>
    public static implicit operator bool(Object o) => Alive(o);

    /// <summary>Reference equality.</summary>
    public override bool Equals(object other) => ReferenceEquals(this, other);

    /// <summary>Reference hash.</summary>
    public override int GetHashCode() => base.GetHashCode();

    /// <summary>Copies the hierarchy of a GameObject (or of a component's GameObject) and returns the original's copy.</summary>
    public static T Instantiate<T>(T original) where T : Object => EngineHost.Clone(original, null);

    /// <summary>Instantiate, then parents the copy under parent (local pose kept).</summary>
    public static T Instantiate<T>(T original, Transform parent) where T : Object => EngineHost.Clone(original, parent);

    /// <summary>Destroys a GameObject (with its children) or a component at the end of the frame, calling OnDestroy.</summary>
    public static void Destroy(Object obj)
    {
        if (Alive(obj))
            EngineHost.pendingDestroy.Add(obj);
    }

    /// <summary>Keeps the target's root object across scene loads.</summary>
    public static void DontDestroyOnLoad(Object target)
    {
        GameObject go = target as GameObject ?? (target as Component)?.gameObject;
        if (go != null)
            go.transform.root.gameObject.keepOnLoad = true;
    }

    /// <summary>The first T on an active scene object, or null.</summary>
    public static T FindObjectOfType<T>() where T : Object => EngineHost.SceneObjects<T>(false).FirstOrDefault();

    /// <summary>All T on scene objects (active ones unless includeInactive), in draw order.</summary>
    public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => EngineHost.SceneObjects<T>(includeInactive).ToArray();
}

/// <summary>A scene object: name, tag, active flag, components, and a RectTransform.</summary>
public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool activeFlag = true, prefab, keepOnLoad;

    /// <summary>Makes an active root object with a RectTransform.</summary>
    public GameObject(string name = "New Game Object")
    {
        this.name = name;
        this.Attach(new RectTransform());
        EngineHost.objects.Add(this);
    }

    /// <summary>The tag.</summary>
    public string tag { get; set; } = "Untagged";

    /// <summary>The transform (always a RectTransform).</summary>
    public Transform transform => (Transform)this.components[0];

    /// <summary>Own active flag.</summary>
    public bool activeSelf => this.activeFlag;

    /// <summary>Active itself and under active parents.</summary>
    public bool activeInHierarchy => this.activeFlag && (this.transform.parent is null || this.transform.parent.gameObject.activeInHierarchy);

    /// <summary>Sets the active flag; activating awakes behaviours not awoken yet.</summary>
    public void SetActive(bool value)
    {
        this.activeFlag = value;
        if (value)
            EngineHost.AwakeTree(this);
    }

    /// <summary>True when the tag is t.</summary>
    public bool CompareTag(string t) => this.tag == t;

    /// <summary>The first component that is a T (class or interface), or null.</summary>
    public T GetComponent<T>() => this.components.OfType<T>().FirstOrDefault();

    /// <summary>The first component of the type, or null.</summary>
    public Component GetComponent(Type type) => this.components.FirstOrDefault(type.IsInstanceOfType);

    /// <summary>All components that are T.</summary>
    public T[] GetComponents<T>() => this.components.OfType<T>().ToArray();

    /// <summary>The first T here or below, depth first.</summary>
    public T GetComponentInChildren<T>(bool includeInactive = false) => this.GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    /// <summary>All T here and below, depth first.</summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        List<T> list = new List<T>();
        EngineHost.Collect(this, includeInactive, list);
        return list.ToArray();
    }

    /// <summary>Adds a component (first the missing ones its RequireComponent names); Awake runs if the object is active.</summary>
    public T AddComponent<T>() where T : Component => (T)this.AddComponent(typeof(T));

    /// <summary>See AddComponent&lt;T&gt;.</summary>
    public Component AddComponent(Type type)
    {
        foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            if (this.GetComponent(r.type) is null)
                this.AddComponent(r.type);
        Component c = (Component)Activator.CreateInstance(type, true);
        this.Attach(c);
        if (c is MonoBehaviour m)
            EngineHost.Awake(m);
        return c;
    }

    internal void Attach(Component c)
    {
        c.owner = this;
        this.components.Add(c);
    }

    /// <summary>The first active scene object with that name, or null.</summary>
    public static GameObject Find(string name) => EngineHost.SceneObjects<GameObject>(false).FirstOrDefault(g => g.name == name);
}

/// <summary>A part of a GameObject.</summary>
public class Component : Object
{
    internal GameObject owner;

    /// <summary>The object this is on.</summary>
    public GameObject gameObject => this.owner;

    /// <summary>The object's transform.</summary>
    public Transform transform => this.owner?.transform;

    /// <summary>The object's name.</summary>
    public override string name { get => this.owner?.name; set => this.owner.name = value; }

    /// <summary>The object's tag.</summary>
    public string tag { get => this.owner.tag; set => this.owner.tag = value; }

    /// <summary>True when the object's tag is t.</summary>
    public bool CompareTag(string t) => this.owner.CompareTag(t);

    /// <summary>See GameObject.GetComponent.</summary>
    public T GetComponent<T>() => this.owner.GetComponent<T>();

    /// <summary>See GameObject.GetComponentInChildren.</summary>
    public T GetComponentInChildren<T>(bool includeInactive = false) => this.owner.GetComponentInChildren<T>(includeInactive);
}

/// <summary>A component that can be disabled.</summary>
public class Behaviour : Component
{
    [SerializeField] private bool m_Enabled = true;

    /// <summary>Only enabled behaviours get Start and Update.</summary>
    public bool enabled { get => this.m_Enabled; set => this.m_Enabled = value; }

    /// <summary>Enabled, on an object active in the hierarchy.</summary>
    public bool isActiveAndEnabled => this.m_Enabled && this.owner != null && this.owner.activeInHierarchy;
}

/// <summary>Base of scripts: Awake, Start, Update and OnDestroy are found by name; coroutines.</summary>
public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;

    /// <summary>Runs the routine to its first yield now, then resumes it each frame once its wait is over.</summary>
    public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);

    /// <summary>Stops a coroutine.</summary>
    public void StopCoroutine(Coroutine routine)
    {
        if (routine != null)
            routine.done = true;
    }

    /// <summary>Stops the coroutines started with that enumerator.</summary>
    public void StopCoroutine(IEnumerator routine) => EngineHost.coroutines.FindAll(c => c.owner == this && c.routine == routine).ForEach(c => c.done = true);

    /// <summary>Stops this behaviour's coroutines.</summary>
    public void StopAllCoroutines() => EngineHost.coroutines.FindAll(c => c.owner == this).ForEach(c => c.done = true);
}

/// <summary>Pose and place in the hierarchy; world = parent world + local (no scale or rotation math).</summary>
public class Transform : Component
{
    internal Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();

    /// <summary>Position relative to the parent.</summary>
    public Vector3 localPosition { get; set; }

    /// <summary>Scale relative to the parent.</summary>
    public Vector3 localScale { get; set; } = Vector3.one;

    /// <summary>Rotation relative to the parent, in degrees.</summary>
    public Vector3 localEulerAngles { get; set; }

    /// <summary>World position.</summary>
    public Vector3 position
    {
        get => this.parentTransform is null ? this.localPosition : this.parentTransform.position + this.localPosition;
        set => this.localPosition = this.parentTransform is null ? value : value - this.parentTransform.position;
    }

    /// <summary>The parent (null for a root); setting it keeps the world position.</summary>
    public Transform parent { get => this.parentTransform; set => this.SetParent(value); }

    /// <summary>The topmost ancestor.</summary>
    public Transform root => this.parentTransform is null ? this : this.parentTransform.root;

    /// <summary>Number of children.</summary>
    public int childCount => this.children.Count;

    /// <summary>The child at that sibling index.</summary>
    public Transform GetChild(int index) => this.children[index];

    /// <summary>Sets the parent, keeping the world position.</summary>
    public void SetParent(Transform parent) => this.SetParent(parent, true);

    /// <summary>Makes this the parent's last child; worldPositionStays keeps the world position, else the local one.</summary>
    public void SetParent(Transform parent, bool worldPositionStays)
    {
        Vector3 world = this.position;
        this.parentTransform?.children.Remove(this);
        this.parentTransform = parent;
        parent?.children.Add(this);
        if (worldPositionStays)
            this.position = world;
        EngineHost.AwakeTree(this.gameObject);
    }

    /// <summary>Index among the parent's children (or among the roots).</summary>
    public int GetSiblingIndex() => this.parentTransform is null ? EngineHost.Roots().IndexOf(this.gameObject) : this.parentTransform.children.IndexOf(this);

    /// <summary>Moves to that index among the parent's children (roots keep their order).</summary>
    public void SetSiblingIndex(int index)
    {
        List<Transform> siblings = this.parentTransform?.children;
        if (siblings != null && siblings.Remove(this))
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
    }

    /// <summary>Moves to the end of the parent's children: drawn last, on top.</summary>
    public void SetAsLastSibling() => this.SetSiblingIndex(int.MaxValue);
}

/// <summary>Transform of a UI element: a size, and a rect centred on the position.</summary>
public class RectTransform : Transform
{
    /// <summary>The local x and y.</summary>
    public Vector2 anchoredPosition
    {
        get => this.localPosition;
        set => this.localPosition = new Vector3(value.x, value.y, this.localPosition.z);
    }

    /// <summary>Width and height.</summary>
    public Vector2 sizeDelta { get; set; }

    /// <summary>The local rect, centred on the position.</summary>
    public Rect rect => new Rect(-this.sizeDelta.x / 2, -this.sizeDelta.y / 2, this.sizeDelta.x, this.sizeDelta.y);
}

/// <summary>Makes Instantiate copy a non-public field.</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

/// <summary>Hides a field in the inspector (no effect here).</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class HideInInspectorAttribute : Attribute { }

/// <summary>Inspector header above a field (no effect here).</summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public sealed class HeaderAttribute : Attribute
{
    /// <summary>Makes the attribute.</summary>
    public HeaderAttribute(string header) { }
}

/// <summary>AddComponent of the class first adds a component of this type when missing.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    internal readonly Type type;

    /// <summary>Makes the attribute.</summary>
    public RequireComponent(Type type) { this.type = type; }
}
