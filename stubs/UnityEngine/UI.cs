// Stand-in for the Unity engine written for this project (no Unity source copied): events, UI widgets, audio mixer.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // The listener lists are fields named listeners, so Instantiate can point them at clones.
    public abstract class UnityEventBase { }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray())
                a();
        }
    }

    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in listeners.ToArray())
                a(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        private string content = "";

        public string text { get => content; set => content = value ?? ""; }
    }

    public class Image : Graphic
    {
        private float fill = 1f;

        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    /// <summary>
    /// Setting value here raises no event, while Unity's Slider also raises its onValueChanged
    /// event when the value changes.
    /// </summary>
    public class Slider : Selectable
    {
        private float current;
        public float minValue, maxValue = 1f;

        // As in Unity, the value stays within minValue..maxValue.
        public float value { get => current; set => current = Mathf.Clamp(value, minValue, maxValue); }
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// This is a plain field, so assigning it raises no onValueChanged here, unlike Unity's
        /// text property, which does.
        /// </summary>
        public string text = "";
        public UnityEvent<string> onEndEdit = new UnityEvent<string>(), onValueChanged = new UnityEvent<string>();
        private bool activate;

        public bool isFocused { get; private set; }

        // Focus comes at the next frame's input step, as in Unity.
        public void ActivateInputField() => activate = interactable;

        public void DeactivateInputField()
        {
            activate = false;
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(text);
        }

        // Stand-in extra: typing, one character at a time.
        public void Type(string s)
        {
            foreach (char c in s)
            {
                text += c;
                onValueChanged.Invoke(text);
            }
        }

        internal static void EngineStep()
        {
            bool enter = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
            foreach (InputField f in Object.FindObjectsOfType<InputField>())
            {
                bool a = f.activate;
                if (enter && f.isFocused) f.DeactivateInputField();
                f.activate = false;
                f.isFocused |= a;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>
    /// This class is empty here, while Unity's AudioMixer has members such as SetFloat and GetFloat
    /// for exposed parameters.
    /// </summary>
    public class AudioMixer { }
}
