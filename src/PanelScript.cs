/*
 * Base behaviour for modal panels: GoBackClicked pops OurGalaxy's modal stack, and the empty click
 * and slider handlers are left for subclasses to override. On mobile, Update polls the inputFields
 * list that a subclass fills. When a different field gains focus, it waits half a second, shows
 * blankSpace and scrolls that field's row above the keyboard. Once no field is focused, it hides
 * blankSpace after the same delay.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PanelScript: MonoBehaviour, IClickedDelegate, ISliderDelegate
{
    public GameObject titleObj;
    public GameObject backButton;
    public ScrollRect scrollRect;

    // Used by panels that have multiple input fields and bring them above the keyboard as needed
    public ScrollRect slideUpScrollRect;
    public GameObject blankSpace;      // Allows the ScrollRect to scroll more
    protected List<InputField> inputFields;
    protected InputField focusedField;

    protected void BringAboveKeyboard()
    {
        if (focusedField != null)
        {
            blankSpace.SetActive(true);
            RectTransform rect = focusedField.GetComponent<RectTransform>();
            // Climbs to the field's ancestor that is a direct child of the scroll content, since
            // that row is what gets scrolled; the field must lie under slideUpScrollRect.content.
            while (rect.parent != slideUpScrollRect.content)
            {
                rect = rect.parent as RectTransform;
            }
            Utility.BringChildAboveKeyboard(slideUpScrollRect, rect);
        }
    }

    public virtual void CellClicked(GameObject cell)
    {
    }

    public void GoBackClicked()
    {
        OurGalaxy.instance.PopModal();
    }

    protected void HideBlankSpace()
    {
        // Rechecks focus because this runs half a second late and a field may have regained focus
        // in the meantime.
        if (focusedField == null && blankSpace.activeSelf)
        {
            blankSpace.SetActive(false);
        }
    }

    public virtual void SliderChanged(GameObject cell)
    {
    }

    private void Update()
    {
        if (Utility.IsMobile() && inputFields != null)
        {
            bool foundFocus = false;
            foreach (InputField inputField in inputFields)
            {
                if (inputField.isFocused)
                {
                    foundFocus = true;
                    if (focusedField != inputField)
                    {
                        focusedField = inputField;
                        // Invoke looks up methods by their name string, so renaming
                        // BringAboveKeyboard or HideBlankSpace breaks these delayed calls without
                        // a compile error.
                        Invoke("BringAboveKeyboard", 0.5f);
                    }
                }
            }
            if (!foundFocus)
            {
                focusedField = null;
                if (blankSpace.activeSelf)
                {
                    Invoke("HideBlankSpace", 0.5f);
                }
            }
        }
    }
}
