// A stand-in for the Unity engine's objects (UnityEngine.dll cannot be had here): objects that read as null once
// destroyed, game objects with their components, and transforms with a real parent chain.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; } = "";

        static bool Gone(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) && Gone(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Gone(o);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// Destruction takes effect at once in this stub: the object reads as null straight away.
        /// Unity instead delays the actual destruction until after the current Update loop.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (Gone(o)) return;
            if (o is GameObject g) g.Destroyed();
            else if (o is Component c) c.Destroyed();
            else o.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object o)
        {
            var g = o as GameObject ?? (o as Component)?.gameObject;
            if (g != null) g.kept = true;
        }

        /// <summary>
        /// Only components are searched here, so FindObjectsOfType&lt;GameObject&gt;() gives an
        /// empty array, unlike Unity, which returns the active game objects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
            => GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        bool active = true;
        public int layer { get; set; }
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            all.Add(this);
        }

        public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// This stub only sets the flag. Unity also calls OnEnable or OnDisable on the behaviours
        /// whose state this changes.
        /// </summary>
        public void SetActive(bool value) => active = value;

        /// <summary>
        /// Only a plain name is compared here. Unity also accepts a path of names separated by '/'.
        /// </summary>
        public static GameObject Find(string name) => all.FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            if (c is MonoBehaviour b) Loop.Added(b);
            return c;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal void Destroyed()
        {
            foreach (var child in transform.children.ToArray()) child.gameObject.Destroyed();
            foreach (var c in components.ToArray()) c.Destroyed();
            destroyed = true;
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public new string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            void Walk(Transform t)
            {
                if (!t.gameObject.activeInHierarchy) return;
                found.AddRange(t.gameObject.components.OfType<T>());
                foreach (var c in t.children) Walk(c);
            }
            Walk(transform);
            return found.ToArray();
        }

        internal virtual void Destroyed()
        {
            if (destroyed) return;
            destroyed = true;
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override void Destroyed()
        {
            if (destroyed) return;
            base.Destroyed();
            Loop.Removed(this);
        }
    }

    public class Transform : Component
    {
        Transform above;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent
        {
            get => above;
            set
            {
                Vector3 at = position;
                Quaternion turn = rotation;
                above?.children.Remove(this);
                above = value;
                above?.children.Add(this);
                position = at;
                rotation = turn;
            }
        }

        public Transform root => above == null ? this : above.root;

        public Vector3 position
        {
            get => above == null ? localPosition : above.TransformPoint(localPosition);
            set => localPosition = above == null ? value : above.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => above == null ? localRotation : above.rotation * localRotation;
            set => localRotation = above == null ? value : Quaternion.Inverse(above.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        /// <summary>
        /// The transforms in this stub have no scale, so only rotation and position apply. Unity
        /// also applies the scale down the parent chain.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 here = localRotation * p + localPosition;
            return above == null ? here : above.TransformPoint(here);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = above == null ? p : above.InverseTransformPoint(p);
            return Quaternion.Inverse(localRotation) * (inParent - localPosition);
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            Vector3 inParent = above == null ? v : above.InverseTransformVector(v);
            return Quaternion.Inverse(localRotation) * inParent;
        }

        public bool IsChildOf(Transform other)
        {
            for (var t = this; t != null; t = t.above) if (t == other) return true;
            return false;
        }
    }
}
