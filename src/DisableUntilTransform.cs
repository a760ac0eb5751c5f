/*
 * Unlocks the Button on the same object when the TransformSlider raises onFinished; it listens
 * only while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
[RequireComponent(typeof(TransformSlider))]
public class DisableUntilTransform : MonoBehaviour {
    TransformSlider _slider;
    /// <summary>
    /// Both references are fetched lazily, and RequireComponent guarantees that the components
    /// exist.
    /// </summary>
    TransformSlider Slider { get { if (_slider == null) { _slider = GetComponent<TransformSlider>(); } return _slider; } }

    Button _button;
    Button Clickable { get { if (_button == null) { _button = GetComponent<Button>(); } return _button; } }

    /// <summary>
    /// Pairs with the RemoveListener in OnDisable, so repeated enables do not stack listeners.
    /// </summary>
    void OnEnable() {
        Slider.onFinished.AddListener(OnSliderComplete);
    }

    private void OnDisable() {
        Slider.onFinished.RemoveListener(OnSliderComplete);
    }

    public void OnSliderComplete() {
        Clickable.interactable = true;
    }

    /// <summary>
    /// Locks the button again, so it waits for the next slider completion.
    /// </summary>
    void OnGameReset() {
        Clickable.interactable = false;
    }
}
