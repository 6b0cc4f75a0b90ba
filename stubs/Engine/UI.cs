// Stand-in for the engine's UnityEngine.UI components: Text, Image, Button, Toggle, ToggleGroup, InputField, Dropdown, ScrollRect, GraphicRaycaster.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

/// <summary>A drawn UI element with a colour.</summary>
public class Graphic : MonoBehaviour
{
    /// <summary>The tint.</summary>
    public Color color = Color.white;
}

/// <summary>A text label.</summary>
public class Text : Graphic
{
    /// <summary>The text shown.</summary>
    public string text = string.Empty;

    /// <summary>The font style.</summary>
    public FontStyle fontStyle;
}

/// <summary>An image.</summary>
public class Image : Graphic
{
    /// <summary>The sprite shown.</summary>
    public Sprite sprite;
}

/// <summary>A UI control that can be made non-interactable.</summary>
public class Selectable : MonoBehaviour
{
    /// <summary>Whether the user can use it.</summary>
    public bool interactable = true;
}

/// <summary>A button.</summary>
public class Button : Selectable
{
    /// <summary>Raised on a click.</summary>
    public UnityEvent onClick = new UnityEvent();
}

/// <summary>An on/off switch, optionally in a ToggleGroup.</summary>
public class Toggle : Selectable
{
    [SerializeField] private bool m_IsOn;
    [SerializeField] private ToggleGroup m_Group;

    /// <summary>Raised with the new value when isOn changes.</summary>
    public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

    /// <summary>The state; a change raises onValueChanged, and turning on switches the group's others off. The last toggle on in a group without allowSwitchOff stays on.</summary>
    public bool isOn
    {
        get => this.m_IsOn;
        set
        {
            if (this.m_IsOn == value)
                return;
            this.m_IsOn = value;
            if (this.InGroup && (this.m_IsOn || (!this.m_Group.AnyTogglesOn() && !this.m_Group.allowSwitchOff)))
            {
                this.m_IsOn = true;
                this.m_Group.NotifyToggleOn(this);
            }
            this.onValueChanged.Invoke(this.m_IsOn);
        }
    }

    /// <summary>The group; joining it while on switches the group's others off.</summary>
    public ToggleGroup group
    {
        get => this.m_Group;
        set
        {
            this.m_Group = value;
            if (this.m_IsOn && this.InGroup)
                this.m_Group.NotifyToggleOn(this);
        }
    }

    private bool InGroup => this.m_Group != null && this.m_Group.isActiveAndEnabled && this.isActiveAndEnabled;
}

/// <summary>Keeps at most one of its active toggles on.</summary>
public class ToggleGroup : MonoBehaviour
{
    /// <summary>Whether the last toggle on may be switched off.</summary>
    public bool allowSwitchOff;

    private List<Toggle> Toggles => EngineHost.SceneObjects<Toggle>(false).FindAll(t => t.group == this && t.isActiveAndEnabled);

    /// <summary>True when an active toggle of the group is on.</summary>
    public bool AnyTogglesOn() => this.Toggles.Any(t => t.isOn);

    internal void NotifyToggleOn(Toggle toggle)
    {
        foreach (Toggle t in this.Toggles)
            if (t != toggle)
                t.isOn = false;
    }
}

/// <summary>A text field.</summary>
public class InputField : Selectable
{
    [SerializeField] private string m_Text = string.Empty;

    /// <summary>Whether the user can edit it.</summary>
    public bool readOnly;

    /// <summary>Raised with the text when editing ends.</summary>
    public UnityEvent<string> onEndEdit = new UnityEvent<string>();

    /// <summary>The text (null becomes empty).</summary>
    public string text { get => this.m_Text; set => this.m_Text = value ?? string.Empty; }

    /// <summary>Gives the field the focus (no focus here: nothing to do).</summary>
    public void Select() { }

    /// <summary>Starts editing (no focus here: nothing to do).</summary>
    public void ActivateInputField() { }
}

/// <summary>A choice among text options.</summary>
public class Dropdown : Selectable
{
    /// <summary>One option.</summary>
    [Serializable]
    public class OptionData
    {
        /// <summary>The option's text.</summary>
        public string text;

        /// <summary>Makes an option with a text.</summary>
        public OptionData(string text) { this.text = text; }
    }

    [SerializeField] private int m_Value;

    /// <summary>The options.</summary>
    public List<OptionData> options = new List<OptionData>();

    /// <summary>Raised with the new index when value changes.</summary>
    public UnityEvent<int> onValueChanged = new UnityEvent<int>();

    /// <summary>The chosen index (kept within the options); a change raises onValueChanged.</summary>
    public int value
    {
        get => this.m_Value;
        set
        {
            int v = Math.Max(0, Math.Min(value, this.options.Count - 1));
            if (v == this.m_Value)
                return;
            this.m_Value = v;
            this.onValueChanged.Invoke(v);
        }
    }

    /// <summary>Removes the options; value becomes 0 without an event.</summary>
    public void ClearOptions()
    {
        this.options.Clear();
        this.m_Value = 0;
    }

    /// <summary>Nothing to redraw here: the shown text is options[value].text.</summary>
    public void RefreshShownValue() { }
}

/// <summary>A scroll view.</summary>
public class ScrollRect : MonoBehaviour
{
    /// <summary>The scrolled content (items are its children).</summary>
    public RectTransform content;

    /// <summary>0 = bottom, 1 = top.</summary>
    public float verticalNormalizedPosition;
}

/// <summary>Finds the UI objects under a point.</summary>
public class GraphicRaycaster : MonoBehaviour
{
    /// <summary>Appends the active scene objects whose rect (centred on the position, sizeDelta big) holds the point, topmost (drawn last) first.</summary>
    public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        List<GameObject> drawn = EngineHost.SceneObjects<GameObject>(false);
        for (int i = drawn.Count - 1; i >= 0; i--)
        {
            RectTransform t = (RectTransform)drawn[i].transform;
            if (t.rect.Contains(eventData.position - (Vector2)t.position))
                resultAppendList.Add(new RaycastResult { gameObject = drawn[i] });
        }
    }
}
