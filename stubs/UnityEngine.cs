// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): only the members that the scripts
// call, behaving as Unity does where they rely on it. A host lays out the objects and drives time
// through Engine.Advance. What a player would see or hear is printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using StbImageWriteSharp;

namespace UnityEngine.UI
{
    // The scripts only import this namespace.
    class Graphic { }
}

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine: frames of engine time, in which Start, coroutines and
    /// delayed work run.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Every frame lasts exactly this long, where Unity's frame time varies.
        /// </summary>
        public const float frameTime = 0.02f;
        public static float time;
        static int frame;
        internal static readonly List<MonoBehaviour> starts = new List<MonoBehaviour>();
        static readonly List<Coroutine> routines = new List<Coroutine>();

        /// <summary>Runs the routine to its first yield now, the rest as its yields say.</summary>
        public static Coroutine Run(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine };
            Resume(coroutine);
            return coroutine;
        }

        static void Resume(Coroutine coroutine)
        {
            routines.Remove(coroutine);
            if (!coroutine.routine.MoveNext()) return;
            object yielded = coroutine.routine.Current;
            coroutine.until = yielded is WaitForSeconds wait ? time + wait.seconds : 0;
            coroutine.endOfFrame = yielded is WaitForEndOfFrame;
            coroutine.frame = frame;
            routines.Add(coroutine);
        }

        /// <summary>Lets the given span of engine time pass, one frame at least.</summary>
        public static void Advance(float seconds)
        {
            float end = time + seconds;
            do
            {
                frame++;
                time += frameTime;
                var starting = starts.ToArray();
                starts.Clear();
                foreach (var behaviour in starting)
                {
                    if (behaviour.gameObject.activeSelf) behaviour.Call("Start");
                    else behaviour.started = false;
                }
                foreach (var coroutine in routines.ToArray())
                    if (!coroutine.endOfFrame && coroutine.frame < frame && coroutine.until <= time) Resume(coroutine);
                foreach (var coroutine in routines.ToArray())
                    if (coroutine.endOfFrame) Resume(coroutine);
            } while (time < end);
        }

        /// <summary>Destroys every object and drops what was waiting, as leaving the game does.</summary>
        public static void Reset()
        {
            foreach (var gameObject in GameObject.all.ToArray()) Object.Destroy(gameObject);
            starts.Clear();
            routines.Clear();
        }

        internal static void Show(string who, string what) => Console.WriteLine("[" + who + "] " + what);
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal float until;
        internal bool endOfFrame;
        internal int frame;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame { }

    public class Object
    {
        internal bool destroyed;
        public string name;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (a is null && !b) || (b is null && !a);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destruction is immediate here and only OnDisable runs, through SetActive; Unity waits
        /// until the end of the frame and then also calls OnDestroy.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject gameObject)
            {
                gameObject.SetActive(false);
                GameObject.all.Remove(gameObject);
                foreach (var component in gameObject.GetComponents<Component>()) component.destroyed = true;
            }
            o.destroyed = true;
        }

        /// <summary>
        /// Only a GameObject can be copied here, since a component throws on the cast; Unity copies
        /// a component's whole object and returns the copied component.
        /// </summary>
        public static Object Instantiate(Object original) => ((GameObject)original).Clone();

        /// <summary>
        /// The rotation is ignored.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = (GameObject)Instantiate(original);
            copy.transform.position = position;
            return (T)(Object)copy;
        }

        public static Object FindObjectOfType(Type type) =>
            GameObject.all.Where(g => g.activeSelf).SelectMany(g => g.GetComponents<Component>()).FirstOrDefault(type.IsInstanceOfType);

        // There is one scene here and it is never unloaded.
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        readonly List<Component> components = new List<Component>();
        bool active = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            all.Add(this);
        }

        public bool activeSelf => active && !destroyed;

        /// <summary>Activating runs Awake (the first time) and OnEnable; deactivating runs OnDisable.</summary>
        public void SetActive(bool value)
        {
            if (destroyed || value == active) return;
            active = value;
            Engine.Show(name, value ? "shown" : "hidden");
            foreach (var behaviour in GetComponents<MonoBehaviour>())
            {
                if (value) behaviour.Enable();
                else behaviour.Call("OnDisable");
            }
        }

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (activeSelf && component is MonoBehaviour behaviour) behaviour.Enable();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public static GameObject Find(string name) => all.Find(g => g.activeSelf && g.name == name);

        internal GameObject Clone()
        {
            var copy = new GameObject(name + "(Clone)");
            copy.transform.Place(transform);
            foreach (var component in components)
            {
                // MemberwiseClone copies every field, private ones too, and shares lists and
                // arrays with the original; Unity copies serialized fields only, each into its own
                // copy.
                var clone = component.Copy();
                if (clone is MonoBehaviour behaviour) behaviour.awoken = behaviour.started = false;
                copy.Attach(clone);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        Vector3 where;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position
        {
            get => where;
            set { where = value; Engine.Show(gameObject.name, "at " + value); }
        }

        internal void Place(Transform other)
        {
            where = other.where;
            localScale = other.localScale;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        internal void Enable()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
            }
            if (!gameObject.activeSelf) return;
            Call("OnEnable");
            if (!started)
            {
                started = true;
                Engine.starts.Add(this);
            }
        }

        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

        /// <summary>
        /// The coroutine belongs to the engine, not the behaviour, so it keeps running after the
        /// object is deactivated or destroyed, unlike in Unity.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Run(routine);

        public static void print(object message) => Debug.Log(message);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();
        public static int seed { set { generator = new System.Random(value); } }
        public static int Range(int min, int max) => generator.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, OSXPlayer, IPhonePlayer, Android }

    public static class Application
    {
        /// <summary>Set by the host: where PlayerPrefs and the game's files are kept.</summary>
        public static string persistentDataPath;
        public static RuntimePlatform platform = OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer
            : OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;
        public static string lastURL, loadedLevel;

        public static void OpenURL(string url)
        {
            lastURL = url;
            Engine.Show("url", "opens " + url);
        }

        /// <summary>
        /// No scene is replaced: the name is recorded and every object stays, unlike Unity, which
        /// destroys the current scene's objects not marked DontDestroyOnLoad.
        /// </summary>
        public static void LoadLevel(string name) => Load(name);
        public static void LoadLevelAsync(string name) => Load(name);
        public static void LoadLevelAsync(int index) => Load("number " + index);

        static void Load(string level)
        {
            loadedLevel = level;
            Engine.Show("scene", "loads " + level);
        }
    }

    /// <summary>Kept in PlayerPrefs.json under Application.persistentDataPath, written at every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string file;

        static Dictionary<string, string> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (path != file)
                {
                    file = path;
                    values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
            File.WriteAllText(file, JsonSerializer.Serialize(values));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => HasKey(key) ? int.Parse(Values[key], CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key) => HasKey(key) ? float.Parse(Values[key], CultureInfo.InvariantCulture) : 0;
        public static string GetString(string key) => HasKey(key) ? Values[key] : "";
    }

    /// <summary>A GET done when made (file:// URLs are read from disk); error is null when it worked.</summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        public string text, error;
        public float progress;

        public WWW(string url)
        {
            try
            {
                // The request blocks here for up to ten seconds; Unity's WWW returns at once and
                // fills text as the download ends.
                text = url.StartsWith("file://") ? File.ReadAllText(new Uri(url).LocalPath) : client.GetStringAsync(url).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            progress = 1;
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        // The text is all that a request keeps here; there is nothing native to release.
        public void Dispose() { }
    }

    public static class Screen
    {
        public static int width = 640, height = 480;
    }

    public enum TextureFormat { RGB24 }

    public class Texture2D : Object
    {
        readonly int width, height;
        byte[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        // Nothing is drawn here, so the frame read is blank.
        public void ReadPixels(Rect source, int destX, int destY) => pixels = new byte[width * height * 3];

        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            var png = new MemoryStream();
            new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlue, png);
            return png.ToArray();
        }
    }

    /// <summary>An orthographic camera at the origin whose view is twice orthographicSize high.</summary>
    public class Camera
    {
        public static Camera main = new Camera();
        public float orthographicSize = 5;

        public Vector3 ScreenToWorldPoint(Vector3 point)
        {
            float unit = 2 * orthographicSize / Screen.height;
            return new Vector3((point.x - Screen.width / 2f) * unit, (point.y - Screen.height / 2f) * unit, point.z);
        }
    }

    /// <summary>Set by the host.</summary>
    public static class Input
    {
        public static Vector3 mousePosition;
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        Sprite shown;

        public Sprite sprite
        {
            get => shown;
            set { shown = value; Engine.Show(gameObject.name, "shows " + value.name); }
        }
    }

    public class Animator : Component
    {
        public void Play(string state) => Engine.Show(gameObject.name, "plays " + state);
    }

    public class AudioSource : Component
    {
        public float volume = 1;
        // Plays on awake, as the game's music does.
        public bool isPlaying = true;

        public void Play()
        {
            isPlaying = true;
            Engine.Show(gameObject.name, "plays its sound");
        }

        public void Stop()
        {
            isPlaying = false;
            Engine.Show(gameObject.name, "stops its sound");
        }
    }

    /// <summary>Public fields only, as Unity's.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions fields = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), fields);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, fields);
    }

    public static class Resources
    {
        // The art is not here: every path gives a blank placeholder of that name, as a prefab,
        // out of the scene.
        public static Object Load(string path)
        {
            var placeholder = new GameObject(path);
            GameObject.all.Remove(placeholder);
            return placeholder;
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute { }
}
