// Stand-in for the engine's player loop: the host API (frames, scenes, prefabs, input, clip events) plus the object registry, destruction, coroutines and Instantiate's copying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine;

/// <summary>How a host program (the example, tests) drives the engine.</summary>
public static class EngineHost
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Object> pendingDestroy = new List<Object>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    // Mouse buttons (int) and keys (KeyCode): held, down/up in this frame, down/up for the next frame.
    internal static readonly HashSet<object> held = new HashSet<object>(), pressed = new HashSet<object>(), released = new HashSet<object>();
    private static readonly HashSet<object> nextPressed = new HashSet<object>(), nextReleased = new HashSet<object>();
    private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
    private static readonly List<(Animator animator, string parameter, bool value, float seconds, Action onEnd)> clipEvents = new List<(Animator, string, bool, float, Action)>();
    private static readonly List<(double time, Animator animator, Action onEnd)> clipCalls = new List<(double, Animator, Action)>();
    private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
    private static readonly string defaultDataPath = Path.Combine(Path.GetTempPath(), "PlayRealSamples");
    private static string pendingScene;

    /// <summary>The mouse position that Input.mousePosition returns.</summary>
    public static Vector3 MousePosition { get; set; }

    /// <summary>What Application.persistentDataPath returns (a temp folder by default).</summary>
    public static string PersistentDataPath { get; set; } = defaultDataPath;

    /// <summary>The name of the scene loaded last ("" before any).</summary>
    public static string ActiveSceneName { get; private set; } = "";

    /// <summary>Registers the builder that makes a scene's objects when the scene loads.</summary>
    public static void RegisterScene(string name, Action build) => scenes[name] = build;

    /// <summary>Makes the object (a root from now on) and its children a prefab: never started or updated, not found, kept across loads.</summary>
    public static GameObject MakePrefab(GameObject go)
    {
        go.transform.SetParent(null, false);
        go.prefab = true;
        return go;
    }

    /// <summary>Sets a mouse button; GetMouseButtonDown/Up are true in the next frame when this changes it.</summary>
    public static void SetMouseButton(int button, bool down)
    {
        if (down ? held.Add(button) : held.Remove(button))
            (down ? nextPressed : nextReleased).Add(button);
    }

    /// <summary>Presses a key: GetKeyDown is true during the next frame only.</summary>
    public static void PressKey(KeyCode key) => nextPressed.Add(key);

    /// <summary>Calls onEnd seconds of game time after the trigger parameter is set, or the bool parameter changes to value.</summary>
    public static void AddClipEvent(Animator animator, string parameter, bool value, float seconds, Action onEnd) => clipEvents.Add((animator, parameter, value, seconds, onEnd));

    /// <summary>Runs one frame: time, Start, Update, coroutines, clip events, then destroys and a requested scene load.</summary>
    public static void Frame(float deltaSeconds)
    {
        Time.frameCount++;
        Time.deltaTime = deltaSeconds;
        Time.now += deltaSeconds;
        Latch(pressed, nextPressed);
        Latch(released, nextReleased);

        foreach (MonoBehaviour b in Behaviours().Where(b => !b.started && b.isActiveAndEnabled && Object.Alive(b)))
        {
            b.started = true;
            if (Call(b, "Start") is IEnumerator routine)
                b.StartCoroutine(routine);
        }
        foreach (MonoBehaviour b in Behaviours())
            if (b.started && b.isActiveAndEnabled && Object.Alive(b))
                Call(b, "Update");

        foreach (Coroutine c in coroutines.ToArray())
        {
            if (!c.done && (!Object.Alive(c.owner) || !c.owner.gameObject.activeInHierarchy))
                c.done = true;
            if (!c.done && Time.frameCount > c.frame && (c.wait is Coroutine other ? other.done : Time.now >= c.resumeAt))
                Step(c);
        }
        coroutines.RemoveAll(c => c.done);

        foreach (var call in clipCalls.Where(call => Time.now >= call.time).ToList())
        {
            clipCalls.Remove(call);
            if (Object.Alive(call.animator))
                Guard(call.onEnd);
        }

        DestroyPending();
        if (pendingScene != null)
            LoadPendingScene();
        pressed.Clear();
        released.Clear();
    }

    /// <summary>Destroys every object (OnDestroy is called), and forgets scenes, prefabs, time, input and settings.</summary>
    public static void Reset()
    {
        foreach (GameObject root in Roots(true))
            DestroyNow(root);
        objects.Clear();
        pendingDestroy.Clear();
        coroutines.Clear();
        scenes.Clear();
        clipEvents.Clear();
        clipCalls.Clear();
        foreach (HashSet<object> set in new[] { held, pressed, released, nextPressed, nextReleased })
            set.Clear();
        (pendingScene, ActiveSceneName, MousePosition, PersistentDataPath) = (null, "", Vector3.zero, defaultDataPath);
        (Time.now, Time.deltaTime, Time.frameCount) = (0, 0, 0);
    }

    private static void Latch<T>(HashSet<T> now, HashSet<T> next)
    {
        now.Clear();
        now.UnionWith(next);
        next.Clear();
    }

    internal static List<GameObject> Roots(bool withPrefabs = false) => objects.Where(g => g.transform.parentTransform is null && (withPrefabs || !g.prefab)).ToList();

    /// <summary>The scene's T (GameObjects or components) in draw order: roots in order, each before its children.</summary>
    internal static List<T> SceneObjects<T>(bool includeInactive)
    {
        List<T> list = new List<T>();
        foreach (GameObject root in Roots())
            Collect(root, includeInactive, list);
        return list;
    }

    internal static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
    {
        if (!includeInactive && !g.activeFlag)
            return;
        if (g is T t)
            list.Add(t);
        else
            list.AddRange(g.components.OfType<T>());
        foreach (Transform child in g.transform.children)
            Collect(child.gameObject, includeInactive, list);
    }

    private static List<MonoBehaviour> Behaviours() => SceneObjects<MonoBehaviour>(true);

    /// <summary>Calls a parameterless method by name (private ones too); an exception is logged.</summary>
    private static object Call(MonoBehaviour b, string name)
    {
        Type type = b.GetType();
        if (!methods.TryGetValue((type, name), out MethodInfo m))
        {
            for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            methods[(type, name)] = m;
        }
        try { return m?.Invoke(b, null); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
    }

    private static void Guard(Action action)
    {
        try { action(); }
        catch (Exception e) { Debug.LogException(e); }
    }

    internal static void Awake(MonoBehaviour m)
    {
        if (!m.awoken && m.gameObject.activeInHierarchy)
        {
            m.awoken = true;
            Call(m, "Awake");
        }
    }

    internal static void AwakeTree(GameObject g)
    {
        if (!Object.Alive(g) || !g.activeInHierarchy)
            return;
        foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().ToList())
            Awake(m);
        foreach (Transform child in g.transform.children.ToList())
            AwakeTree(child.gameObject);
    }

    private static void DestroyPending()
    {
        while (pendingDestroy.Count > 0)
        {
            Object[] batch = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (Object o in batch)
                DestroyNow(o);
        }
    }

    /// <summary>Calls OnDestroy on the awoken behaviours (parents first), then marks everything destroyed and detaches it.</summary>
    private static void DestroyNow(Object o)
    {
        if (!Object.Alive(o) || o is Transform)
            return;
        if (o is Component c)
        {
            Ended(c);
            c.owner.components.Remove(c);
            c.destroyed = true;
            return;
        }
        GameObject go = (GameObject)o;
        List<GameObject> tree = new List<GameObject>();
        Collect(go, true, tree);
        foreach (GameObject g in tree)
            foreach (Component part in g.components.ToList())
                Ended(part);
        go.transform.parentTransform?.children.Remove(go.transform);
        go.transform.parentTransform = null;
        foreach (GameObject g in tree)
        {
            objects.Remove(g);
            g.destroyed = true;
            g.components.ForEach(part => part.destroyed = true);
        }
    }

    private static void Ended(Component c)
    {
        if (c is MonoBehaviour m)
        {
            coroutines.FindAll(r => r.owner == m).ForEach(r => r.done = true);
            if (m.awoken)
                Call(m, "OnDestroy");
        }
    }

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        if (!owner.gameObject.activeInHierarchy)
        {
            Debug.LogError($"Coroutine couldn't be started because {owner.name} is inactive");
            return null;
        }
        Coroutine c = new Coroutine { owner = owner, routine = routine };
        c.stack.Push(routine);
        coroutines.Add(c);
        Step(c);
        return c;
    }

    /// <summary>Runs the coroutine to its next yield; a yielded IEnumerator runs nested at once.</summary>
    private static void Step(Coroutine c)
    {
        while (c.stack.Count > 0)
        {
            IEnumerator top = c.stack.Peek();
            bool more;
            try { more = top.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); break; }
            if (!more)
            {
                c.stack.Pop();
                continue;
            }
            if (top.Current is IEnumerator nested)
            {
                c.stack.Push(nested);
                continue;
            }
            c.wait = top.Current;
            c.frame = Time.frameCount;
            c.resumeAt = c.wait is WaitForSeconds w ? Time.now + w.seconds : 0;
            return;
        }
        c.done = true;
    }

    internal static void ParameterSet(Animator animator, string parameter, bool value, bool trigger)
    {
        foreach (var e in clipEvents)
            if (ReferenceEquals(e.animator, animator) && e.parameter == parameter && (trigger || e.value == value))
                clipCalls.Add((Time.now + e.seconds, animator, e.onEnd));
    }

    internal static void RequestScene(string name)
    {
        if (scenes.ContainsKey(name))
            pendingScene = name;
        else
            Debug.LogError($"Scene '{name}' is not registered");
    }

    private static void LoadPendingScene()
    {
        string name = pendingScene;
        pendingScene = null;
        foreach (GameObject root in Roots())
            if (!root.keepOnLoad)
                DestroyNow(root);
        DestroyPending();
        ActiveSceneName = name;
        Guard(scenes[name]);
    }

    internal static T Clone<T>(T original, Transform parent) where T : Object
    {
        GameObject source = original as GameObject ?? (original as Component)?.gameObject
            ?? throw new ArgumentException("Instantiate needs a GameObject or a component");
        Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        GameObject copy = CopyTree(source, map);
        copy.name = source.name + "(Clone)";
        foreach (KeyValuePair<object, object> pair in map.ToList())
            if (pair.Key is Component && !(pair.Key is Transform))
                CopyFields(pair.Key, pair.Value, map);
        if (parent != null)
            copy.transform.SetParent(parent, false);
        else
            copy.transform.localPosition = source.transform.position;
        AwakeTree(copy);
        return (T)map[original];
    }

    private static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
    {
        GameObject g = new GameObject(source.name) { tag = source.tag, activeFlag = source.activeFlag };
        RectTransform from = (RectTransform)source.transform, to = (RectTransform)g.transform;
        to.localPosition = from.localPosition;
        to.localScale = from.localScale;
        to.localEulerAngles = from.localEulerAngles;
        to.sizeDelta = from.sizeDelta;
        map[source] = g;
        map[from] = to;
        foreach (Component c in source.components.Skip(1))
        {
            Component n = (Component)Activator.CreateInstance(c.GetType(), true);
            g.Attach(n);
            map[c] = n;
        }
        foreach (Transform child in from.children)
        {
            Transform t = CopyTree(child.gameObject, map).transform;
            t.parentTransform = to;
            to.children.Add(t);
        }
        return g;
    }

    /// <summary>Copies the public and [SerializeField] instance fields of every class of the object.</summary>
    private static void CopyFields(object from, object to, Dictionary<object, object> map)
    {
        for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
    }

    /// <summary>Objects in the copied hierarchy map to their copies, others stay; events, arrays, lists and [Serializable] classes are copied; dictionaries shallowly.</summary>
    private static object CopyValue(object v, Dictionary<object, object> map)
    {
        if (v == null)
            return null;
        if (map.TryGetValue(v, out object done))
            return done;
        Type t = v.GetType();
        if (v is Object || t.IsValueType || v is string || v is Delegate)
            return v;
        object n;
        if (v is UnityEventBase e)
            n = map[v] = e.CopyWith(map);
        else if (v is IList list)
        {
            IList copy = v is Array ? Array.CreateInstance(t.GetElementType(), list.Count) : (IList)Activator.CreateInstance(t);
            n = map[v] = copy;
            for (int i = 0; i < list.Count; i++)
                if (copy is Array)
                    copy[i] = CopyValue(list[i], map);
                else
                    copy.Add(CopyValue(list[i], map));
        }
        else if (v is IDictionary d)
        {
            IDictionary copy = (IDictionary)Activator.CreateInstance(t);
            foreach (DictionaryEntry entry in d)
                copy.Add(entry.Key, entry.Value);
            n = map[v] = copy;
        }
        else if (t.IsDefined(typeof(SerializableAttribute), false))
        {
            n = map[v] = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, n, map);
        }
        else
            n = v;
        return n;
    }
}
