using UnityEngine;

/// <summary>
/// Implemented by the panel that a slider cell reports its value changes to.
/// </summary>
public interface ISliderDelegate
{
    void SliderChanged(GameObject cell);
}
