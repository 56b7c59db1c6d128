/*
 * Drives the benchmark's cube size from a UI slider, truncating the value to an int for both the
 * size and the label.
 */
using UnityEngine;
using UnityEngine.UI;

public class FractureSizeSlider : MonoBehaviour
{
    [SerializeField]
    private Slider _slider;
    [SerializeField]
    private Text _text;
    [SerializeField]
    private FractureGenerationBenchmark _fractureGenerationBenchmark;

    private void Start()
    {
        _slider.onValueChanged.AddListener(OnSliderValueChanged);
        // Applies the slider's starting value, since onValueChanged fires only on later changes.
        OnSliderValueChanged(_slider.value);
    }

    private void OnDestroy()
    {
        _slider.onValueChanged.RemoveListener(OnSliderValueChanged);
    }

    private void OnSliderValueChanged(float value)
    {
        _fractureGenerationBenchmark.FractureSize = (int)value;
        _text.text = ((int)value).ToString();
    }
}
