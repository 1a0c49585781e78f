// Stand-in for UnityEngine.UI: Text, Image, Button, Toggle (with ToggleGroup), Slider, InputField and
// Outline. Setting Toggle.isOn, Slider.value or InputField.text fires its onValueChanged, as in Unity.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        private string m_Text = "";

        public string text
        {
            get => m_Text;
            set
            {
                Engine.MainThreadOnly("Text.text");
                m_Text = value ?? "";
            }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        private bool m_IsOn;
        public ToggleGroup group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                if (!value && group != null && !group.allowSwitchOff && group.Toggles.All(t => t == this || !t.isOn)) return;
                m_IsOn = value;
                if (value && group != null)
                    foreach (Toggle other in group.Toggles.Where(t => t != this && t.isOn)) other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>Sets the state without firing onValueChanged, as a scene's saved state is loaded.</summary>
        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
    }

    public class ToggleGroup : Behaviour
    {
        public bool allowSwitchOff;

        /// <summary>
        /// The group's toggles are found by scanning all live objects for toggles that point at
        /// this group. In Unity, each toggle registers itself with its ToggleGroup.
        /// </summary>
        internal Toggle[] Toggles => Engine.AllObjects.SelectMany(o => o.GetComponents<Toggle>()).Where(t => t.group == this).ToArray();
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        private float m_Value;
        public float minValue;
        public float maxValue = 1f;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(wholeNumbers ? (float)Math.Round(value) : value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        private string m_Text = "";
        public Graphic placeholder;
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Shadow : Behaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }

    public class Outline : Shadow { }
}
