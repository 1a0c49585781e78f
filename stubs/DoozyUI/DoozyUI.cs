// Stand-in for DoozyUI: UIElement (a panel shown or hidden; a positive autoHideDelay hides it that many
// host seconds after it was shown), UIButton and UIToggle (their OnClick), and Soundy, which shows the
// player the name of each sound it plays.
using UnityEngine;
using UnityEngine.Events;

namespace DoozyUI
{
    public class UIElement : MonoBehaviour
    {
        public bool isVisible = true;
        public float autoHideDelay;
        private long shownAtMs;

        public void Show(bool animated = true)
        {
            isVisible = true;
            shownAtMs = Engine.ClockMs;
        }

        public void Hide(bool animated = true) => isVisible = false;

        private void Update()
        {
            if (isVisible && autoHideDelay > 0 && Engine.ClockMs >= shownAtMs + (long)(autoHideDelay * 1000)) Hide(true);
        }
    }

    public class UIButton : MonoBehaviour
    {
        public UnityEvent OnClick = new UnityEvent();
    }

    public class UIToggle : MonoBehaviour
    {
        public bool isOn;
        public UnityEvent OnClick = new UnityEvent();
    }

    public class Soundy
    {
        private static Soundy instance;
        public static Soundy Instance => instance ?? (instance = new Soundy());

        public float masterVolume = 1f;

        public void PlaySound(string soundName)
        {
            if (masterVolume > 0) Engine.Show("sound: " + soundName);
        }

        static Soundy() => Engine.OnReset(() => instance = null);
    }
}
