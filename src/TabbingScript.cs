/*
 * Moves keyboard focus through the inputs list when Tab is pressed. Each frame it finds the
 * focused field, then selects the next field, or the previous one while either Shift key is held,
 * wrapping at both ends; it does nothing if no listed field has focus.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TabbingScript : MonoBehaviour
{
    public List<InputField> inputs;
    
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab) && inputs.Count > 1)
        {
            int focus = -1;
            for (int i = 0; i < inputs.Count; i++)
            {
                if (inputs[i].isFocused)
                {
                    focus = i;
                    break;
                }
            }
            if (focus >= 0)
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    if (focus <= 0)
                    {
                        // Setting the index to Count lets the decrement land on the last field:
                        // with 3 fields, 0 becomes 3, then 2.
                        focus = inputs.Count;
                    }
                    focus--;
                    inputs[focus].Select();
                } else
                {
                    if (inputs.Count <= focus+1)
                    {
                        focus = -1;
                    }
                    focus++;
                    inputs[focus].Select();
                }
            }
        }
    }
}
