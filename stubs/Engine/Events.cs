// Stand-in for the engine's UnityEngine.Events: UnityEvent, UnityEvent<T0>, UnityEvent<T0,T1> and the UnityAction delegates.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events;

/// <summary>A callback without argument.</summary>
public delegate void UnityAction();

/// <summary>A callback with one argument.</summary>
public delegate void UnityAction<T0>(T0 arg0);

/// <summary>A callback with two arguments.</summary>
public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

/// <summary>Listener list shared by the event classes.</summary>
public abstract class UnityEventBase
{
    internal readonly List<Delegate> calls = new List<Delegate>();

    /// <summary>A new event of the same type with the same listeners; a listener on an object of the map is bound to its copy.</summary>
    internal UnityEventBase CopyWith(IDictionary<object, object> map)
    {
        UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(this.GetType(), true);
        foreach (Delegate d in this.calls)
            copy.calls.Add(d.Target is Object && map.TryGetValue(d.Target, out object target) ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d);
        return copy;
    }
}

/// <summary>An event without argument.</summary>
public class UnityEvent : UnityEventBase
{
    /// <summary>Adds a listener.</summary>
    public void AddListener(UnityAction call) => this.calls.Add(call);

    /// <summary>Calls the listeners in the order they were added.</summary>
    public void Invoke()
    {
        foreach (UnityAction call in this.calls.ToArray())
            call();
    }
}

/// <summary>An event with one argument.</summary>
public class UnityEvent<T0> : UnityEventBase
{
    /// <summary>Adds a listener.</summary>
    public void AddListener(UnityAction<T0> call) => this.calls.Add(call);

    /// <summary>Calls the listeners in the order they were added.</summary>
    public void Invoke(T0 arg0)
    {
        foreach (UnityAction<T0> call in this.calls.ToArray())
            call(arg0);
    }
}

/// <summary>An event with two arguments.</summary>
public class UnityEvent<T0, T1> : UnityEventBase
{
    /// <summary>Adds a listener.</summary>
    public void AddListener(UnityAction<T0, T1> call) => this.calls.Add(call);

    /// <summary>Calls the listeners in the order they were added.</summary>
    public void Invoke(T0 arg0, T1 arg1)
    {
        foreach (UnityAction<T0, T1> call in this.calls.ToArray())
            call(arg0, arg1);
    }
}
