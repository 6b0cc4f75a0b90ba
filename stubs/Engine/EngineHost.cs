// Stand-in for the engine's player loop: the host API (frames, scenes, prefabs, input, clip events) plus the object registry, destruction, coroutines and Instantiate's copying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine;

/// <summary>How a host program (the example, tests) drives the engine.</summary>
public static class EngineHost
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<GameObject> pendingDestroy = new List<GameObject>();
    private static readonly List<Coroutine> coroutines = new List<Coroutine>();
    // Keys pressed and mouse buttons released since the last frame (Input sees them during the next frame), mouse buttons held.
    internal static readonly HashSet<object> pressed = new HashSet<object>(), released = new HashSet<object>();
    private static readonly HashSet<object> held = new HashSet<object>();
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

    /// <summary>Sets a mouse button; GetMouseButtonUp is true in the next frame when this releases it.</summary>
    public static void SetMouseButton(int button, bool down)
    {
        if (down)
            held.Add(button);
        else if (held.Remove(button))
            released.Add(button);
    }

    /// <summary>Presses a key: GetKeyDown is true during the next frame only.</summary>
    public static void PressKey(KeyCode key) => pressed.Add(key);

    /// <summary>Calls onEnd seconds of game time after the trigger parameter is set, or the bool parameter changes to value.</summary>
    public static void AddClipEvent(Animator animator, string parameter, bool value, float seconds, Action onEnd) => clipEvents.Add((animator, parameter, value, seconds, onEnd));

    /// <summary>Runs one frame: time, Start, Update, coroutines, clip events, then destroys and a requested scene load.</summary>
    public static void Frame(float deltaSeconds)
    {
        Time.frameCount++;
        Time.deltaTime = deltaSeconds;
        Time.now += deltaSeconds;

        foreach (MonoBehaviour b in Behaviours().Where(b => !b.started && b.isActiveAndEnabled))
        {
            b.started = true;
            Call(b, "Start");
        }
        foreach (MonoBehaviour b in Behaviours())
            if (b.started && b.isActiveAndEnabled)
                Call(b, "Update");

        foreach (Coroutine c in coroutines.ToArray())
        {
            if (c.done)
                continue;
            if (!c.owner.isActiveAndEnabled)
                c.done = true;
            else if (Time.frameCount > c.frame && Time.now >= c.resumeAt)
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
        foreach (HashSet<object> set in new[] { held, pressed, released })
            set.Clear();
        (pendingScene, ActiveSceneName, MousePosition, PersistentDataPath) = (null, "", Vector3.zero, defaultDataPath);
        (Time.now, Time.deltaTime, Time.frameCount) = (0, 0, 0);
    }

    internal static List<GameObject> Roots(bool withPrefabs = false) => objects.Where(g => g.transform.parent is null && (withPrefabs || !g.prefab)).ToList();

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
    private static void Call(MonoBehaviour b, string name)
    {
        Type type = b.GetType();
        if (!methods.TryGetValue((type, name), out MethodInfo m))
        {
            for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            methods[(type, name)] = m;
        }
        try { m?.Invoke(b, null); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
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
            GameObject[] batch = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (GameObject go in batch)
                DestroyNow(go);
        }
    }

    /// <summary>Calls OnDestroy on the awoken behaviours (parents first), then marks everything destroyed and detaches it.</summary>
    private static void DestroyNow(GameObject go)
    {
        if (!Object.Alive(go))
            return;
        List<GameObject> tree = new List<GameObject>();
        Collect(go, true, tree);
        foreach (MonoBehaviour m in tree.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
        {
            coroutines.FindAll(r => r.owner == m).ForEach(r => r.done = true);
            if (m.awoken)
                Call(m, "OnDestroy");
        }
        go.transform.parent?.children.Remove(go.transform);
        go.transform.parent = null;
        foreach (GameObject g in tree)
        {
            objects.Remove(g);
            g.destroyed = true;
            g.components.ForEach(part => part.destroyed = true);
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
        coroutines.Add(c);
        Step(c);
        return c;
    }

    /// <summary>Runs the coroutine to its next yield; a WaitForSeconds sets when it resumes, anything else resumes it next frame.</summary>
    private static void Step(Coroutine c)
    {
        try { c.done = !c.routine.MoveNext(); }
        catch (Exception e) { Debug.LogException(e); c.done = true; }
        c.frame = Time.frameCount;
        c.resumeAt = !c.done && c.routine.Current is WaitForSeconds w ? Time.now + w.seconds : 0;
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

    internal static T Clone<T>(T original) where T : Component
    {
        GameObject source = original.gameObject;
        Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        GameObject copy = CopyTree(source, map);
        copy.name = source.name + "(Clone)";
        foreach (KeyValuePair<object, object> pair in map.ToList())
            if (pair.Key is Component && !(pair.Key is Transform))
                CopyFields(pair.Key, pair.Value, map);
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
            t.parent = to;
            to.children.Add(t);
        }
        return g;
    }

    /// <summary>Copies the public and [SerializeField] instance fields of every class of the object.</summary>
    private static void CopyFields(object from, object to, Dictionary<object, object> map)
    {
        for (Type t = from.GetType(); t != typeof(Object) && t != typeof(object); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
    }

    /// <summary>Objects in the copied hierarchy map to their copies, others stay; events, lists and [Serializable] classes are copied.</summary>
    private static object CopyValue(object v, Dictionary<object, object> map)
    {
        if (v == null)
            return null;
        if (map.TryGetValue(v, out object done))
            return done;
        Type t = v.GetType();
        if (v is Object || t.IsValueType || v is string || v is Delegate)
            return v;
        if (v is UnityEventBase e)
            return map[v] = e.CopyWith(map);
        if (v is IList list)
        {
            IList copy = (IList)(map[v] = Activator.CreateInstance(t));
            foreach (object item in list)
                copy.Add(CopyValue(item, map));
            return copy;
        }
        if (!t.IsDefined(typeof(SerializableAttribute), false))
            return v;
        object n = map[v] = Activator.CreateInstance(t, true);
        CopyFields(v, n, map);
        return n;
    }
}
