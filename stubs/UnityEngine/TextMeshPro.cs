// Stand-in for TextMesh Pro: text components (world labels and UI text), the dropdown, the input
// field, and the word hit test that the galaxy view uses to find a clicked label.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [System.Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32
    }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 36;
        public FontStyles fontStyle;
    }

    /// <summary>Text in the 3D world, such as the galaxy view's labels.</summary>
    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        private int _value;

        public int value
        {
            get => _value;
            set
            {
                int v = Mathf.RoundToInt(Mathf.Clamp(value, 0, options.Count - 1));
                if (v != _value)
                {
                    _value = v;
                    onValueChanged.Invoke(v);
                }
            }
        }

        public void AddOptions(List<string> texts) => texts.ForEach(t => options.Add(new OptionData(t)));
    }

    public class TMP_InputField : Selectable
    {
        public class SelectionEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public string text = "";
        public int caretPosition;
        public SelectionEvent onSelect = new SelectionEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();

        public bool isFocused => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject && isActiveAndEnabled;

        public void ActivateInputField() => Select();
    }

    public static class TMP_TextUtilities
    {
        /// <summary>
        /// 0 when the screen point falls inside the label's rect as the camera projects it, else -1.
        /// </summary>
        public static int FindIntersectingWord(TMP_Text text, Vector3 position, Camera camera)
        {
            if (string.IsNullOrEmpty(text.text))
            {
                return -1;
            }
            // The whole text counts as one word with index 0, whereas TextMesh Pro returns the
            // index of the particular word under the point.
            return ScreenRect(text, camera).Contains(position) ? 0 : -1;
        }

        /// <summary>The screen-space bounds of a text's rect.</summary>
        private static Rect ScreenRect(TMP_Text text, Camera camera)
        {
            var corners = new Vector3[4];
            ((RectTransform) text.transform).GetWorldCorners(corners);
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            foreach (Vector3 corner in corners)
            {
                Vector3 p = camera.WorldToScreenPoint(corner);
                if (p.z <= 0)
                {
                    return new Rect(0, 0, 0, 0);
                }
                xMin = Mathf.Min(xMin, p.x);
                yMin = Mathf.Min(yMin, p.y);
                xMax = Mathf.Max(xMax, p.x);
                yMax = Mathf.Max(yMax, p.y);
            }
            return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }
    }
}
