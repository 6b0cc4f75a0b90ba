using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using RentaBex.Common.Plugin.UI;
using RentaBex.PlayReal.Samples.Domain.Game;
using RentaBex.PlayReal.Samples.UI;
using RentaBex.PlayReal.Samples.UI.Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example;

/// <summary>
/// The user's verbs: each performs one line as a user would and returns what it prints. Objects
/// are named by their object name; instantiated items get a "#n" suffix (none if their name is
/// new), and objects inside an item are named "Item#n.Child".
/// </summary>
public static class Commands
{
    /// <summary>Game time of one frame run by `wait`, `key` and `drag`.</summary>
    public const float Step = 0.05f;

    private const string Usage = "verbs: show, click NAME, toggle NAME, type NAME TEXT, choose NAME INDEX, drag NAME TARGET, key NAME, wait SECONDS, quit";
    private static readonly Dictionary<GameObject, (string Base, string Name)> Names = new(ReferenceEqualityComparer.Instance);
    private static readonly Dictionary<string, int> Counters = new();

    /// <summary>Forgets the names given to instantiated items (a new scene is built).</summary>
    internal static void ForgetNames()
    {
        Names.Clear();
        Counters.Clear();
    }

    /// <summary>Performs one verb line and returns its output.</summary>
    public static string Execute(string line)
    {
        string[] words = (line ?? string.Empty).Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string verb = words.Length > 0 ? words[0].ToLowerInvariant() : string.Empty;
        string name = words.Length > 1 ? words[1] : null, rest = words.Length > 2 ? words[2] : string.Empty;
        switch (verb)
        {
            case "": return string.Empty;
            case "show": return Show();
            case "quit": return "bye";
            case "wait" when float.TryParse(name, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                Frames((int)Math.Ceiling(seconds / Step));
                return "waited " + name + " s";
            case "key" when Enum.TryParse(name, true, out KeyCode key):
                EngineHost.PressKey(key);
                Frames(1);
                return "pressed " + key;
            case "wait": return "usage: wait SECONDS";
            case "key": return "unknown key: " + name;
            case "click" or "toggle" or "type" or "choose" or "drag" when name != null:
                GameObject go = Find(name);
                if (go == null || !go.activeInHierarchy)
                    return go == null ? NotFound(name) : name + " is hidden";
                try
                {
                    return Act(verb, go, name, rest);
                }
                catch (Exception e)
                {
                    // As the engine does for a failing handler: report it and go on.
                    return "error: " + e;
                }
            default: return Usage;
        }
    }

    /// <summary>Performs a verb on a shown object.</summary>
    private static string Act(string verb, GameObject go, string name, string rest)
    {
        switch (verb)
        {
            case "click" when go.GetComponent<Die>() is Die die:
                GameScene.ClickDie(die);
                return "clicked " + name;
            case "click" when go.GetComponent<Button>() is Button button:
                if (!button.interactable)
                    return name + " is disabled";
                button.onClick.Invoke();
                return "clicked " + name;
            case "toggle" when go.GetComponent<Toggle>() is Toggle toggle:
                if (!toggle.interactable)
                    return name + " is disabled";
                toggle.isOn = !toggle.isOn;
                return name + (toggle.isOn ? " on" : " off");
            case "type" when go.GetComponent<InputField>() is InputField field:
                if (!field.interactable || field.readOnly)
                    return name + " is read-only";
                field.text = rest;
                field.onEndEdit.Invoke(rest);
                return "typed into " + name;
            case "choose" when go.GetComponent<Dropdown>() is Dropdown dropdown:
                if (!int.TryParse(rest, out int value) || value < 0 || value >= dropdown.options.Count)
                    return "usage: choose NAME INDEX (0 to " + (dropdown.options.Count - 1) + ")";
                dropdown.value = value;
                return name + " = " + dropdown.options[value].text;
            case "drag" when go.GetComponent<Draggable>() is Draggable draggable:
                GameObject target = Find(rest);
                if (target == null)
                    return NotFound(rest);
                // Press on the item (started by a first frame), let it follow the mouse for a frame,
                // then release over the target.
                Frames(1);
                EngineHost.MousePosition = go.transform.position;
                EngineHost.SetMouseButton(0, true);
                draggable.OnPointerDown(new PointerEventData(EventSystem.current) { position = go.transform.position });
                Frames(1);
                EngineHost.MousePosition = target.transform.position;
                EngineHost.SetMouseButton(0, false);
                Frames(2);
                return "dragged " + name + " to " + rest;
            default: return "cannot " + verb + " " + name;
        }
    }

    private static string NotFound(string name) => "no object named " + name + " in the scene (show lists them)";

    /// <summary>Real pause of each frame run by the verbs: Step in the program, so that `wait` lets that much time pass; short in tests.</summary>
    public static int PauseMilliseconds = 2;

    /// <summary>Runs n frames of Step game time, each with a real pause so server replies can arrive.</summary>
    private static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            EngineHost.Frame(Step);
            Thread.Sleep(PauseMilliseconds);
        }
    }

    /// <summary>One line per active popup, text, button, toggle, field, dropdown, drag item, die, shown image and current player.</summary>
    private static string Show()
    {
        StringBuilder sb = new StringBuilder("scene " + EngineHost.ActiveSceneName);
        void Line(string kind, string name, string detail) => sb.Append('\n').Append(kind).Append(' ').Append(name).Append(detail);
        foreach ((GameObject go, string name) in Walk())
        {
            if (!go.activeInHierarchy)
                continue;
            if (go.GetComponent<Popup>() != null)
                Line("popup", name, string.Empty);
            if (go.GetComponent<UserItem>() is UserItem user && user.ui.AnimatorFrame.GetBool("Active"))
                Line("playing", name, string.Empty);
            if (go.GetComponent<Text>() is Text text)
                Line("text", name, ": " + Quote(text.text) + (text.fontStyle == FontStyle.Italic ? " (italic)" : string.Empty));
            if (go.GetComponent<Button>() is Button button)
                Line("button", name, button.interactable ? string.Empty : " (disabled)");
            if (go.GetComponent<Toggle>() is Toggle toggle)
                Line("toggle", name, (toggle.isOn ? ": on" : ": off") + (toggle.interactable ? string.Empty : " (disabled)"));
            if (go.GetComponent<InputField>() is InputField field)
                Line("field", name, ": " + Quote(field.text) + (field.interactable && !field.readOnly ? string.Empty : " (read-only)"));
            if (go.GetComponent<Dropdown>() is Dropdown dropdown)
                Line("dropdown", name, ": " + dropdown.value + " [" + string.Join("|", dropdown.options.ConvertAll(o => o.text)) + "]");
            if (go.GetComponent<Draggable>() != null)
                Line("draggable", name, string.Empty);
            if (go.GetComponent<Die>() is Die die)
                Line("die", name, ": " + (GameScene.FaceUp(die) is int face && face > 0 ? face.ToString() : "rolling") + (die.Selected ? " picked" : string.Empty));
            if (go.GetComponent<Image>() is Image image && Kit.ShownImages.Contains(image))
                Line("image", name, image.color.r == 0 && image.color.g == 1 ? " green" : image.color.r == 1 && image.color.g == 0 ? " red" : string.Empty);
        }
        return sb.ToString();
    }

    private static string Quote(string s) => "\"" + (s ?? string.Empty).Replace("\r", string.Empty).Replace("\n", "\\n") + "\"";

    /// <summary>The scene's object with this name (active or not), or null.</summary>
    private static GameObject Find(string name) => Walk().Find(e => e.Name == name).Go;

    /// <summary>Every object under the scene's root, depth first, with its unique name.</summary>
    private static List<(GameObject Go, string Name)> Walk()
    {
        List<(GameObject, string)> all = new List<(GameObject, string)>();
        if (Kit.Root != null)
            Visit(Kit.Root, null, all);
        return all;
    }

    /// <summary>Adds go and its children; item is the name of the instantiated item they are in, if any.</summary>
    private static void Visit(GameObject go, string item, List<(GameObject, string)> all)
    {
        bool made = Kit.Made.Contains(go);
        string name = made ? go.name : item != null ? item + "." + go.name : (item = ItemName(go));
        all.Add((go, name));
        for (int i = 0; i < go.transform.childCount; i++)
            Visit(go.transform.GetChild(i).gameObject, made ? null : item, all);
    }

    /// <summary>
    /// An instantiated item's name: its object name without "(Clone)" and spaces, with "#n" when a
    /// scene object has that name or another item had it first.
    /// </summary>
    private static string ItemName(GameObject go)
    {
        string baseName = go.name.Replace("(Clone)", string.Empty).Trim().Replace(' ', '_');
        if (Names.TryGetValue(go, out var known) && known.Base == baseName)
            return known.Name;
        Counters[baseName] = Counters.GetValueOrDefault(baseName) + 1;
        int n = Counters[baseName];
        string name = n == 1 && !Kit.Made.Any(m => m.name == baseName) ? baseName : baseName + "#" + n;
        Names[go] = (baseName, name);
        return name;
    }
}
