// Stand-in for the Unity engine: the host's services (input, screen, application, player
// preferences, resources, logging). The console sets the input state frame by frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text.Json;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, LeftCommand, RightCommand
    }

    public enum TouchPhase
    {
        Began, Moved, Stationary, Ended, Canceled
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>Input with Unity's meanings: down on the first frame, held, up on the release frame.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        internal static bool mouseHeld, mouseDown, mouseUp;
        internal static float scroll;
        internal static Touch[] touches = new Touch[0];

        public static Vector3 mousePosition { get; internal set; }
        public static bool touchSupported => Application.isMobilePlatform;
        public static int touchCount => touches.Length;

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Up.Contains(key);
        /// <summary>
        /// This stub tracks only button 0, so any other button reads as not pressed, while Unity
        /// also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        /// <summary>
        /// Any axis other than the scroll wheel gives 0 in this stub, while Unity throws for an
        /// axis that is not set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scroll : 0;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touches.Length)
            {
                throw new ArgumentException("Index out of bounds.");
            }
            return touches[index];
        }

        /// <summary>Ends the frame: what went down is now held, what went up is gone.</summary>
        internal static void EndFrame()
        {
            Down.Clear();
            Up.Clear();
            mouseDown = mouseUp = false;
            scroll = 0;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96;
    }

    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor,
        WebGLPlayer, WSAPlayerX86, WSAPlayerX64, WSAPlayerARM
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static int targetFrameRate { get; set; } = 60;
        public static string absoluteURL { get; set; } = "";
        public static event Action<string> deepLinkActivated;

        public static string persistentDataPath
        {
            get
            {
                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                // This stub uses a fixed folder under the user's home on every platform, while
                // Unity builds the path from the platform and the company and product names.
                string path = Path.Combine(home, ".local", "share", "OurGalaxy");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// This stub only logs the URL, while Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        public static void Quit() => PlayerLoop.QuitRequested = true;

        /// <summary>Stand-in only: what the operating system does when a registered link is opened.</summary>
        public static void ActivateDeepLink(string url)
        {
            absoluteURL = url;
            deepLinkActivated?.Invoke(url);
        }
    }

    /// <summary>Kept as JSON in a file in persistentDataPath, written on every change.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return _values;
            }
        }

        private static void Set(string key, IConvertible value)
        {
            Values[key] = value.ToString(CultureInfo.InvariantCulture);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        private static string Get(string key) => Values.TryGetValue(key, out string v) ? v : null;

        /// <summary>
        /// A stored value that is not an integer throws here, while Unity's GetInt returns the
        /// default for a key stored as another type.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => Get(key) is string v ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Get(key) ?? defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
    }

    /// <summary>Loads from Resources/ beside the program: PNG files as sprites, other files as text.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            if (Cache.TryGetValue(path, out Object cached))
            {
                return cached;
            }
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            string file = null;
            if (Directory.Exists(dir))
            {
                foreach (string f in Directory.GetFiles(dir))
                {
                    if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full))
                    {
                        file = f;
                    }
                }
            }
            Object asset = file == null ? null
                : file.EndsWith(".png") ? new Sprite { name = path }
                : new TextAsset(File.ReadAllText(file)) { name = path };
            Cache[path] = asset;
            return asset;
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogException(Exception e) => Console.Out.WriteLine(e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim());
    }
}
