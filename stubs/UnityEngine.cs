// Stand-in for the Unity engine, which cannot run here: only the members that src/ and example/
// use, with the little engine work they rely on (frames, input, scenes, clones, a character
// controller). It draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Color
    {
    }

    public enum FogMode { ExponentialSquared }

    public enum KeyCode { Space, W, A, S, D }

    public class Object
    {
        // Copies the original's game object with its components into the current scene.
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = new GameObject(source.name + "(Clone)");
            copy.components = source.components.Select(c => (Component)c.MemberwiseClone()).ToList();
            copy.components.ForEach(c => c.gameObject = copy);
            return original is GameObject ? copy as T : copy.components[source.components.IndexOf(original as Component)] as T;
        }

        // Takes a game object out of its scene.
        public static void Destroy(Object obj) => SceneManager.objects.Remove((GameObject)obj);
    }

    public class GameObject : Object
    {
        public string name;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            SceneManager.objects.Add(this);
        }

        public Transform transform => GetComponent<Transform>();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public static GameObject Find(string name) => SceneManager.objects.FirstOrDefault(o => o.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
    }

    public class MonoBehaviour : Component
    {
    }

    public class Camera : Component
    {
        public Color backgroundColor;

        public static Camera main => SceneManager.Components<Camera>().FirstOrDefault();
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size;
    }

    // A box 1 wide, 2 high and 1 deep centred on its transform; it lands on top faces and enters
    // triggers, nothing more.
    public class CharacterController : Collider
    {
        public bool isGrounded;

        public void Move(Vector3 motion)
        {
            Vector3 from = transform.localPosition;
            Vector3 to = from + motion;
            List<BoxCollider> boxes = SceneManager.Components<BoxCollider>();
            isGrounded = false;
            foreach (BoxCollider box in boxes.Where(b => !b.isTrigger && Overlaps(b, to, float.MaxValue)))
            {
                float top = box.transform.localPosition.y + box.size.y / 2;
                if (from.y - 1 >= top - 0.001f && to.y - 1 <= top + 0.001f)
                {
                    to.y = top + 1;
                    isGrounded = true;
                }
            }
            transform.localPosition = to;
            foreach (BoxCollider box in boxes.Where(b => b.isTrigger && Overlaps(b, to, 2) && !Overlaps(b, from, 2)))
            {
                foreach (MonoBehaviour script in gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    Engine.Call(script, "OnTriggerEnter", box);
                }
            }
        }

        static bool Overlaps(BoxCollider box, Vector3 p, float height)
        {
            Vector3 c = box.transform.localPosition;
            return Math.Abs(p.x - c.x) < (1 + box.size.x) / 2 && Math.Abs(p.y - c.y) < (height + box.size.y) / 2
                && Math.Abs(p.z - c.z) < (1 + box.size.z) / 2;
        }
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static FogMode fogMode;
        public static Color fogColor;
        public static float fogDensity;
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Mathf
    {
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        // The maximum is excluded.
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !before.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && before.Contains(key);
    }

    // The engine's loop, driven by the host: each call runs one frame with those keys held.
    public static class Engine
    {
        static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        public static void Frame(float deltaTime, params KeyCode[] keys)
        {
            // A scene asked for before the first frame opens here.
            SceneManager.OpenLoaded();
            Time.deltaTime = deltaTime;
            Input.before = Input.held;
            Input.held = new HashSet<KeyCode>(keys);
            List<MonoBehaviour> scripts = SceneManager.Components<MonoBehaviour>();
            foreach (MonoBehaviour script in scripts)
            {
                if (started.Add(script))
                {
                    Call(script, "Start");
                }
            }
            foreach (MonoBehaviour script in scripts)
            {
                Call(script, "Update");
            }
            SceneManager.OpenLoaded();
        }

        // Start, Update and OnTriggerEnter may be private: they are found by name.
        internal static void Call(MonoBehaviour script, string name, params object[] args)
        {
            script.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, args);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Objects made outside a scene's build, such as prefabs, belong to no scene once one opens.
        internal static List<GameObject> objects = new List<GameObject>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string loading;

        internal static List<T> Components<T>() => objects.SelectMany(o => o.components).OfType<T>().ToList();

        // Stands in for a scene file: build makes the scene's objects.
        public static void AddScene(string sceneName, Action build) => scenes[sceneName] = build;

        // Takes effect at the end of the frame.
        public static void LoadScene(string sceneName) => loading = sceneName;

        internal static void OpenLoaded()
        {
            if (loading != null)
            {
                objects = new List<GameObject>();
                scenes[loading]();
                loading = null;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}
