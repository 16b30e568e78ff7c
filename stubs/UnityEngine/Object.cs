// Stand-in for Unity's engine (UnityEngine), not Unity: Object, GameObject, Component, Behaviour,
// MonoBehaviour, the script attributes and the yield instructions. Objects compare equal to null
// once destroyed, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        internal int id = nextId++;
        internal bool destroyed;
        string _name = "";

        public virtual string name { get { return _name; } set { _name = value ?? ""; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && destroyed); }
        public override int GetHashCode() { return id; }
        public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) World.QueueDestroy(obj, t); }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go == null && obj is Component) go = ((Component)obj).gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return World.Instantiate(original, position, rotation, null);
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)World.Instantiate(original, null, null, null); }
        public static Object FindObjectOfType(Type type)
        {
            Object[] all = World.FindObjects(type, true);
            return all.Length > 0 ? all[0] : null;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type) { return World.FindObjects(type, false); }
        public static T[] FindObjectsOfType<T>() where T : Object { return (T[])World.FindObjects(typeof(T), false); }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
    /// <summary>
    /// Only three of Unity's primitive kinds exist here; Unity's PrimitiveType also has Capsule,
    /// Cylinder and Quad.
    /// </summary>
    public enum PrimitiveType { Sphere = 0, Cube = 3, Plane = 4 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool keepOnLoad;
        internal bool isPrefab;
        internal bool inScene;
        Transform _transform;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] comps)
        {
            this.name = name;
            _transform = new Transform();
            _transform.gameObjectRef = this;
            components.Add(_transform);
            World.Register(this);
            foreach (Type t in comps) AddComponent(t);
        }
        internal GameObject(string name, bool bare)
        {
            this.name = name;
        }
        internal void SetTransform(Transform t) { _transform = t; }

        public Transform transform { get { return _transform; } }
        public string tag { get { return _tag; } set { _tag = value ?? "Untagged"; } }
        public int layer { get; set; }
        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t.parentRef)
                    if (!t.gameObjectRef.activeSelfFlag) return false;
                return true;
            }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            World.SetActive(this, value);
        }

        public Component AddComponent(Type type) { return World.AddComponent(this, type); }
        public T AddComponent<T>() where T : Component { return (T)World.AddComponent(this, typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components) if (!c.destroyed && c is T) return c as T;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (!c.destroyed && World.TypeNamed(c.GetType(), type)) return c;
            return null;
        }
        public T[] GetComponents<T>() where T : Component { return (T[])World.Collect(this, typeof(T), false, true); }
        public Component GetComponentInChildren(Type type)
        {
            Component[] a = World.Collect(this, type, true, false);
            return a.Length > 0 ? a[0] : null;
        }
        public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }
        public Component[] GetComponentsInChildren(Type type) { return World.Collect(this, type, true, false); }
        public T[] GetComponentsInChildren<T>() where T : Component { return (T[])World.Collect(this, typeof(T), true, false); }

        public void SendMessage(string methodName) { World.SendMessage(this, methodName, false, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { World.SendMessage(this, methodName, true, value, SendMessageOptions.RequireReceiver); }

        public static GameObject Find(string name) { return World.FindByName(name); }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined just gives null in this stub, unlike Unity, which throws
            // for an undefined tag.
            foreach (GameObject go in World.objects)
                if (!go.destroyed && go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // Likewise an undefined tag gives an empty array here, where Unity throws.
            List<GameObject> r = new List<GameObject>();
            foreach (GameObject go in World.objects)
                if (!go.destroyed && go.tag == tag && go.activeInHierarchy) r.Add(go);
            return r.ToArray();
        }
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            World.Hold();
            try
            {
                go.AddComponent<MeshFilter>().mesh = new Mesh() { name = type.ToString() };
                go.AddComponent<MeshRenderer>();
                // A plane gets a flat 10 by 10 BoxCollider of zero height here, while Unity gives
                // a plane primitive a MeshCollider.
                if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
                else if (type == PrimitiveType.Plane) go.AddComponent<BoxCollider>().size = new Vector3(10, 0, 10);
                else go.AddComponent<BoxCollider>();
            }
            finally { World.Release(); }
            return go;
        }

        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
    }

    public class Component : Object
    {
        internal GameObject gameObjectRef;

        public GameObject gameObject { get { return gameObjectRef; } }
        public Transform transform { get { return gameObjectRef == null ? null : gameObjectRef.transform; } }
        public override string name { get { return gameObjectRef == null ? base.name : gameObjectRef.name; } set { if (gameObjectRef != null) gameObjectRef.name = value; else base.name = value; } }
        public string tag { get { return gameObjectRef.tag; } set { gameObjectRef.tag = value; } }

        public Component GetComponent(Type type) { return gameObjectRef.GetComponent(type); }
        public T GetComponent<T>() where T : class { return gameObjectRef.GetComponent<T>(); }
        public Component GetComponent(string type) { return gameObjectRef.GetComponent(type); }
        public T[] GetComponents<T>() where T : Component { return gameObjectRef.GetComponents<T>(); }
        public Component GetComponentInChildren(Type type) { return gameObjectRef.GetComponentInChildren(type); }
        public T GetComponentInChildren<T>() where T : Component { return gameObjectRef.GetComponentInChildren<T>(); }
        public Component[] GetComponentsInChildren(Type type) { return gameObjectRef.GetComponentsInChildren(type); }
        public T[] GetComponentsInChildren<T>() where T : Component { return gameObjectRef.GetComponentsInChildren<T>(); }

        public void SendMessage(string methodName) { gameObjectRef.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { gameObjectRef.SendMessage(methodName, value); }

        public Rigidbody rigidbody { get { return gameObjectRef.rigidbody; } }
        public Collider collider { get { return gameObjectRef.collider; } }
        public Renderer renderer { get { return gameObjectRef.renderer; } }
        public Light light { get { return gameObjectRef.light; } }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                World.EnabledChanged(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return World.StartCoroutine(this, routine); }
        public Coroutine StartCoroutine_Auto(IEnumerator routine) { return World.StartCoroutine(this, routine); }
    }

    // Attributes the scripts carry.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RPC : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
    /// <summary>
    /// Unity's RequireComponent takes up to three types, in m_Type0 to m_Type2; this one holds a
    /// single type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type t) { m_Type0 = t; }
    }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    // Yield instructions for coroutines.
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int resumeFrame;
        internal double resumeTime;
        internal Coroutine waitingFor;
    }
}
