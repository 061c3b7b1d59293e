// Stand-in for the Unity engine's runtime services (Time, Input, Screen, PlayerPrefs, Debug,
// Application, yield instructions) and the components and assets this project uses, with
// UnityEngine.UI, EventSystems, SceneManagement and Analytics; no part of Unity itself.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// The fixed step inside FixedUpdate, the frame's step in Update, both times timeScale.
        /// </summary>
        public static float deltaTime { get; internal set; }

        public static float timeScale = 1;
    }

    public struct Touch
    {
        public int fingerId;
    }

    public static class Input
    {
        internal static bool pressed;
        internal static bool held;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButtonDown(int button) => pressed;

        public static bool GetMouseButton(int button) => held;

        public static int touchCount => 0;

        public static Touch[] touches => new Touch[0];
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
    }

    /// <summary>
    /// Kept in memory for the run.
    /// </summary>
    public static class PlayerPrefs
    {
        internal static readonly SortedDictionary<string, int> values = new SortedDictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out int value) ? value : defaultValue;

        public static void SetInt(string key, int value) => values[key] = value;

        public static bool HasKey(string key) => values.ContainsKey(key);

        public static void DeleteAll() => values.Clear();
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.Write("" + message);
    }

    public static class Application
    {
        public static void OpenURL(string url) => Debug.Log("open url " + url);
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public class AudioClip : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
    }

    /// <summary>
    /// The first active camera is the main one.
    /// </summary>
    public class Camera : Behaviour
    {
        public static Camera main => FindObjectOfType<Camera>();
    }

    /// <summary>
    /// Remembers its parameters, readable back; it plays nothing.
    /// </summary>
    public class Animator : Behaviour
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetBool(string key, bool value) => parameters[key] = value;

        public void SetFloat(string key, float value) => parameters[key] = value;

        public bool GetBool(string key) => parameters.TryGetValue(key, out object value) && (bool)value;
    }

    /// <summary>
    /// Moves its object by its velocity each physics step, with gravity when useGravity is set.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 centerOfMass;
        public bool useGravity = true;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        public void Sleep()
        {
            velocity = Vector3.zero;
            angularVelocity = Vector3.zero;
        }

        internal void Step(float dt)
        {
            if (useGravity)
            {
                velocity += Vector3.down * (9.81f * dt);
            }

            transform.position += velocity * dt;
            transform.rotation = Quaternion.Euler(angularVelocity * (Mathf.Rad2Deg * dt)) * transform.rotation;
        }
    }

    public class Collider : Behaviour
    {
        public bool isTrigger;

        public Vector3 ClosestPoint(Vector3 position) => transform.position;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Behaviour
    {
        public Material sharedMaterial;

        public Material material
        {
            get => sharedMaterial;
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        MeshRenderer shapeRenderer;

        public bool isPlaying = true;

        public ShapeModule shape => new ShapeModule { system = this };

        public void Stop() => isPlaying = false;

        public struct ShapeModule
        {
            internal ParticleSystem system;

            public MeshRenderer meshRenderer
            {
                get => system.shapeRenderer;
                set => system.shapeRenderer = value;
            }
        }
    }

    /// <summary>
    /// Playing a clip writes its name to the log unless muted.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public bool mute;

        public void PlayOneShot(AudioClip clip)
        {
            if (!mute)
            {
                Debug.Log("sound " + clip.name);
            }
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => Debug.Log("sound " + clip.name + " at " + position);
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// No UI is ray cast here, so the pointer is never over a UI object.
    /// </summary>
    public class EventSystem : Behaviour
    {
        public static EventSystem current => FindObjectOfType<EventSystem>();

        public bool IsPointerOverGameObject() => false;

        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// The load happens at the end of the frame.
        /// </summary>
        public static void LoadSceneAsync(int sceneBuildIndex) => EngineHost.pendingScene = sceneBuildIndex;
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("analytics " + customEventName + " " + string.Join(" ", eventData.Select(p => p.Key + "=" + p.Value)));
        }
    }
}
