// Stand-in for the Unity engine's UI: events with persistent calls, graphics, buttons, input
// fields, sliders, scroll rects, the canvas and the event system. Nothing is drawn; the console
// prints what would be seen and presses what a user would press.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>A call set up in the scene: a method of a target, with an optional fixed argument.</summary>
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
        public bool hasArgument;
    }

    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only persistent calls exist here; Unity's UnityEvent also runs runtime listeners added
        /// with AddListener, which this stub cannot hold.
        /// </summary>
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        /// <summary>Stand-in only: what the editor does when a handler is chosen for the event.</summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = true });
        }

        protected void InvokePersistent(object dynamicArgument)
        {
            foreach (PersistentCall call in persistentCalls.ToList())
            {
                if (call.target == null)
                {
                    continue;
                }
                MethodInfo m = PlayerLoop.FindMethod(call.target.GetType(), call.methodName)
                    ?? throw new MissingMethodException(call.target.GetType().Name, call.methodName);
                object[] args = m.GetParameters().Length == 0 ? null : new[] { call.hasArgument ? call.argument : dynamicArgument };
                try
                {
                    m.Invoke(call.target, args);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        internal UnityEventBase CloneWith(Func<object, object> remap)
        {
            var copy = (UnityEventBase) Activator.CreateInstance(GetType());
            foreach (PersistentCall call in persistentCalls)
            {
                copy.persistentCalls.Add(new PersistentCall
                {
                    target = (Object) remap(call.target),
                    methodName = call.methodName,
                    argument = remap(call.argument),
                    hasArgument = call.hasArgument
                });
            }
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void Invoke() => InvokePersistent(null);
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) => InvokePersistent(arg0);
    }
}

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal, Bold, Italic, BoldAndItalic
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }

    /// <summary>Marks the root of a UI hierarchy; its RectTransform spans the screen in pixels.</summary>
    public class Canvas : Behaviour
    {
        /// <summary>
        /// Does nothing, whereas Unity rebuilds the layout of every canvas here.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Outline : Behaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;

        public virtual void Select()
        {
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public string text = "";
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public bool isFocused => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject && isActiveAndEnabled;
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        public float minValue;
        public float maxValue = 1;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();
        private float _value;

        public float value
        {
            get => _value;
            set
            {
                float old = _value;
                SetValueWithoutNotify(value);
                if (_value != old)
                {
                    onValueChanged.Invoke(_value);
                }
            }
        }

        public void SetValueWithoutNotify(float input)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            _value = wholeNumbers ? Mathf.RoundToInt(v) : v;
        }
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform content;
        public RectTransform viewport;
    }

    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight, Expand, Shrink
        }

        public ScaleMode uiScaleMode;
        public ScreenMatchMode screenMatchMode;
        public float matchWidthOrHeight;
        public Vector2 referenceResolution = new Vector2(800, 600);
    }
}

namespace UnityEngine.EventSystems
{
    using UnityEngine.Events;

    public class BaseEventData
    {
    }

    public class EventSystem : Behaviour
    {
        private static EventSystem _current;

        /// <summary>Set by the console while the pointer acts on a UI object.</summary>
        internal static bool pointerOverUI;

        public EventSystem()
        {
            // Each newly constructed EventSystem becomes current, even a disabled one, whereas
            // Unity takes current from its list of enabled event systems.
            _current = this;
        }

        public static EventSystem current
        {
            get => _current;
            set => _current = value;
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (currentSelectedGameObject == selected)
            {
                return;
            }
            currentSelectedGameObject = selected;
            // Only a TMP_InputField's onSelect is raised, passing its text; Unity also sends
            // deselect and select events to both objects' handlers.
            selected?.GetComponent<TMPro.TMP_InputField>()?.onSelect.Invoke(selected.GetComponent<TMPro.TMP_InputField>().text);
        }

        /// <summary>
        /// True when the console's flag is set or an active Image's rect covers the mouse, whereas
        /// Unity raycasts against every UI graphic marked as a raycast target.
        /// </summary>
        public bool IsPointerOverGameObject() => pointerOverUI || ImageAt(Input.mousePosition);

        /// <summary>
        /// The pointer id is ignored, unlike Unity, which checks that particular pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => IsPointerOverGameObject();

        /// <summary>
        /// Whether an active UI image, which takes the pointer's raycasts, covers this screen point.
        /// </summary>
        private static bool ImageAt(Vector3 point)
        {
            var corners = new Vector3[4];
            foreach (GameObject go in PlayerLoop.sceneObjects)
            {
                if (!go.destroyed && go.activeInHierarchy && go.GetComponent<UI.Image>() != null && go.transform is RectTransform rt)
                {
                    rt.GetWorldCorners(corners);
                    if (point.x >= corners[0].x && point.x <= corners[2].x && point.y >= corners[0].y && point.y <= corners[2].y)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick
    }

    public class EventTrigger : Behaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        internal void Fire(EventTriggerType type)
        {
            foreach (Entry entry in triggers.Where(e => e.eventID == type).ToList())
            {
                entry.callback.Invoke(new BaseEventData());
            }
        }
    }
}
