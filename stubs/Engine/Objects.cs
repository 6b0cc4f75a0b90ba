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

    /// <summary>The object's name.</summary>
    public virtual string name { get; set; }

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

    /// <summary>Copies the hierarchy of a component's GameObject and returns the component's copy.</summary>
    public static T Instantiate<T>(T original) where T : Component => EngineHost.Clone(original);

    /// <summary>Destroys a GameObject (with its children) at the end of the frame, calling OnDestroy.</summary>
    public static void Destroy(GameObject obj)
    {
        if (Alive(obj))
            EngineHost.pendingDestroy.Add(obj);
    }

    /// <summary>Keeps the target's root object across scene loads.</summary>
    public static void DontDestroyOnLoad(GameObject target) => target.transform.root.gameObject.keepOnLoad = true;

    /// <summary>The first T on an active scene object, or null.</summary>
    public static T FindObjectOfType<T>() where T : Object => EngineHost.SceneObjects<T>(false).FirstOrDefault();
}

/// <summary>A scene object: name, tag, active flag, components, and a RectTransform.</summary>
public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool activeFlag = true, prefab, keepOnLoad;

    /// <summary>Makes an active root object with a RectTransform.</summary>
    public GameObject(string name)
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

    /// <summary>The first component that is a T (class or interface), or null.</summary>
    public T GetComponent<T>() => this.components.OfType<T>().FirstOrDefault();

    /// <summary>Adds a component; Awake runs if the object is active.</summary>
    public T AddComponent<T>() where T : Component
    {
        T c = (T)Activator.CreateInstance(typeof(T), true);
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
    public string tag => this.owner.tag;

    /// <summary>True when the object's tag is t.</summary>
    public bool CompareTag(string t) => this.owner.tag == t;

    /// <summary>See GameObject.GetComponent.</summary>
    public T GetComponent<T>() => this.owner.GetComponent<T>();
}

/// <summary>A component that gets Start and Update while its object is alive and active.</summary>
public class Behaviour : Component
{
    /// <summary>On a live object active in the hierarchy.</summary>
    public bool isActiveAndEnabled => this.owner != null && this.owner.activeInHierarchy;
}

/// <summary>Base of scripts: Awake, Start, Update and OnDestroy are found by name; coroutines.</summary>
public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;

    /// <summary>Runs the routine to its first yield now, then resumes it each frame once its wait is over.</summary>
    public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
}

/// <summary>Pose and place in the hierarchy; world = parent world + local (no scale or rotation math).</summary>
public class Transform : Component
{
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
        get => this.parent is null ? this.localPosition : this.parent.position + this.localPosition;
        set => this.localPosition = this.parent is null ? value : value - this.parent.position;
    }

    /// <summary>The parent (null for a root).</summary>
    public Transform parent { get; internal set; }

    /// <summary>The topmost ancestor.</summary>
    public Transform root => this.parent is null ? this : this.parent.root;

    /// <summary>Number of children.</summary>
    public int childCount => this.children.Count;

    /// <summary>The child at that sibling index.</summary>
    public Transform GetChild(int index) => this.children[index];

    /// <summary>Makes this the parent's last child; worldPositionStays keeps the world position, else the local one.</summary>
    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        Vector3 world = this.position;
        this.parent?.children.Remove(this);
        this.parent = parent;
        parent?.children.Add(this);
        if (worldPositionStays)
            this.position = world;
        EngineHost.AwakeTree(this.gameObject);
    }

    /// <summary>Moves to that index among the parent's children (roots keep their order).</summary>
    public void SetSiblingIndex(int index)
    {
        List<Transform> siblings = this.parent?.children;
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

/// <summary>Names a component the class needs (callers name RectTransform, which every object has: nothing to add).</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    /// <summary>Makes the attribute.</summary>
    public RequireComponent(Type type) { }
}
