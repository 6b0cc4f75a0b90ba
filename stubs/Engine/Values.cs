// Stand-in for the engine's value types and services: Vector2, Vector3, Rect, Color, Sprite, Animator, Camera, Canvas, Input, KeyCode, Time, WaitForSeconds, Coroutine, Debug, LogType, Application, SystemInfo, FontStyle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine;

/// <summary>A 2D vector.</summary>
public struct Vector2
{
    /// <summary>Components.</summary>
    public float x, y;

    /// <summary>Makes a vector.</summary>
    public Vector2(float x, float y) { this.x = x; this.y = y; }

    /// <summary>(0, 0).</summary>
    public static Vector2 zero => new Vector2(0, 0);

    /// <summary>Difference.</summary>
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

    /// <summary>Drops z.</summary>
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

    /// <summary>z = 0.</summary>
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
}

/// <summary>A 3D vector.</summary>
public struct Vector3
{
    /// <summary>Components.</summary>
    public float x, y, z;

    /// <summary>Makes a vector.</summary>
    public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }

    /// <summary>(0, 0, 0).</summary>
    public static Vector3 zero => new Vector3(0, 0, 0);

    /// <summary>(1, 1, 1).</summary>
    public static Vector3 one => new Vector3(1, 1, 1);

    /// <summary>Sum.</summary>
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

    /// <summary>Difference.</summary>
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
}

/// <summary>A rectangle from corner (x, y).</summary>
public struct Rect
{
    /// <summary>Corner and size.</summary>
    public float x, y, width, height;

    /// <summary>Makes a rect.</summary>
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

    /// <summary>True when the point is inside (far edges excluded).</summary>
    public bool Contains(Vector2 p) => p.x >= this.x && p.x < this.x + this.width && p.y >= this.y && p.y < this.y + this.height;
}

/// <summary>An RGBA colour, components 0 to 1.</summary>
public struct Color
{
    /// <summary>Components.</summary>
    public float r, g, b, a;

    /// <summary>Makes a colour.</summary>
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

    /// <summary>Named colours.</summary>
    public static readonly Color white = new Color(1, 1, 1), black = new Color(0, 0, 0), red = new Color(1, 0, 0),
        green = new Color(0, 1, 0), gray = new Color(0.5f, 0.5f, 0.5f);
}

/// <summary>An image asset (a plain named object here).</summary>
public class Sprite : Object { }

/// <summary>Animation parameters; the host's clip events (EngineHost.AddClipEvent) fire when they are set.</summary>
public class Animator : Behaviour
{
    private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

    /// <summary>The bool's value (false when never set).</summary>
    public bool GetBool(string name) => this.bools.TryGetValue(name, out bool v) && v;

    /// <summary>Sets a bool; a change starts the clip events registered for that value.</summary>
    public void SetBool(string name, bool value)
    {
        bool changed = this.GetBool(name) != value;
        this.bools[name] = value;
        if (changed)
            EngineHost.ParameterSet(this, name, value, false);
    }

    /// <summary>Sets a trigger: starts its clip events.</summary>
    public void SetTrigger(string name) => EngineHost.ParameterSet(this, name, true, true);
}

/// <summary>The camera; screen and world points are the same here.</summary>
public class Camera : Behaviour
{
    /// <summary>The main camera.</summary>
    public static Camera main { get; } = new Camera();

    /// <summary>Returns the point itself.</summary>
    public Vector3 ScreenToWorldPoint(Vector3 position) => position;
}

/// <summary>Root of a UI.</summary>
public class Canvas : Behaviour
{
    /// <summary>Layout is immediate here: nothing to do.</summary>
    public static void ForceUpdateCanvases() { }
}

/// <summary>Keys the host can press.</summary>
public enum KeyCode { Escape = 27 }

/// <summary>Mouse and keys as the host sets them (EngineHost.MousePosition, SetMouseButton, PressKey).</summary>
public static class Input
{
    /// <summary>The mouse position.</summary>
    public static Vector3 mousePosition => EngineHost.MousePosition;

    /// <summary>True in the frame after the button went up.</summary>
    public static bool GetMouseButtonUp(int button) => EngineHost.released.Contains(button);

    /// <summary>True in the frame after the key was pressed.</summary>
    public static bool GetKeyDown(KeyCode key) => EngineHost.pressed.Contains(key);
}

/// <summary>Game time, advanced by EngineHost.Frame.</summary>
public static class Time
{
    internal static double now;

    /// <summary>The current frame's duration.</summary>
    public static float deltaTime { get; internal set; }

    /// <summary>Frames run so far.</summary>
    public static int frameCount { get; internal set; }
}

/// <summary>Yielded by a coroutine to wait seconds of game time.</summary>
public sealed class WaitForSeconds
{
    internal readonly float seconds;

    /// <summary>Makes the wait.</summary>
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

/// <summary>A running coroutine.</summary>
public sealed class Coroutine
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal int frame;
    internal double resumeAt;
    internal bool done;

    internal Coroutine() { }
}

/// <summary>Kinds of log messages.</summary>
public enum LogType { Log }

/// <summary>Logging to the console.</summary>
public static class Debug
{
    /// <summary>Writes a line to standard output.</summary>
    public static void Log(object message) => Console.WriteLine(message);

    /// <summary>Writes "Error: message" to standard error.</summary>
    public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);

    /// <summary>Writes the exception with its stack to standard error.</summary>
    public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
}

/// <summary>Application settings.</summary>
public static class Application
{
    /// <summary>The save folder: EngineHost.PersistentDataPath.</summary>
    public static string persistentDataPath => EngineHost.PersistentDataPath;
}

/// <summary>Device information.</summary>
public static class SystemInfo
{
    /// <summary>A hash of the machine and user names, stable across runs.</summary>
    public static string deviceUniqueIdentifier { get; } =
        Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
}

/// <summary>Font styles of a Text.</summary>
public enum FontStyle { Normal, Italic }
