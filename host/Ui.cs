using System;
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// What a scene builder uses to make its objects as the editor would: named objects under a
    /// parent, UI controls with their persistent listeners, and blank placeholder art.
    /// </summary>
    public static class Ui
    {
        public static GameObject Obj(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        public static T Script<T>(string name, Transform parent = null) where T : Component => Obj(name, parent).AddComponent<T>();

        /// <summary>A panel (DoozyUI element), shown or hidden at the start; a full-screen one hides what is drawn before it.</summary>
        public static UIElement Panel(string name, Transform parent = null, bool visible = true, bool fullScreen = false)
        {
            var panel = Script<UIElement>(name, parent);
            panel.isVisible = visible;
            if (fullScreen) panel.gameObject.AddComponent<FullScreen>();
            return panel;
        }

        /// <summary>Marks a panel whose opaque background fills the screen.</summary>
        public class FullScreen : MonoBehaviour { }

        public static Text Text(string name, Transform parent, string text = "")
        {
            var t = Script<Text>(name, parent);
            t.text = text;
            return t;
        }

        /// <summary>A text whose words come from LocalizationManager through a LanguageChanger.</summary>
        public static Text Label(string name, Transform parent, string key)
        {
            var t = Text(name, parent);
            var changer = t.gameObject.AddComponent<LanguageChanger>();
            changer.key = key;
            changer.text_txt = t;
            return t;
        }

        public static Image Image(string name, Transform parent, string sprite = null)
        {
            var image = Script<Image>(name, parent);
            image.sprite = sprite == null ? null : Sprite(sprite);
            return image;
        }

        /// <summary>A button with an Image and a child Text; the click goes to the handler, as a persistent listener.</summary>
        public static Button Button<T>(string name, Transform parent, T target, Action<T> onClick, string caption = null) where T : UnityEngine.Object
        {
            var button = Script<Button>(name, parent);
            button.image = button.gameObject.AddComponent<Image>();
            if (caption != null) Text(name + "_Txt", button.transform, caption);
            if (target != null) button.onClick.AddPersistentListener(target, onClick);
            return button;
        }

        public static Button Button(string name, Transform parent, string caption = null) => Button<UnityEngine.Object>(name, parent, null, null, caption);

        public static UIButton UIButton<T>(string name, Transform parent, T target, Action<T> onClick) where T : UnityEngine.Object
        {
            var button = Script<UIButton>(name, parent);
            if (target != null) button.OnClick.AddPersistentListener(target, onClick);
            return button;
        }

        public static InputField Input(string name, Transform parent, string placeholder = "")
        {
            var field = Script<InputField>(name, parent);
            field.placeholder = Text(name + "_Placeholder", field.transform, placeholder);
            return field;
        }

        public static Toggle Toggle(string name, Transform parent, bool isOn, string caption = null)
        {
            var toggle = Script<Toggle>(name, parent);
            toggle.SetIsOnWithoutNotify(isOn);
            if (caption != null) Text(name + "_Txt", toggle.transform, caption);
            return toggle;
        }

        public static Slider Slider(string name, Transform parent, float min, float max, float value)
        {
            var slider = Script<Slider>(name, parent);
            slider.minValue = min;
            slider.maxValue = max;
            slider.wholeNumbers = true;
            slider.value = value;
            return slider;
        }

        /// <summary>Fills a private [SerializeField] field, as the inspector does.</summary>
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        /// <summary>Missing art: a blank placeholder that only carries its name.</summary>
        public static Sprite Sprite(string name) => new Sprite { name = name };

        public static AudioClip Sound(string name) => new AudioClip { name = name };
    }
}
