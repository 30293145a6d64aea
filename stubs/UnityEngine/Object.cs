// Stand-in for the UnityEngine engine API (objects, components, messages, coroutines): a plain
// in-memory version so the game's scripts run outside the engine. No rendering, no physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        public static implicit operator bool(Object o) { return o is not null && !o.destroyed; }
        /// <summary>
        /// Two distinct destroyed objects compare equal here; Unity compares them by instance id,
        /// so they differ there.
        /// </summary>
        public static bool operator ==(Object a, Object b) { bool aliveA = a, aliveB = b; return aliveA ? ReferenceEquals(a, b) : !aliveB; }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return base.Equals(o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static T FindObjectOfType<T>() where T : Object
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        }

        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component).gameObject;
            go.kept = true;
        }

        /// <summary>Copies the original's game object (and children) with each component's
        /// public and [SerializeField] fields; references inside the copied hierarchy are remapped.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            // The clone keeps the source's name without Unity's (Clone) suffix, and only the
            // root's local position is copied, not rotations or the children's positions.
            var copy = Copy(source, map);
            copy.transform.SetParent(parent);
            copy.transform.localPosition = source.transform.localPosition;
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                foreach (var field in Fields(pair.Key.GetType()))
                {
                    var value = field.GetValue(pair.Key);
                    // Field values that are not engine objects, such as arrays and lists, are
                    // assigned by reference, so the copy shares them with the original; Unity's
                    // serializer clones them.
                    field.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out var mapped) ? mapped : value);
                }
            foreach (var c in map.Values.OfType<Component>().ToList()) c.gameObject.Awaken(c);
            return (T)map[original];
        }

        static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Where(c => !(c is Transform)))
                map[c] = copy.AddComponent(c.GetType(), false);
            foreach (var child in source.transform.children)
                Copy(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))
                        yield return f;
        }

        /// <summary>
        /// Destruction happens at once here; Unity defers Destroy to the end of the current frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject);
                if (go.activeInHierarchy)
                    foreach (var b in go.components.OfType<Behaviour>().Where(b => b.enabled && go.awoken.Contains(b)).ToList()) go.Send(b, "OnDisable", null);
                go.SendMessage("OnDestroy");
                foreach (var c in go.components) c.destroyed = true;
                go.destroyed = true;
                go.transform.SetParent(null);
                GameObject.all.Remove(go);
            }
            else if (o is Component c)
            {
                // Unity calls OnDisable before OnDestroy when an enabled component on an active
                // object is destroyed; this branch sends only OnDestroy.
                c.gameObject.Send(c, "OnDestroy", null);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal readonly HashSet<Component> awoken = new HashSet<Component>();
        internal bool kept;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            all.Add(this);
            transform = (Transform)AddComponent(typeof(Transform), false);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T), true); }
        public Component AddComponent(Type type) { return AddComponent(type, true); }

        internal Component AddComponent(Type type, bool awake)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type, awake);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            if (awake) Awaken(c);
            return c;
        }

        /// <summary>Awake runs once, when the component's object is active in the hierarchy.</summary>
        internal bool Awaken(Component c)
        {
            if (!activeInHierarchy || !awoken.Add(c)) return false;
            Send(c, "Awake", null);
            if (c is Behaviour b && b.enabled) Send(c, "OnEnable", null);
            return true;
        }

        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        /// <summary>
        /// Inactive children, and an inactive self, are searched too; Unity's
        /// GetComponentInChildren without includeInactive skips inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            var own = GetComponent<T>();
            return own != null ? own : transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            foreach (var c in Hierarchy().ToList())
            {
                if (value ? c.gameObject.activeInHierarchy && !c.gameObject.Awaken(c) : c.gameObject.awoken.Contains(c))
                    if (c is Behaviour b && b.enabled) c.gameObject.Send(c, value ? "OnEnable" : "OnDisable", null);
                if (!value && c is MonoBehaviour m) m.StopAllCoroutines();
            }
        }

        internal IEnumerable<Component> Hierarchy()
        {
            return components.Concat(transform.children.SelectMany(t => t.gameObject.Hierarchy()));
        }

        /// <summary>Calls the method of that name, public or not, on every component that has one.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A name that no component defines is silently ignored here; Unity's SendMessage by
            // default logs an error when nothing receives it.
            foreach (var c in components.ToList()) Send(c, methodName, value);
        }

        internal void Send(Component c, string methodName, object value)
        {
            for (var t = c.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length <= 1);
                if (m == null) continue;
                try { m.Invoke(c, m.GetParameters().Length == 1 ? new[] { value ?? m.GetParameters()[0].DefaultValue } : null); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                return;
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject.activeInHierarchy) gameObject.Send(this, value ? "OnEnable" : "OnDisable", null);
            }
        }
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Runs the routine up to its first yield now, then a step each frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine();
            co.stack.Push(routine);
            if (Step(co)) coroutines.Add(co);
            return co;
        }

        public void StopAllCoroutines() { coroutines.Clear(); }

        internal static bool Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                if (!top.MoveNext()) { co.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { co.stack.Push(nested); continue; }
                // Step stops at any other yielded value without looking at it, a Coroutine
                // included; Unity waits for a yielded Coroutine to finish.
                return true;
            }
            return false;
        }
    }

    public class ScriptableObject : Object { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            // Parent rotation and scale are ignored; Unity composes them into the world position.
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        /// <summary>The local x axis after the rotation: Z first, then Y.</summary>
        public Vector3 right
        {
            get
            {
                var e = localRotation.eulerAngles * (Mathf.PI / 180f);
                return new Vector3((float)(Math.Cos(e.y) * Math.Cos(e.z)), (float)Math.Sin(e.z), (float)(-Math.Sin(e.y) * Math.Cos(e.z)));
            }
        }

        /// <summary>
        /// The local position is kept, so the world position changes; Unity's SetParent keeps the
        /// world position by default.
        /// </summary>
        public void SetParent(Transform p)
        {
            if (parent != null) parent.children.Remove(this);
            parent = p;
            if (p != null) p.children.Add(this);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
