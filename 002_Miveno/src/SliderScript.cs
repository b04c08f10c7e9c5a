/*
 * Mirrors the slider's value as text, once at Start for the initial value and then through the
 * listener on each change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SliderScript : MonoBehaviour
{
    public Slider slider;
    public TextMeshProUGUI sliderText;

    // Start is called before the first frame update
    private void Start()
    {
        UpdateText(slider.value);

        slider.onValueChanged.AddListener(UpdateText);
    }

    private void UpdateText(float value)
    {
        sliderText.text = value.ToString();
    }
}
