// Stand-in for the Unity engine: the modules the scripts call (physics, camera, UI, audio, input,
// scenes, video, TextMeshPro), each doing only what lets the scripts compute their results.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// The context is dropped here, while Unity uses it to highlight the object from the
        /// console entry.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine($"Error: {message}");
        public static void LogError(object message, Object context) => LogError(message);
    }

    public static class Input
    {
        /// <summary>Set by the host, as the mouse would move it.</summary>
        public static Vector3 mousePosition { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        /// <summary>
        /// Only raises a flag the tests read, while Unity closes the running player and ignores the
        /// call in the editor.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in memory for this process only, unlike Unity, which saves them between
        /// runs.
        /// </summary>
        private static readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public static float GetFloat(string key, float defaultValue) => floats.TryGetValue(key, out float value) ? value : defaultValue;
        public static void SetFloat(string key, float value) => floats[key] = value;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>Perspective projection over the whole screen; fieldOfView is vertical.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = MathF.Tan(fieldOfView * MathF.PI / 360f);
            float aspect = Screen.width / (float)Screen.height;
            var local = new Vector3((2f * pos.x / Screen.width - 1f) * tan * aspect, (2f * pos.y / Screen.height - 1f) * tan, 1f);
            // The ray starts at the camera's position, while Unity's starts on the near clip plane
            // along the same direction.
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public RenderMode renderMode { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    root = t.GetComponent<Canvas>() ?? root;
                return root;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>
        /// World bounds here ignore the transform's rotation and scale, which Unity takes into
        /// account.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public const int AllLayers = ~0;

        /// <summary>The ray against the bounds of every enabled collider it does not start inside.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // layerMask is ignored and each collider is tested as its axis-aligned bounds, whereas
            // Unity filters by layer and tests the collider's real shape.
            var hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (!c.enabled || (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore))
                    continue;
                Bounds b = c.bounds;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                if (Slab(ray.origin.x, ray.direction.x, b.min.x, b.max.x, ref near, ref far)
                    && Slab(ray.origin.y, ray.direction.y, b.min.y, b.max.y, ref near, ref far)
                    && Slab(ray.origin.z, ray.direction.z, b.min.z, b.max.z, ref near, ref far)
                    && near >= 0f && near <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = near });
            }
            return hits.ToArray();
        }

        private static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
        {
            if (MathF.Abs(direction) < 1e-8f)
                return origin >= min && origin <= max;
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            near = MathF.Max(near, MathF.Min(t1, t2));
            far = MathF.Min(far, MathF.Max(t1, t2));
            return near <= far;
        }
    }

    public class Texture : Object { }

    public static class Shader
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
                ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<int, object> properties = new Dictionary<int, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        /// <summary>A material with just the named shader properties.</summary>
        public Material(params string[] propertyNames)
        {
            foreach (string property in propertyNames)
                properties[Shader.PropertyToID(property)] = null;
        }

        public bool HasProperty(int nameID) => properties.ContainsKey(nameID);
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void SetTexture(int nameID, Texture value) => properties[nameID] = value;
        public void SetColor(int nameID, Color value) => properties[nameID] = value;
        public Color GetColor(int nameID) => properties.TryGetValue(nameID, out object value) && value is Color c ? c : default;
    }

    public class Renderer : Component
    {
        public Material[] materials { get; set; } = new Material[0];
    }

    public static class DynamicGI
    {
        /// <summary>
        /// Empty here, while Unity recomputes the environment lighting.
        /// </summary>
        public static void UpdateEnvironment() { }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = lengthSamples / (float)frequency };
    }

    /// <summary>Keeps what is playing; no sound is made.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop, even after a non-looping clip would end, whereas Unity
        /// clears it then. PlayOneShot below does nothing.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) { }
    }

    /// <summary>Keeps the triggers that were set; no state machine runs.</summary>
    public sealed class Animator : Behaviour
    {
        private readonly HashSet<string> triggers = new HashSet<string>();
        public void SetTrigger(string name) => triggers.Add(name);
        public bool GetBool(string name) => triggers.Contains(name);
    }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    internal static class RenderingNamespace { }
}

namespace UnityEngine.UI
{
    public sealed class Image : Behaviour
    {
        public bool raycastTarget { get; set; }
    }

    public sealed class GraphicRaycaster : Behaviour { }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }

        public Vector2 position { get; set; }
        public InputButton button { get; set; }
    }
}

namespace UnityEngine.InputSystem
{
    public sealed class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public Controls.KeyControl eKey { get; } = new Controls.KeyControl();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public sealed class KeyControl
    {
        /// <summary>Set by the host, as the player presses or releases the key.</summary>
        public bool isPressed { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The named scene replaces the current one at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Engine.PendingScene = sceneName;
    }
}

namespace UnityEngine.AI
{
    public sealed class NavMeshAgent : Behaviour
    {
        public bool isStopped { get; set; }
    }
}

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public double length { get; set; }
    }

    /// <summary>Counts the clip's length in frame time; no picture is decoded.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;
        public VideoClip clip { get; set; }
        public bool isPlaying { get; private set; }
        private double time;

        public void Play() => isPlaying = true;

        internal override void Tick(float deltaTime)
        {
            if (!isPlaying)
                return;
            time += deltaTime;
            if (clip != null && time < clip.length)
                return;
            isPlaying = false;
            time = 0;
            loopPointReached?.Invoke(this);
        }
    }
}

namespace TMPro
{
    public abstract class TMP_Text : UnityEngine.Behaviour
    {
        public string text { get; set; }
    }

    public sealed class TextMeshProUGUI : TMP_Text { }
}
