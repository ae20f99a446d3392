// Stand-in for the Unity engine's player window: a console that runs the frames and takes typed
// commands, one a line, for what a user does with the screen, mouse and keyboard, and prints what
// the screen shows. The commands are listed in the README.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.Animations;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class PlayerConsole
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Runs the loaded scene until quit, or until the input ends.</summary>
        public static void Run(TextReader input)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            PlayerLoop.Load();
            IEnumerator command = null;
            while (!PlayerLoop.QuitRequested)
            {
                while (command == null && lines.TryTake(out string line))
                {
                    Console.Out.WriteLine("> " + line);
                    command = Execute(line.Trim());
                    if (command != null && !command.MoveNext())
                    {
                        command = null;
                    }
                    else if (command != null)
                    {
                        break;
                    }
                }
                if (command == null && lines.IsCompleted)
                {
                    break;
                }
                PlayerLoop.Frame();
                Input.EndFrame();
                if (command != null && !command.MoveNext())
                {
                    command = null;
                }
                PlayerLoop.Pace();
            }
            PlayerLoop.Broadcast("OnApplicationQuit");
            Console.Out.Flush();
        }

        /// <summary>
        /// Starts a command. One that takes frames returns an enumerator that sets the input for each
        /// frame before it runs; one that is done at once returns null.
        /// </summary>
        private static IEnumerator Execute(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return null;
            }
            string rest = line.Substring(words[0].Length).Trim();
            try
            {
                switch (words[0])
                {
                    case "frames": return Frames(int.Parse(words[1], Inv));
                    case "wait": return Wait(F(words[1]));
                    case "click": return Click(Find<Button>(rest), rest);
                    case "hold": return Hold(Find<EventTrigger>(NameBefore(rest, 1)), F(words.Last()));
                    case "type": return Type(rest);
                    case "enter": return Enter(rest);
                    case "choose": Find<TMP_Dropdown>(NameBefore(rest, 1)).value = int.Parse(words.Last(), Inv); return OneFrame();
                    case "slide": Find<Slider>(NameBefore(rest, 1)).value = F(words.Last()); return OneFrame();
                    case "key": return Key(words[1].Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToArray(), words.Length > 2 ? F(words[2]) : 0);
                    case "mouse": return Mouse(new Vector2(F(words[1]), F(words[2])), words.Length > 3 ? F(words[3]) : 0);
                    case "dblclick": return DoubleClick(new Vector2(F(words[1]), F(words[2])));
                    case "drag": return Drag(new Vector2(F(words[1]), F(words[2])), new Vector2(F(words[3]), F(words[4])));
                    case "scroll": Input.scroll = F(words[1]); return OneFrame();
                    case "pinch": return Pinch(new Vector2(F(words[1]), F(words[2])), new Vector2(F(words[3]), F(words[4])), F(words[5]));
                    case "open": Open(rest); return OneFrame();
                    case "focus": PlayerLoop.Broadcast("OnApplicationFocus", words[1] == "on"); return OneFrame();
                    case "screen": PrintScreen(rest); return null;
                    case "quit": PlayerLoop.QuitRequested = true; return null;
                    default: Console.Out.WriteLine("Unknown command: " + words[0]); return null;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidOperationException)
            {
                Console.Out.WriteLine("Cannot do '" + line + "': " + e.Message);
                return null;
            }
        }

        private static float F(string s) => float.Parse(s, Inv);

        private static string NameBefore(string rest, int trailingWords)
        {
            string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return string.Join(" ", words.Take(words.Length - trailingWords));
        }

        private static IEnumerator OneFrame()
        {
            yield return null;
        }

        private static IEnumerator Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                yield return null;
            }
        }

        private static IEnumerator Wait(float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds;
            do
            {
                yield return null;
            }
            while (Time.realtimeSinceStartup < end);
        }

        // ---- finding what the user points at

        /// <summary>Active scene objects, canvases first, in drawing order (the last is on top).</summary>
        private static List<GameObject> Visible()
        {
            var roots = PlayerLoop.sceneObjects.Where(g => g.transform.parent == null && g.activeSelf && !g.destroyed).ToList();
            return roots.OrderBy(r => r.GetComponent<Canvas>() == null).SelectMany(r => r.Hierarchy(false)).ToList();
        }

        private static string TextOf(GameObject go) => go.GetComponent<Text>()?.text ?? go.GetComponent<TMP_Text>()?.text;

        /// <summary>
        /// The top-most active object with this name and component, or else one with the component
        /// that shows this text (a cell or a button by its caption), or else for "ROW Info" the Info
        /// Button of the row that shows ROW (rows made at run time from one cell).
        /// </summary>
        private static GameObject FindObject(string name, Type component = null)
        {
            List<GameObject> visible = Visible().Where(g => component == null || g.GetComponent(component) != null).ToList();
            GameObject found = visible.LastOrDefault(g => g.name == name)
                ?? visible.LastOrDefault(g => g.Hierarchy(false).Any(c => TextOf(c) == name))
                ?? visible.LastOrDefault(g => g.name == "Info Button" && name.EndsWith(" Info")
                    && g.transform.parent.gameObject.Hierarchy(false).Any(c => TextOf(c) == name[..^" Info".Length]));
            return found ?? throw new ArgumentException("nothing called '" + name + "' is on the screen");
        }

        private static T Find<T>(string name) where T : Component => (T) FindObject(name, typeof(T)).GetComponent(typeof(T));

        // ---- commands

        private static IEnumerator Click(Button button, string name)
        {
            if (!button.interactable)
            {
                Console.Out.WriteLine("'" + name + "' is disabled");
                yield break;
            }
            // A press selects what it presses
            EventSystem.current.SetSelectedGameObject(button.gameObject);
            EventSystem.pointerOverUI = true;
            // Only onClick is invoked here. A real press in Unity's event system also sends
            // pointer down, up and click events to other handlers on the button, such as an
            // EventTrigger, and those never fire in this stub.
            PlayerLoop.Safely(() => button.onClick.Invoke());
            yield return null;
            EventSystem.pointerOverUI = false;
        }

        private static IEnumerator Hold(EventTrigger trigger, float seconds)
        {
            EventSystem.current.SetSelectedGameObject(trigger.gameObject);
            EventSystem.pointerOverUI = true;
            PlayerLoop.Safely(() => trigger.Fire(EventTriggerType.PointerDown));
            float end = Time.realtimeSinceStartup + seconds;
            do
            {
                yield return null;
            }
            while (Time.realtimeSinceStartup < end);
            PlayerLoop.Safely(() => trigger.Fire(EventTriggerType.PointerUp));
            yield return null;
            EventSystem.pointerOverUI = false;
        }

        /// <summary>"type NAME TEXT": the field's name is the longest run of words that names a field.</summary>
        private static IEnumerator Type(string rest)
        {
            string[] words = rest.Split(' ');
            for (int n = words.Length; n >= 1; n--)
            {
                string name = string.Join(" ", words.Take(n));
                GameObject go = Visible().LastOrDefault(g => g.name == name && (g.GetComponent<InputField>() != null || g.GetComponent<TMP_InputField>() != null));
                if (go != null)
                {
                    string text = string.Join(" ", words.Skip(n));
                    go.GetComponent<Selectable>().Select();
                    if (go.GetComponent<InputField>() is InputField field)
                    {
                        field.text = text;
                        PlayerLoop.Safely(() => field.onValueChanged.Invoke(text));
                    }
                    else
                    {
                        go.GetComponent<TMP_InputField>().text = text;
                    }
                    return OneFrame();
                }
            }
            throw new ArgumentException("no field in '" + rest + "'");
        }

        private static IEnumerator Enter(string name)
        {
            GameObject go = FindObject(name, typeof(Selectable));
            if (go.GetComponent<InputField>() is InputField field)
            {
                PlayerLoop.Safely(() => field.onEndEdit.Invoke(field.text));
            }
            else
            {
                TMP_InputField tmp = Find<TMP_InputField>(name);
                PlayerLoop.Safely(() => tmp.onEndEdit.Invoke(tmp.text));
            }
            return OneFrame();
        }

        /// <summary>Keys go down together; they come up one a frame, the last first, as fingers do.</summary>
        private static IEnumerator Key(KeyCode[] keys, float seconds)
        {
            foreach (KeyCode k in keys)
            {
                Input.Held.Add(k);
                Input.Down.Add(k);
            }
            float end = Time.realtimeSinceStartup + seconds;
            do
            {
                yield return null;
            }
            while (Time.realtimeSinceStartup < end);
            foreach (KeyCode k in keys.Reverse())
            {
                Input.Held.Remove(k);
                Input.Up.Add(k);
                yield return null;
            }
        }

        private static void Press(Vector2 position, params Vector2[] touches)
        {
            Input.mousePosition = position;
            if (!Input.mouseHeld)
            {
                Input.mouseDown = true;
            }
            Input.mouseHeld = true;
            if (Input.touchSupported)
            {
                // Touches only ever have phase Began on the first pressed frame and Moved after
                // it, even when the finger stays put. Unity's touch input reports
                // TouchPhase.Stationary for a finger that has not moved.
                Input.touches = (touches.Length > 0 ? touches : new[] { position })
                    .Select((p, i) => new Touch { fingerId = i, position = p, phase = Input.mouseDown ? TouchPhase.Began : TouchPhase.Moved }).ToArray();
            }
        }

        private static void Release()
        {
            Input.mouseHeld = false;
            Input.mouseUp = true;
            // Emptying the array drops the touches at once, so no touch is ever reported with
            // phase Ended. In Unity, a lifted finger stays in the touches for one frame with
            // TouchPhase.Ended.
            Input.touches = new Touch[0];
        }

        private static IEnumerator Mouse(Vector2 position, float seconds)
        {
            Press(position);
            float end = Time.realtimeSinceStartup + seconds;
            do
            {
                yield return null;
                Press(position);
            }
            while (Time.realtimeSinceStartup < end);
            Release();
            yield return null;
        }

        private static IEnumerator DoubleClick(Vector2 position)
        {
            IEnumerator first = Mouse(position, 0);
            while (first.MoveNext())
            {
                yield return null;
            }
            IEnumerator second = Mouse(position, 0);
            while (second.MoveNext())
            {
                yield return null;
            }
        }

        private const int Steps = 30;

        private static IEnumerator Drag(Vector2 from, Vector2 to)
        {
            for (int i = 0; i <= Steps; i++)
            {
                Press(from + (to - from) * ((float) i / Steps));
                yield return null;
            }
            Release();
            yield return null;
        }

        /// <summary>Two fingers move apart (factor above 1) or together about their middle.</summary>
        private static IEnumerator Pinch(Vector2 a, Vector2 b, float factor)
        {
            Vector2 middle = (a + b) / 2;
            for (int i = 0; i <= Steps; i++)
            {
                float scale = 1 + (factor - 1) * i / Steps;
                Vector2 p = middle + (a - middle) * scale, q = middle + (b - middle) * scale;
                Press(p, p, q);
                yield return null;
            }
            Release();
            yield return null;
        }

        /// <summary>What the operating system does with a link or a file opened with the program.</summary>
        private static void Open(string url)
        {
            if (url.StartsWith("file://"))
            {
                PlayerLoop.Broadcast("OnOpenWithUrl", url);
            }
            else
            {
                Application.ActivateDeepLink(url);
            }
        }

        // ---- what the screen shows

        private static string P(float f) => f.ToString("0.##", Inv);
        private static string P(Vector3 v) => "(" + P(v.x) + ", " + P(v.y) + ", " + P(v.z) + ")";
        private static string P2(Vector3 v) => "(" + P(v.x) + ", " + P(v.y) + ")";
        private static string Quote(string s) => "\"" + s.Replace("\n", "\\n") + "\"";

        private static void PrintScreen(string name)
        {
            var sb = new StringBuilder();
            if (name.Length > 0)
            {
                PrintUI(FindObject(name), "", sb);
                Console.Out.Write(sb.ToString());
                return;
            }
            sb.AppendLine("== screen " + Screen.width + "x" + Screen.height);
            foreach (GameObject canvas in Visible().Where(g => g.GetComponent<Canvas>() != null && g.transform.parent == null))
            {
                PrintUI(canvas, "", sb);
            }
            sb.AppendLine("== world");
            Camera cam = Camera.main;
            if (cam != null)
            {
                sb.AppendLine("camera at " + P(cam.transform.position) + " up " + P(cam.transform.up) + " fov " + P(cam.fieldOfView));
                AimConstraint aim = cam.GetComponent<AimConstraint>();
                if (aim != null && aim.sources.Count > 0)
                {
                    sb.AppendLine("target at " + P(aim.sources[0].sourceTransform.position));
                }
            }
            foreach (GameObject go in Visible().Where(g => g.transform.parent == null && g.GetComponent<Canvas>() == null))
            {
                bool shown = go.transform.childCount > 0 || go.GetComponent<Renderer>() != null || go.GetComponent<Collider>() != null
                    || go.GetComponent<StaticWireframeRenderer>() != null;
                if (shown && go.GetComponent<TMP_Text>() == null && go.GetComponent<ParticleSystem>() == null)
                {
                    Material material = go.GetComponent<StaticWireframeRenderer>()?.wireMaterial ?? go.GetComponent<Renderer>()?.material;
                    sb.AppendLine("object " + go.name + " at " + P(go.transform.position) + (material != null ? " " + material.color : ""));
                }
            }
            foreach (GameObject go in Visible())
            {
                if (go.GetComponent<ParticleSystem>() is ParticleSystem ps)
                {
                    sb.AppendLine("particles " + go.name + " " + ps.particleCount + " " + go.GetComponent<Renderer>()?.material?.mainTexture?.name);
                }
            }
            foreach (GameObject go in Visible())
            {
                if (go.GetComponent<TMP_Text>() is TMP_Text label && cam != null && !InCanvas(go))
                {
                    // Where the labelled point stands on the screen; the text lies beside it
                    Vector3 p = cam.WorldToScreenPoint(go.transform.position);
                    string where = p.z > 0 ? " at screen " + P2(p) : " behind the camera";
                    sb.AppendLine("label " + Quote(label.text) + " " + label.color + where);
                }
            }
            Console.Out.Write(sb.ToString());
        }

        private static bool InCanvas(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<Canvas>() != null)
                {
                    return true;
                }
            }
            return false;
        }

        private static void PrintUI(GameObject go, string indent, StringBuilder sb)
        {
            if (!go.activeSelf)
            {
                return;
            }
            var line = new StringBuilder(indent + go.name);
            if (go.GetComponent<Text>() is Text text)
            {
                line.Append(" " + Quote(text.text) + " " + text.color);
            }
            if (go.GetComponent<TMP_Text>() is TMP_Text tmp)
            {
                line.Append(" " + Quote(tmp.text) + " " + tmp.color);
            }
            if (go.GetComponent<Image>() is Image image)
            {
                line.Append(" image " + (image.sprite != null ? image.sprite.name + " " : "") + image.color);
            }
            if (go.GetComponent<Button>() is Button button)
            {
                line.Append(button.interactable ? " [button]" : " [button, disabled]");
            }
            if (go.GetComponent<InputField>() is InputField field)
            {
                line.Append(" [field " + Quote(field.text) + (field.isFocused ? ", focused]" : "]"));
            }
            if (go.GetComponent<TMP_InputField>() is TMP_InputField tmpField)
            {
                line.Append(" [field " + Quote(tmpField.text) + (tmpField.isFocused ? ", focused]" : "]"));
            }
            if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
            {
                string option = dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : "";
                line.Append(" [dropdown " + dropdown.value + " " + Quote(option) + "]");
            }
            if (go.GetComponent<Slider>() is Slider slider)
            {
                line.Append(" [slider " + P(slider.value) + "]");
            }
            if (go.transform is RectTransform rt)
            {
                line.Append(" at " + P2(rt.position));
            }
            sb.AppendLine(line.ToString());
            foreach (Transform child in go.transform.children)
            {
                PrintUI(child.gameObject, indent + "  ", sb);
            }
        }
    }
}
