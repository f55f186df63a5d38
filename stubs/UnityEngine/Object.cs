// Stand-in for the Unity engine's scene objects (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform), its player loop and SceneManager: only what the scripts call, doing the
// plain work that lets them run without Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        internal bool destroyed;

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.Cast<Object>().Prepend(go)).OfType<T>().ToArray();

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            // Destruction here takes effect at once, while Unity defers it to the end of the
            // current frame.
            obj.destroyed = true;
            if (obj is GameObject go) {
                foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (var component in go.components.ToArray()) Destroy(component);
                go.transform.SetParent(null);
                GameObject.all.Remove(go);
            }
            else if (obj is Component component) {
                component.gameObject.components.Remove(component);
                if (component is MonoBehaviour behaviour && behaviour.awoken) behaviour.Send("OnDestroy");
            }
        }

        public static void DontDestroyOnLoad(Object target) =>
            ((target as GameObject) ?? ((Component)target).gameObject).kept = true;

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (IsNull(a) && IsNull(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            all.Add(this);
        }

        // As in Unity, a behaviour wakes when its object is first active.
        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable is sent here, while Unity sends them when activity changes.
            activeSelf = value;
            if (activeInHierarchy) WakeUp();
        }

        void WakeUp()
        {
            foreach (var behaviour in GetComponents<MonoBehaviour>()) behaviour.AwakeOnce();
            foreach (var child in transform.children.Where(c => c.gameObject.activeSelf)) child.gameObject.WakeUp();
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy) (component as MonoBehaviour)?.AwakeOnce();
            return component;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : class =>
            !activeInHierarchy ? null : GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

        // "/name" finds an active root object, "name" an active object anywhere.
        public static GameObject Find(string name) =>
            all.FirstOrDefault(go => go.activeInHierarchy && (name.StartsWith("/") ? go.transform.parent == null && "/" + go.name == name : go.name == name));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal void AwakeOnce()
        {
            if (!awoken) {
                awoken = true;
                Send("Awake");
            }
        }

        // Unity finds its messages by name, private ones too.
        internal void Send(string message)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType) {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException e) {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                return;
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 position => parent == null ? localPosition : parent.position + localPosition;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            // localPosition is kept as is, while Unity's SetParent by default keeps the world
            // position and changes the local one.
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    // The host calls Frame once a frame, as Unity's player loop runs.
    public static class PlayerLoop
    {
        public static void Frame()
        {
            Time.frameCount++;
            Time.time = Time.frameCount * Time.deltaTime;
            foreach (var behaviour in Behaviours().Where(b => !b.started)) {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            // FixedUpdate runs exactly once per frame here, while Unity runs it zero or more times
            // per fixed timestep.
            foreach (var behaviour in Behaviours()) behaviour.Send("FixedUpdate");
            foreach (var behaviour in Behaviours()) behaviour.Send("Update");
            AkSoundEngine.RenderAudio();
        }

        static IEnumerable<MonoBehaviour> Behaviours() =>
            Object.FindObjectsOfType<MonoBehaviour>().Where(b => b != null && b.isActiveAndEnabled);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static string loadedSceneName { get; private set; }

        // Unloads the scene's objects, but those kept by DontDestroyOnLoad, and records the new scene's name.
        public static void LoadScene(string sceneName)
        {
            // Nothing of the named scene is built, and the unload happens at once, while Unity
            // finishes loading later in the frame.
            foreach (var go in GameObject.all.Where(go => go.transform.parent == null && !go.kept).ToArray()) Object.Destroy(go);
            loadedSceneName = sceneName;
        }
    }
}
