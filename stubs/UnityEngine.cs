// Stand-in for the game engine (UnityEngine), which does not run on these machines: only the members
// the project calls, with the engine's object lifecycle (Awake, OnEnable, Start, Update, OnDestroy),
// Instantiate, coroutines and a frame loop that the host drives (EngineLoop). Nothing is drawn, the
// animator has no clips and the audio source only keeps what it played.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion {
        public Vector3 eulerAngles;
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }

    public struct Rect {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Object {
        private bool _destroyed;
        public string name { get; set; }

        public static implicit operator bool(Object obj) => !IsNull(obj);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        private static bool IsNull(Object obj) => obj is null || obj._destroyed;

        public static T Instantiate<T>(T original) where T : Object {
            var map = new Dictionary<Object, Object>();
            var root = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copy = Clone(root, map);
            foreach (var pair in map)
                if (pair.Key is Component component)
                    CopyFields(component, (Component)pair.Value, map);
            copy.activeSelf = root.activeSelf;
            copy.Activate();
            return (T)map[original];
        }

        private static GameObject Clone(GameObject original, Dictionary<Object, Object> map) {
            // The copy keeps the original's name, while Unity names the cloned root "Name(Clone)".
            var copy = new GameObject(original.name) { activeSelf = false };
            map[original] = copy;
            foreach (var component in original.Components)
                map[component] = component is Transform ? copy.transform : copy.AddComponent(component.GetType());
            foreach (var child in original.transform.Children) {
                var childCopy = Clone(child.gameObject, map);
                childCopy.activeSelf = child.gameObject.activeSelf;
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void CopyFields(Component original, Component copy, Dictionary<Object, Object> map) {
            for (var type = original.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly) {
                        var value = field.GetValue(original);
                        field.SetValue(copy, value is Object obj && map.TryGetValue(obj, out var mapped) ? mapped : value);
                    }
        }

        /// <summary>
        /// Destruction happens at once here, while Unity delays it until after the current frame.
        /// OnDisable is never sent, and a destroyed component stays in its object's component list,
        /// where GetComponent can still return it, though it then compares equal to null.
        /// </summary>
        public static void Destroy(Object obj) {
            if (!obj)
                return;
            obj._destroyed = true;
            if (obj is GameObject gameObject) {
                EngineLoop.Live.Remove(gameObject);
                foreach (var child in gameObject.transform.Children.ToArray())
                    Destroy(child.gameObject);
                foreach (var component in gameObject.Components)
                    Destroy(component);
            } else if (obj is MonoBehaviour behaviour && behaviour.Awoken)
                behaviour.Send("OnDestroy");
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name) {
            this.name = name;
            activeSelf = true;
            // Every object gets a RectTransform here, while in Unity a new GameObject gets a plain
            // Transform.
            transform = (Transform)AddComponent(typeof(RectTransform));
            EngineLoop.Live.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Deactivating sends no OnDisable here, unlike Unity; only activation notifies behaviours.
        /// </summary>
        public void SetActive(bool value) {
            if (activeSelf == value)
                return;
            activeSelf = value;
            Activate();
        }

        internal void Activate() {
            if (!activeInHierarchy)
                return;
            foreach (var behaviour in Components.OfType<MonoBehaviour>().ToArray())
                behaviour.Enable();
            foreach (var child in transform.Children.ToArray())
                child.gameObject.Activate();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type) {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            Components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
                behaviour.Enable();
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour {
        internal bool Awoken { get; private set; }
        internal bool Started { get; set; }

        internal void Enable() {
            if (!Awoken) {
                Awoken = true;
                Send("Awake");
            }
            Send("OnEnable");
        }

        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

        public Coroutine StartCoroutine(IEnumerator routine) {
            // An inactive owner still runs the routine to its first yield here, while Unity
            // refuses to start a coroutine on an inactive object.
            if (!this)
                throw new InvalidOperationException($"The {GetType().Name} has been destroyed but is still used.");
            var coroutine = new Coroutine(this, routine);
            if (!coroutine.IsDone)
                EngineLoop.Coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class Transform : Component {
        internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion rotation;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored; Unity, when it is true, adjusts the local position,
        /// rotation and scale to keep the world pose.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays) {
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }

        public Transform GetChild(int index) => Children[index];
        /// <summary>
        /// Matches direct children by exact name only; Unity's Find also accepts a "/"-separated
        /// path.
        /// </summary>
        public Transform Find(string childName) => Children.FirstOrDefault(child => child.gameObject.name == childName);
    }

    public class RectTransform : Transform {
        public Vector2 pivot, anchorMin, anchorMax;
    }

    public class Coroutine {
        private readonly Stack<IEnumerator> _routines = new Stack<IEnumerator>();
        private readonly MonoBehaviour _owner;
        private object _wait;
        private float _until;
        private int _frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            _owner = owner;
            _routines.Push(routine);
            Step();
        }

        internal bool IsDone { get; private set; }

        internal void Resume() {
            if (!_owner || !_owner.gameObject.activeInHierarchy)
                IsDone = true;
            else if (EngineLoop.FrameCount > _frame && (_wait is Coroutine awaited ? awaited.IsDone : Time.time >= _until))
                Step();
        }

        private void Step() {
            while (_routines.Count > 0) {
                if (!_routines.Peek().MoveNext()) {
                    _routines.Pop();
                    continue;
                }
                var current = _routines.Peek().Current;
                if (current is IEnumerator nested) {
                    _routines.Push(nested);
                    continue;
                }
                _wait = current;
                _frame = EngineLoop.FrameCount;
                _until = Time.time + (current is WaitForSeconds wait ? wait.Seconds : 0);
                return;
            }
            IsDone = true;
        }
    }

    public class WaitForSeconds {
        public WaitForSeconds(float seconds) { Seconds = seconds; }
        internal float Seconds { get; }
    }

    public static class Time {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode { Escape = 27 }

    public static class Input {
        internal static KeyCode[] KeysDown { get; set; } = new KeyCode[0];
        public static bool GetKeyDown(KeyCode key) => Array.IndexOf(KeysDown, key) >= 0;
    }

    public class Animator : Behaviour {
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private string _state;

        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out var value) && value;
        public void Play(string stateName, int layer, float normalizedTime) => _state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo(_state);
    }

    public struct AnimatorStateInfo {
        private readonly string _name;
        public AnimatorStateInfo(string name) { _name = name; }
        public bool IsName(string name) => name == _name;
        /// <summary>
        /// Always 0 here, because the animator has no clips, while Unity gives the current clip's
        /// length in seconds.
        /// </summary>
        public float length => 0;
    }

    public class Texture : Object {
        public int width, height;
    }

    public class Texture2D : Texture {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    public static class Resources {
        /// <summary>
        /// Does nothing and returns nothing here, while Unity unloads unused assets and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour {
        public List<AudioClip> Played { get; } = new List<AudioClip>();
        public void PlayOneShot(AudioClip clip) => Played.Add(clip);
    }

    public static class EngineLoop {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static int FrameCount { get; private set; }

        public static void Frame(float deltaTime, params KeyCode[] keysDown) {
            FrameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.KeysDown = keysDown;
            var behaviours = Live.Where(gameObject => gameObject.activeInHierarchy)
                .SelectMany(gameObject => gameObject.Components.OfType<MonoBehaviour>()).ToArray();
            foreach (var behaviour in behaviours.Where(behaviour => !behaviour.Started)) {
                behaviour.Started = true;
                behaviour.Send("Start");
            }
            foreach (var behaviour in behaviours)
                if (behaviour && behaviour.gameObject.activeInHierarchy)
                    behaviour.Send("Update");
            foreach (var coroutine in Coroutines.ToArray())
                coroutine.Resume();
            Coroutines.RemoveAll(coroutine => coroutine.IsDone);
            Input.KeysDown = new KeyCode[0];
        }

        public static void Reset() {
            foreach (var gameObject in Live.ToArray())
                Object.Destroy(gameObject);
            Coroutines.Clear();
        }
    }
}
