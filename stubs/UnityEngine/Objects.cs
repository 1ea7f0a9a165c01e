// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject and the inspector attributes). Unity can't run here: this is a plain
// version that lets the app's scripts run on the frame loop of EngineHost. A destroyed object compares
// equal to null, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName = string.Empty;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Copies an object tree (a GameObject with its children and components) into the live world.</summary>
        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go)
            {
                GameObject copy = go.CloneTree(null);
                EngineHost.AwakeTree(copy);
                return copy;
            }
            if (original is Component c)
            {
                GameObject copy = (GameObject)Instantiate(c.gameObject);
                return copy.GetComponent(c.GetType());
            }
            return (Object)original.MemberwiseClone();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        /// <summary>
        /// Unlike Unity, which defers Destroy until after the current frame's update loop, this
        /// stub destroys at once, so the object already compares equal to null on the next line.
        /// </summary>
        public static void Destroy(Object obj)
        {
            DestroyImmediate(obj);
        }

        public static void DestroyObject(Object obj)
        {
            DestroyImmediate(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            // A Transform passed here is removed like any other component, whereas Unity refuses
            // to destroy a Transform component.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.sceneName = EngineHost.DontDestroyScene;
        }

        /// <summary>
        /// Only components are searched, so FindObjectsOfType&lt;GameObject&gt;() returns an empty
        /// array here, whereas Unity returns the active GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return EngineHost.liveObjects.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal string sceneName;
        private bool active = true;
        private bool isAsset;

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] types) : this(name, false)
        {
            foreach (Type t in types) AddComponent(t);
        }

        private GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            components.Add(new Transform { gameObject = this });
            if (!asset) EngineHost.Register(this);
        }

        /// <summary>A prefab asset: not in any scene, not updated; Instantiate makes a live copy.</summary>
        internal static GameObject CreateAsset(string name)
        {
            return new GameObject(name, true);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !active || isAsset) return false;
                Transform p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy) EngineHost.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// No DisallowMultipleComponent check is made here, so a second copy is added where Unity
        /// would refuse it.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            if (c is Transform t)
            {
                Transform old = transform;
                t.CopyFrom(old);
                components[0] = t;
                return t;
            }
            components.Add(c);
            if (c is MonoBehaviour mb && !isAsset)
            {
                EngineHost.behaviours.Add(mb);
                if (activeInHierarchy) EngineHost.Awake(mb);
            }
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour mb) EngineHost.Destroyed(mb);
            components.Remove(c);
            c.destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>(false).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        private void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children) child.gameObject.CollectInChildren(list, includeInactive);
        }

        /// <summary>The first active object with that name, or the object at that path ("a/b").</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Split(new[] { '/' }, 2);
            foreach (GameObject go in EngineHost.liveObjects)
            {
                if (!go.activeInHierarchy || go.name != parts[0]) continue;
                if (parts.Length == 1) return go;
                if (go.transform.parent != null) continue;
                Transform t = go.transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        internal GameObject CloneTree(Transform parent)
        {
            GameObject copy = new GameObject(parent == null ? name + "(Clone)" : name);
            copy.active = active;
            if (transform is RectTransform) copy.AddComponent(typeof(RectTransform));
            copy.transform.CopyFrom(transform);
            if (parent != null) copy.transform.SetParentRaw(parent);
            foreach (Component c in components.Skip(1))
            {
                Component cc = c.CloneFor(copy);
                copy.components.Add(cc);
                if (cc is MonoBehaviour mb) EngineHost.behaviours.Add(mb);
            }
            foreach (Transform child in transform.children.ToList()) child.gameObject.CloneTree(copy.transform);
            return copy;
        }

        internal void DestroyTree()
        {
            Transform t = transform;
            foreach (Transform child in t.children.ToList()) child.gameObject.DestroyTree();
            foreach (Component c in components.ToList()) RemoveComponent(c);
            t.SetParentRaw(null);
            destroyed = true;
            EngineHost.liveObjects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }

        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        internal virtual Component CloneFor(GameObject go)
        {
            // MemberwiseClone leaves the copy's fields pointing at the original objects; Unity's
            // Instantiate instead remaps references to objects inside the copied hierarchy onto
            // their clones.
            Component c = (Component)MemberwiseClone();
            c.gameObject = go;
            if (c is MonoBehaviour mb) mb.ResetState();
            return c;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// In this stub this is a plain property: setting it does not call OnEnable or OnDisable as
        /// Unity does.
        /// </summary>
        public bool enabled { get; set; } = true;

        public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal void ResetState()
        {
            awoken = started = false;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineHost.StartCoroutine(this, routine);
        }

        public void Invoke(string methodName, float time)
        {
            EngineHost.invokes.Add(new EngineHost.PendingInvoke { owner = this, method = methodName, due = Time.time + time });
        }
    }

    public class ScriptableObject : Object { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped here; Unity keeps it in the attribute's header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisallowMultipleComponent : Attribute { }
}
