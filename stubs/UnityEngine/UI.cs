// Stand-in for Unity's engine, not Unity's code: UI events, buttons, sliders, pointer triggers and
// text. The host plays the pointer's part.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> _listeners = new List<Action>();
        public void AddListener(Action call) => _listeners.Add(call);
        public void Invoke() { foreach (var call in _listeners.ToArray()) call(); }
    }

    public class UnityEvent<T>
    {
        readonly List<Action<T>> _listeners = new List<Action<T>>();
        public void AddListener(Action<T> call) => _listeners.Add(call);
        public void Invoke(T arg) { foreach (var call in _listeners.ToArray()) call(arg); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public sealed class Button : Behaviour
    {
        public readonly UnityEvent onClick = new UnityEvent();
    }

    public sealed class Slider : Behaviour
    {
        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        public readonly UnityEvent<float> onValueChanged = new UnityEvent<float>();
        float _value;

        /// <summary>Clamped to min and max, whole when <see cref="wholeNumbers"/>; a change fires
        /// <see cref="onValueChanged"/>.</summary>
        public float value
        {
            get => _value;
            set { if (Set(value)) onValueChanged.Invoke(_value); }
        }

        public void SetValueWithoutNotify(float input) => Set(input);

        bool Set(float input)
        {
            input = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers)
                input = MathF.Round(input);
            if (input == _value)
                return false;
            _value = input;
            return true;
        }
    }
}

namespace UnityEngine.EventSystems
{
    using UnityEngine.Events;

    public enum EventTriggerType { PointerEnter, PointerClick }

    public class BaseEventData { }

    public sealed class EventTrigger : Behaviour
    {
        public readonly List<Entry> triggers = new List<Entry>();

        public sealed class Entry
        {
            public EventTriggerType eventID;
            public readonly UnityEvent<BaseEventData> callback = new UnityEvent<BaseEventData>();
        }
    }
}

namespace TMPro
{
    /// <summary>
    /// Concrete and sealed here, while in TextMesh Pro TMP_Text is the abstract base of the text
    /// components.
    /// </summary>
    public sealed class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
    }
}
