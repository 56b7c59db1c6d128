// Stand-in for UnityEngine.UI (Text, Image, Scrollbar, Slider, Button), written for this project;
// not Unity's code. They are plain engine components: they hold values and draw nothing.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class Image : Behaviour
    {
        private float _fillAmount = 1f;

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }
    }

    public class Scrollbar : Behaviour
    {
        private float _value;

        public float value
        {
            get => _value;
            set => _value = Mathf.Clamp01(value);
        }
    }

    /// <summary>Setting a different value calls onValueChanged with it (no range limits in the stand-in).</summary>
    public class Slider : Behaviour
    {
        private float _value;
        [NonSerialized] private UnityEvent<float> _onValueChanged = new UnityEvent<float>();

        public UnityEvent<float> onValueChanged => _onValueChanged;

        public float value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    _onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class Button : Behaviour
    {
        [NonSerialized] private UnityEvent _onClick = new UnityEvent();

        public UnityEvent onClick => _onClick;
    }
}
