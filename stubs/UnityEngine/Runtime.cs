// Stand-in for Unity's engine, not Unity's code: time, input, cursor, saved settings, the camera,
// sound (each sound is printed as one line), renderers and scene loading.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float unscaledDeltaTime => Engine.FrameTime;
        public static float deltaTime => Engine.FrameTime * timeScale;
        /// <summary>
        /// Fixed at 0.02 and read-only here; Unity's fixedDeltaTime also defaults to 0.02 but can
        /// be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
    }

    public enum KeyCode { None, W, A, S, D, Space, LeftShift, Escape, UpArrow, DownArrow, LeftArrow, RightArrow, Mouse0, Mouse1 }

    /// <summary>Reads the key and mouse feed that <see cref="Engine"/> takes from the host.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), WasHeld = new HashSet<KeyCode>();
        internal static float MouseX, MouseY;

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Held.Contains(key) && !WasHeld.Contains(key);
        static bool GetKeyUp(KeyCode key) => !Held.Contains(key) && WasHeld.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static bool GetButtonDown(string button) => button == "Jump" && GetKeyDown(KeyCode.Space);

        /// <summary>
        /// A name not listed gives 0 here; Unity throws for an axis that isn't set up.
        /// </summary>
        public static float GetAxisRaw(string axis) => axis switch
        {
            "Horizontal" => Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow),
            "Vertical" => Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow),
            "Mouse X" => MouseX,
            "Mouse Y" => MouseY,
            _ => 0f,
        };

        /// <summary>
        /// Same as the raw value here, without the smoothing Unity's GetAxis applies.
        /// </summary>
        public static float GetAxis(string axis) => GetAxisRaw(axis);

        static float Axis(KeyCode key, KeyCode arrow) => GetKey(key) || GetKey(arrow) ? 1f : 0f;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    /// <summary>Kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void DeleteAll() => Values.Clear();
    }

    public static class QualitySettings
    {
        static int _level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => _level = index;
        public static int GetQualityLevel() => _level;
    }

    public static class Application
    {
        /// <summary>
        /// Only sets a flag for the host; Unity's Quit closes the player.
        /// </summary>
        public static void Quit() => Engine.QuitCalled = true;
    }

    public static class Debug
    {
        public static void LogWarning(object message, Object context = null) => Console.WriteLine("warning: " + message);
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Camera.main here ignores tags; Unity's returns the first enabled camera tagged
        /// MainCamera.
        /// </summary>
        public float fieldOfView = 60f;
        /// <summary>The first active, enabled camera.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
    }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public float volume = 1f;
        public AudioClip clip;
        public bool loop;

        public void Play() => Console.WriteLine(FormattableString.Invariant($"music {clip?.name} plays{(loop ? " looped" : "")} at volume {volume:0.##}"));
        public void Stop() => Console.WriteLine($"music {clip?.name} stops");
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) =>
            Console.WriteLine(FormattableString.Invariant($"sound {clip.name} at {volumeScale:0.##} (source {name}, volume {volume:0.##})"));
    }

    public sealed class LineRenderer : Behaviour
    {
        readonly Vector3[] _positions = new Vector3[2];
        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];
    }

    public sealed class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color;
        public int sortingOrder;
    }

    /// <summary>No picture is drawn: a sprite is a blank placeholder.</summary>
    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite();
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public sealed class Texture2D : Object
    {
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }
        /// <summary>
        /// Pixels are discarded; no texture data is kept.
        /// </summary>
        public void SetPixels32(Color32[] colors) { }
        public void Apply() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        /// <summary>The scene is loaded at the start of the next frame.</summary>
        public static void LoadScene(string sceneName) => Engine.PendingScene = sceneName;
        public static Scene GetActiveScene() => new Scene { name = Engine.SceneName };
    }
}
