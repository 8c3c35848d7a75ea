// Stand-in for the Unity engine: events, uGUI and TextMeshPro. As in the engine, setting a value
// from code fires onValueChanged only when the value changes, and also while the component is
// disabled.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Toggle : MonoBehaviour
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        private bool on;

        public bool isOn
        {
            get => on;
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class Slider : MonoBehaviour
    {
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        /// <summary>
        /// Changing the range here leaves the current value as it is; Unity's slider clamps it
        /// again and fires onValueChanged if it changes.
        /// </summary>
        public float minValue;
        public float maxValue = 1;
        public bool wholeNumbers;
        private float current;

        public float value
        {
            get => current;
            set
            {
                float clamped = Math.Clamp(value, minValue, maxValue);
                clamped = wholeNumbers ? MathF.Round(clamped) : clamped;
                if (current != clamped)
                {
                    current = clamped;
                    onValueChanged.Invoke(clamped);
                }
            }
        }
    }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class TMP_Dropdown : MonoBehaviour
    {
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        private int current;

        public int value
        {
            get => current;
            set
            {
                // Any int is stored here; TextMeshPro's dropdown clamps the value to its option
                // range.
                if (current != value)
                {
                    current = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}
