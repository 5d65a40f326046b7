// Stand-in for the Unity 4 engine (UnityEngine): objects, the scene, the script lifecycle,
// coroutines and the frame loop, with only the members the game's scripts call. The real engine
// can't be had here; a host builds the scene and calls Engine.Frame to run it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized]
        internal bool _destroyed;

        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a._destroyed;
            bool bNull = (object)b == null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other == null ? _destroyed : other is Object && this == (Object)other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Copies a whole object tree with its components. Fields that point inside the original tree
        /// point inside the copy, and the copy joins the scene.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            var source = (GameObject)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = source.CloneTree(map);
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component)
                    CopySerializedFields(pair.Key, pair.Value, map);
            }

            copy.name = source.name + "(Clone)";
            copy._activeSelf = source._activeSelf;
            Engine.Awaken(copy);
            return copy;
        }

        public static void Destroy(Object obj)
        {
            // Destroys at once, unlike Unity, where Destroy waits until the end of the current
            // frame; code later in the same frame here already sees the object as null.
            DestroyImmediate(obj);
        }

        public static void DestroyObject(Object obj)
        {
            DestroyImmediate(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null)
                return;

            if (obj is GameObject)
                ((GameObject)obj).DestroyTree();
            else if (obj is Component)
                ((Component)obj).gameObject.RemoveComponent((Component)obj);
            else
                obj._destroyed = true;
        }

        /// <summary>
        /// Empty in this stub, while Unity keeps the target alive when a new scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.SceneObjects().SelectMany(go => go._components).OfType<T>().FirstOrDefault();
        }

        // As the engine serializes: engine types keep all their state, scripts their public and
        // [SerializeField] fields. Lists and arrays are copied, references into the tree remapped.
        static void CopySerializedFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type type = from.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false) || type.Assembly == typeof(Object).Assembly;
                    if (!serialized || field.IsDefined(typeof(NonSerializedAttribute), false) || field.IsInitOnly || typeof(Delegate).IsAssignableFrom(field.FieldType))
                        continue;

                    field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            object mapped;
            if (value == null)
                return null;
            if (map.TryGetValue(value, out mapped))
                return mapped;

            var list = value as IList;
            if (list == null)
                return value;

            IList copy = value is Array
                ? Array.CreateInstance(value.GetType().GetElementType(), list.Count)
                : (IList)Activator.CreateInstance(value.GetType());
            for (int i = 0; i < list.Count; ++i)
            {
                if (copy.IsFixedSize)
                    copy[i] = Remap(list[i], map);
                else
                    copy.Add(Remap(list[i], map));
            }
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized]
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _asset;

        public GameObject(string name)
        {
            this.name = name;
            tag = "Untagged";
            Engine.Objects.Add(this);
            _components.Add(new Transform { _gameObject = this });
        }

        public string tag { get; set; }
        public Transform transform { get { return (Transform)_components[0]; } }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return _activeSelf && ((object)parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        public Animation animation { get { return GetComponent<Animation>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }

        internal bool InScene
        {
            get { return !_destroyed && !transform.root.gameObject._asset; }
        }

        /// <summary>
        /// No OnEnable or OnDisable is sent here, as Unity would send; activating only runs Awake
        /// for scripts that have not yet woken, through Engine.Awaken.
        /// </summary>
        public void SetActive(bool value)
        {
            _activeSelf = value;
            if (value)
                Engine.Awaken(this);
        }

        public T GetComponent<T>() where T : Component
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive) where T : Component
        {
            if (!includeInactive && !activeInHierarchy)
                return;

            found.AddRange(_components.OfType<T>());
            foreach (Transform child in transform._children)
                child.gameObject.Collect(found, includeInactive);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            // Only the first type of each RequireComponent is honoured here; Unity also adds the
            // components named in the attribute's second and third type fields.
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!_components.Any(required.m_Type0.IsInstanceOfType))
                    AddComponent(required.m_Type0);
            }

            Component component = AddComponentInternal(type);
            Engine.Awaken(this);
            return component;
        }

        internal Component AddComponentInternal(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = this;
            _components.Add(component);
            return component;
        }

        /// <summary>
        /// Calls the named method on every script of this object, as NGUI's event system does.
        /// </summary>
        public void SendMessage(string methodName)
        {
            // A message that no component handles is ignored silently here, whereas Unity's
            // SendMessage logs an error by default when it finds no receiver.
            foreach (Component component in _components.ToArray())
                Engine.Send(component, methodName);
        }

        public static GameObject Find(string name)
        {
            string[] path = name.Split(new[] { '/' }, 2);
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.name != path[0])
                    continue;

                Transform found = path.Length == 1 ? go.transform : go.transform.Find(path[1]);
                if ((object)found != null && found.gameObject.activeInHierarchy)
                    return found.gameObject;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An undefined tag gives an empty array here; Unity throws a UnityException for a tag
            // that is not defined in its tag manager.
            return Engine.SceneObjects().Where(go => go.tag == tag).ToArray();
        }

        internal GameObject CloneTree(Dictionary<object, object> map)
        {
            var copy = new GameObject(name) { tag = tag, _activeSelf = false };
            map[this] = copy;
            map[transform] = copy.transform;
            foreach (Component component in _components.Skip(1))
                map[component] = copy.AddComponentInternal(component.GetType());

            foreach (Transform child in transform._children)
            {
                GameObject childCopy = child.gameObject.CloneTree(map);
                childCopy._activeSelf = child.gameObject._activeSelf;
                childCopy.transform.SetParent(copy.transform);
            }
            return copy;
        }

        internal void RemoveComponent(Component component)
        {
            if (component._awoken)
                Engine.Send(component, "OnDestroy");
            component._destroyed = true;
            _components.Remove(component);
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform._children.ToArray())
                child.gameObject.DestroyTree();
            transform.SetParent(null);
            foreach (Component component in _components.Skip(1).ToArray())
                RemoveComponent(component);

            transform._destroyed = true;
            Engine.Objects.Remove(this);
            _destroyed = true;
        }
    }

    public class Component : Object
    {
        [NonSerialized]
        internal GameObject _gameObject;
        [NonSerialized]
        internal bool _awoken;
        [NonSerialized]
        internal bool _started;

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject.transform; } }
        public Animation animation { get { return _gameObject.animation; } }
        public Camera camera { get { return _gameObject.camera; } }
        public Collider collider { get { return _gameObject.collider; } }

        public override string name
        {
            get { return _gameObject.name; }
            set { _gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component
        {
            return _gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return _gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain property in this stub: changing it sends no OnEnable or OnDisable, which Unity
        /// does.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized]
        Transform _parent;
        [NonSerialized]
        internal readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform root
        {
            get { return (object)_parent == null ? this : _parent.root; }
        }

        /// <summary>
        /// As in Unity 4, a new parent keeps the world position and rotation.
        /// </summary>
        public Transform parent
        {
            get { return _parent; }
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                SetParent(value);
                position = worldPosition;
                rotation = worldRotation;
                Engine.Awaken(gameObject);
            }
        }

        public Vector3 position
        {
            // Parent scale is ignored here; Unity's world position also applies the parents' scale
            // to localPosition, so results differ whenever a parent's localScale is not one.
            get { return (object)_parent == null ? localPosition : _parent.position + _parent.rotation * localPosition; }
            set { localPosition = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position); }
        }

        public Quaternion rotation
        {
            get { return (object)_parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public int childCount { get { return _children.Count; } }

        public Transform GetChild(int index)
        {
            return _children[index];
        }

        /// <summary>
        /// Finds a child by name, or a descendant by a "a/b/c" path; inactive ones too.
        /// </summary>
        public Transform Find(string name)
        {
            Transform found = this;
            foreach (string part in name.Split('/'))
            {
                found = found._children.FirstOrDefault(c => c.name == part);
                if ((object)found == null)
                    return null;
            }
            return found;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public IEnumerator GetEnumerator()
        {
            return _children.ToList().GetEnumerator();
        }

        internal void SetParent(Transform newParent)
        {
            if ((object)_parent != null)
                _parent._children.Remove(this);
            _parent = newParent;
            if ((object)newParent != null)
                newParent._children.Add(this);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour _owner;
        readonly IEnumerator _routine;
        float _resumeTime;
        Coroutine _waitFor;

        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
        }

        /// <summary>
        /// Runs the routine to its next yield: null or any other value waits a frame, WaitForSeconds
        /// waits game time and a Coroutine waits for that coroutine to end.
        /// </summary>
        internal void Step()
        {
            if (Done || Time.time < _resumeTime || (_waitFor != null && !_waitFor.Done))
                return;
            if (_owner == null || !_owner.gameObject.activeInHierarchy)
            {
                Done = true;
                return;
            }

            _waitFor = null;
            try
            {
                Done = !_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                Done = true;
            }
            if (Done)
                return;

            var wait = _routine.Current as WaitForSeconds;
            if (wait != null)
                _resumeTime = Time.time + wait._seconds;
            _waitFor = _routine.Current as Coroutine;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Only sets a flag for the host to read and stops nothing, while in a built Unity player
        /// Quit shuts the application down.
        /// </summary>
        public static void Quit()
        {
            Engine.QuitRequested = true;
        }
    }

    /// <summary>
    /// The engine's main loop, which a host drives; not part of the Unity API.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> _messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// Marks a tree as an asset (a prefab or a Resources entry): it gets no messages and is not
        /// found in the scene, and Instantiate copies it into the scene.
        /// </summary>
        public static void MakeAsset(GameObject root)
        {
            root._asset = true;
        }

        /// <summary>
        /// One frame: Start for scripts that have not started, Update, coroutines, then OnPostRender
        /// for scripts on a camera.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time._time += deltaTime;

            MonoBehaviour[] behaviours = RunningBehaviours().ToArray();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b._started && IsRunning(b)))
            {
                behaviour._started = true;
                var routine = Send(behaviour, "Start") as IEnumerator;
                if (routine != null)
                    behaviour.StartCoroutine(routine);
            }

            foreach (MonoBehaviour behaviour in behaviours.Where(IsRunning))
                Send(behaviour, "Update");

            foreach (Coroutine coroutine in _coroutines.ToArray())
                coroutine.Step();
            _coroutines.RemoveAll(c => c.Done);

            foreach (MonoBehaviour behaviour in behaviours.Where(b => IsRunning(b) && b.camera != null))
                Send(behaviour, "OnPostRender");

            AudioSource.ReportStarted();
            Input.EndFrame();
        }

        /// <summary>
        /// Destroys the scene and forgets the assets, input and time, for a new start in this process.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if ((object)go.transform.parent == null)
                    go.DestroyTree();
            }
            _coroutines.Clear();
            Resources._assets.Clear();
            Input.Clear();
            Time._time = 0;
            QuitRequested = false;
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return Objects.ToArray().Where(go => go.InScene && go.activeInHierarchy);
        }

        static IEnumerable<MonoBehaviour> RunningBehaviours()
        {
            return SceneObjects().SelectMany(go => go._components.OfType<MonoBehaviour>()).Where(b => b.enabled);
        }

        static bool IsRunning(MonoBehaviour behaviour)
        {
            return behaviour != null && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Awake for each script of the tree, once it is active in the scene.
        /// </summary>
        internal static void Awaken(GameObject go)
        {
            if (!go.InScene || !go.activeInHierarchy)
                return;

            foreach (Component component in go._components.ToArray())
            {
                if (component._awoken || component._destroyed)
                    continue;
                component._awoken = true;
                Send(component, "Awake");
            }

            foreach (Transform child in go.transform._children.ToArray())
                Awaken(child.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            coroutine.Step();
            if (!coroutine.Done)
                _coroutines.Add(coroutine);
            return coroutine;
        }

        /// <summary>
        /// Calls a message method however it is declared; exceptions are logged, as the engine does.
        /// </summary>
        internal static object Send(Component target, string message)
        {
            Dictionary<string, MethodInfo> methods;
            MethodInfo method;
            Type type = target.GetType();
            if (!_messages.TryGetValue(type, out methods))
                _messages[type] = methods = new Dictionary<string, MethodInfo>();
            if (!methods.TryGetValue(message, out method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[message] = method;
            }
            if (method == null)
                return null;

            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }
    }
}
