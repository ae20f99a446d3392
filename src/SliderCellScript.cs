using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A cell with a slider and a text showing its value. The slider's onValueChanged calls
/// SliderValueChanged, which hands the cell to the panel in clickedDelegate.
/// </summary>
public class SliderCellScript : CellScript
{
    public Slider slider;
    public Text valueText;

    public void SliderValueChanged()
    {
        ShowValue();
        clickedDelegate.GetComponent<ISliderDelegate>().SliderChanged(gameObject);
    }

    /// <summary>
    /// Sets the slider and its text without calling the delegate.
    /// </summary>
    public void SetValue(float value)
    {
        slider.SetValueWithoutNotify(value);
        ShowValue();
    }

    private void ShowValue()
    {
        valueText.text = slider.value.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
    }
}
