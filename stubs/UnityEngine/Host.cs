// Stand-in for Unity's engine (UnityEngine), not Unity: the host side (levels, assets, frames) and
// the engine's inner loop: scene registry, messages to scripts, coroutines, cloning, destroys and
// level loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>The host's side of the engine: what Unity's player does around the scripts.</summary>
    public static class Host
    {
        /// <summary>Text and texture names drawn by GUI/GUILayout in the last OnGUI pass.</summary>
        public static List<string> screenLines = new List<string>();
        /// <summary>Where GUI.DrawTexture drew each texture in the last OnGUI pass, in order.</summary>
        public static List<Rect> textureRects = new List<Rect>();
        /// <summary>Errors logged (Debug.LogError, exceptions thrown by scripts, SendMessage without receiver).</summary>
        public static List<string> errors = new List<string>();

        public static void Reset() { World.Reset(); }
        public static void AddLevel(string name, Action build) { World.levels.Add(new KeyValuePair<string, Action>(name, build)); }
        public static void AddAsset(string path, Object asset) { World.AddAsset(path, asset); }
        /// <summary>Builds a prefab with messages held (its scripts get no Awake) and registers it as an asset.</summary>
        public static GameObject AddPrefab(string path, Func<GameObject> build)
        {
            World.Hold();
            GameObject go;
            try { go = build(); } finally { World.Release(); }
            World.AddAsset(path, go);
            return go;
        }
        public static void Frame() { World.Frame(); }
        public static void Run(float seconds)
        {
            double end = World.time + seconds - 1e-6;
            while (World.time < end) World.Frame();
        }
        public static void Click(string text) { GUI.pendingClicks.Add(text); }
        public static void Later(Action a) { World.later.Add(a); }
        public static void Broadcast(string message, params object[] args)
        {
            if (args == null) args = new object[] { null };
            foreach (GameObject go in World.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour m = c as MonoBehaviour;
                    if (m == null || m.destroyed) continue;
                    World.Invoke(m, message, args);
                }
            }
        }
        public static GameObject Instantiate(Object original, Vector3 pos, Quaternion rot, Action<GameObject> beforeAwake)
        {
            Object o = World.Instantiate(original, pos, rot, beforeAwake);
            return o is Component ? ((Component)o).gameObject : (GameObject)o;
        }
    }

    internal sealed class ScriptType
    {
        internal MethodInfo awake, start, main, update, fixedUpdate, lateUpdate, onGUI, onEnable, onDisable, onDestroy;
        internal bool editMode;
        internal readonly Dictionary<string, MethodInfo[]> byName = new Dictionary<string, MethodInfo[]>();
        internal FieldInfo[] cloneFields;
        internal Type type;
    }

    internal static class World
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<KeyValuePair<string, Action>> levels = new List<KeyValuePair<string, Action>>();
        internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();
        internal static List<Action> later = new List<Action>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
        internal static int holdCount;
        internal static bool inFrame;
        internal static int pendingLoad = -1;
        internal static double time, fixedTime;
        internal static float deltaTime = 0.02f;
        /// <summary>
        /// Every frame advances time by exactly this step, unlike Unity's frames, whose length
        /// varies. Because the fixed step is equal, one FixedUpdate pass normally runs per frame.
        /// </summary>
        internal const float frameStep = 0.02f;
        internal const float fixedStep = 0.02f;
        internal static int frameCount;
        internal static int loadedLevel;
        internal static string loadedLevelName = "";
        static readonly Dictionary<Type, ScriptType> types = new Dictionary<Type, ScriptType>();

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
            objects.Clear(); levels.Clear(); assets.Clear(); later.Clear(); coroutines.Clear(); destroys.Clear();
            holdCount = 0; inFrame = false; pendingLoad = -1;
            time = 0; fixedTime = 0; deltaTime = frameStep; frameCount = 0;
            loadedLevel = 0; loadedLevelName = ""; firstLoadDone = false;
            Host.screenLines = new List<string>();
            Host.textureRects = new List<Rect>();
            Host.errors.Clear();
            Input.Reset(); GUI.Reset(); Screen.Reset(); Physics.Reset(); Debug.lines.Clear();
            Application.isPlaying = true;
            Random.Reset();
            RenderSettings.Reset();
        }

        internal static void Hold() { holdCount++; }
        internal static void Release() { holdCount--; }
        internal static bool Held { get { return holdCount > 0; } }

        // ---- scene registry ----
        internal static void Register(GameObject go)
        {
            go.inScene = true;
            objects.Add(go);
        }
        internal static void AddAsset(string path, Object asset)
        {
            assets[path] = asset;
            GameObject go = asset as GameObject;
            if (go == null && asset is Component) go = ((Component)asset).gameObject;
            if (go != null)
            {
                SetPrefab(go.transform, true);
                foreach (Transform t in go.transform.AllInHierarchy())
                    foreach (Component c in t.gameObjectRef.components) FillNulls(c);
            }
        }
        static void SetPrefab(Transform t, bool prefab)
        {
            foreach (Transform d in t.AllInHierarchy())
            {
                GameObject g = d.gameObjectRef;
                g.isPrefab = prefab;
                if (prefab && g.inScene) { g.inScene = false; objects.Remove(g); }
                if (!prefab && !g.inScene && !g.destroyed) { g.inScene = true; objects.Add(g); }
            }
        }
        internal static void ParentChanged(Transform t)
        {
            GameObject go = t.gameObjectRef;
            if (go == null) return;
            bool prefab = t.parentRef != null && t.parentRef.gameObjectRef.isPrefab;
            if (prefab != go.isPrefab) SetPrefab(t, prefab);
            if (!prefab && !Held && go.inScene && go.activeInHierarchy) AwakeHierarchy(go);
        }
        internal static bool TypeNamed(Type t, string name) { return t.Name == name || t.FullName == name; }

        internal static Object[] FindObjects(Type type, bool firstOnly)
        {
            List<Object> r = new List<Object>();
            foreach (GameObject go in objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) r.Add(go);
                else foreach (Component c in go.components)
                        if (!c.destroyed && type.IsInstanceOfType(c)) r.Add(c);
                if (firstOnly && r.Count > 0) break;
            }
            Type et = typeof(Object).IsAssignableFrom(type) ? type : typeof(Object);
            Array a = Array.CreateInstance(et, r.Count);
            for (int i = 0; i < r.Count; i++) a.SetValue(r[i], i);
            return (Object[])a;
        }
        internal static Component[] Collect(GameObject go, Type type, bool children, bool includeInactive)
        {
            List<Component> r = new List<Component>();
            if (!children)
            {
                foreach (Component c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) r.Add(c);
            }
            else
            {
                foreach (Transform t in go.transform.AllInHierarchy())
                {
                    if (t.destroyed) continue;
                    if (!includeInactive && !t.gameObjectRef.activeInHierarchy && !t.gameObjectRef.isPrefab) continue;
                    foreach (Component c in t.gameObjectRef.components) if (!c.destroyed && type.IsInstanceOfType(c)) r.Add(c);
                }
            }
            Type et = typeof(Component).IsAssignableFrom(type) ? type : typeof(Component);
            Array a = Array.CreateInstance(et, r.Count);
            for (int i = 0; i < r.Count; i++) a.SetValue(r[i], i);
            return (Component[])a;
        }
        internal static GameObject FindByName(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject go in objects)
                {
                    if (go.destroyed || go.transform.parentRef != null || go.name != parts[0] || !go.activeInHierarchy) continue;
                    Transform t = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
                    if (t != null && t.gameObjectRef.activeInHierarchy) return t.gameObjectRef;
                }
                return null;
            }
            foreach (GameObject go in objects)
                if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        // ---- components ----
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: cannot add " + type);
                return null;
            }
            if (type == typeof(Transform)) return go.transform;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectRef = go;
            if (Held) FillNulls(c);
            go.components.Add(c);
            MonoBehaviour m = c as MonoBehaviour;
            if (m != null && !Held && go.inScene && go.activeInHierarchy) Awake(m);
            return c;
        }

        internal static ScriptType Info(Type t)
        {
            ScriptType s;
            if (types.TryGetValue(t, out s)) return s;
            s = new ScriptType();
            s.type = t;
            s.editMode = t.IsDefined(typeof(ExecuteInEditMode), true);
            s.awake = Message(s, "Awake"); s.start = Message(s, "Start"); s.main = Message(s, "Main");
            s.update = Message(s, "Update"); s.fixedUpdate = Message(s, "FixedUpdate"); s.lateUpdate = Message(s, "LateUpdate");
            s.onGUI = Message(s, "OnGUI"); s.onEnable = Message(s, "OnEnable"); s.onDisable = Message(s, "OnDisable");
            s.onDestroy = Message(s, "OnDestroy");
            types[t] = s;
            return s;
        }
        static MethodInfo Message(ScriptType s, string name)
        {
            foreach (MethodInfo mi in Methods(s, name)) if (mi.GetParameters().Length == 0) return mi;
            return null;
        }
        /// <summary>Methods of that name on the script, most derived first; overridden ones left out.</summary>
        internal static MethodInfo[] Methods(ScriptType s, string name)
        {
            MethodInfo[] r;
            if (s.byName.TryGetValue(name, out r)) return r;
            List<MethodInfo> list = new List<MethodInfo>();
            List<string> sigs = new List<string>();
            for (Type t = s.type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    string sig = "";
                    foreach (ParameterInfo p in mi.GetParameters()) sig += p.ParameterType.FullName + ";";
                    if (sigs.Contains(sig)) continue;
                    sigs.Add(sig);
                    list.Add(mi);
                }
            }
            r = list.ToArray();
            s.byName[name] = r;
            return r;
        }

        static bool Accepts(Type pt, object a)
        {
            if (a == null) return !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null;
            if (pt.IsInstanceOfType(a)) return true;
            return pt.IsPrimitive && a is IConvertible && a.GetType().IsPrimitive;
        }
        static object[] Fit(MethodInfo mi, object[] args)
        {
            ParameterInfo[] ps = mi.GetParameters();
            if (ps.Length == 0) return new object[0];
            if (ps.Length != args.Length) return null;
            object[] r = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                if (!Accepts(pt, args[i])) return null;
                r[i] = args[i] != null && !pt.IsInstanceOfType(args[i]) ? Convert.ChangeType(args[i], pt) : args[i];
            }
            return r;
        }
        /// <summary>Calls the script's method of that name taking these arguments (or none); false when none fits.</summary>
        internal static bool Invoke(MonoBehaviour m, string name, object[] args)
        {
            MethodInfo[] ms = Methods(Info(m.GetType()), name);
            if (ms.Length == 0) return false;
            MethodInfo best = null; object[] fit = null;
            foreach (MethodInfo mi in ms)
            {
                if (mi.GetParameters().Length != args.Length) continue;
                fit = Fit(mi, args);
                if (fit != null) { best = mi; break; }
            }
            if (best == null)
                foreach (MethodInfo mi in ms)
                    if (mi.GetParameters().Length == 0) { best = mi; fit = new object[0]; break; }
            if (best == null) return false;
            Call(m, best, fit);
            return true;
        }
        static object CallRaw(MonoBehaviour m, MethodInfo mi, object[] args)
        {
            try { return mi.Invoke(m, args); }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e, m, mi.Name); }
            return null;
        }
        internal static void Call(MonoBehaviour m, MethodInfo mi, object[] args)
        {
            object r = CallRaw(m, mi, args);
            IEnumerator e = r as IEnumerator;
            if (e != null && !m.destroyed) StartCoroutine(m, e);
        }
        internal static void LogException(Exception e, MonoBehaviour m, string where)
        {
            string head = e.GetType().Name + ": " + e.Message;
            string at = m != null ? " (in " + m.GetType().Name + "." + where + " on '" + m.name + "')" : "";
            List<string> keep = new List<string>();
            foreach (string l in (e.StackTrace ?? "").Split('\n'))
                if (!l.Contains("System.Reflection.") && !l.Contains("InvokeStub_") && l.Trim().Length > 0) keep.Add(l.TrimEnd());
            string trace = string.Join("\n", keep);
            string line = head + at + "\n" + trace;
            Host.errors.Add(line);
            Console.WriteLine(line);
        }

        internal static bool SendMessage(GameObject go, string name, bool hasArg, object value, SendMessageOptions options)
        {
            bool any = false;
            object[] args = hasArg ? new[] { value } : new object[0];
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour m = c as MonoBehaviour;
                if (m == null || m.destroyed) continue;
                if (Invoke(m, name, args)) any = true;
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
            return any;
        }

        // ---- lifecycle ----
        static bool Allowed(MonoBehaviour m) { return Application.isPlaying || Info(m.GetType()).editMode; }
        internal static void Awake(MonoBehaviour m)
        {
            if (m.awoken || m.destroyed || !Allowed(m)) return;
            m.awoken = true;
            ScriptType s = Info(m.GetType());
            if (s.awake != null) Call(m, s.awake, new object[0]);
            if (m.enabledFlag && !m.destroyed && s.onEnable != null) Call(m, s.onEnable, new object[0]);
        }
        internal static void AwakeHierarchy(GameObject root)
        {
            foreach (Transform t in root.transform.AllInHierarchy())
            {
                GameObject go = t.gameObjectRef;
                if (go.destroyed || !go.inScene || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour) Awake((MonoBehaviour)c);
            }
        }
        internal static void SetActive(GameObject go, bool value)
        {
            bool was = go.activeInHierarchy;
            go.activeSelfFlag = value;
            bool now = go.activeInHierarchy;
            if (was == now || !go.inScene || Held) return;
            foreach (Transform t in go.transform.AllInHierarchy())
            {
                GameObject g = t.gameObjectRef;
                if (g.activeInHierarchy != now || g.destroyed) continue;
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour m = c as MonoBehaviour;
                    if (m == null || m.destroyed) continue;
                    if (now)
                    {
                        if (!m.awoken) Awake(m);
                        else if (m.enabledFlag) { MethodInfo mi = Info(m.GetType()).onEnable; if (mi != null) Call(m, mi, new object[0]); }
                    }
                    else
                    {
                        StopCoroutines(m);
                        if (m.awoken && m.enabledFlag) { MethodInfo mi = Info(m.GetType()).onDisable; if (mi != null) Call(m, mi, new object[0]); }
                    }
                }
            }
        }
        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour m = b as MonoBehaviour;
            if (m == null || !m.awoken || m.destroyed || m.gameObjectRef == null || !m.gameObjectRef.activeInHierarchy) return;
            ScriptType s = Info(m.GetType());
            MethodInfo mi = m.enabledFlag ? s.onEnable : s.onDisable;
            if (mi != null) Call(m, mi, new object[0]);
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj, float t)
        {
            destroys.Add(new KeyValuePair<Object, double>(obj, time + t));
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                Transform tr = go.transform;
                if (tr.parentRef != null) tr.parentRef.children.Remove(tr);
                foreach (Transform t in new List<Transform>(tr.AllInHierarchy()))
                {
                    GameObject g = t.gameObjectRef;
                    if (g.destroyed) continue;
                    foreach (Component c in g.components.ToArray()) DestroyComponent(c);
                    g.destroyed = true;
                    if (g.inScene) { objects.Remove(g); g.inScene = false; }
                }
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform) { DestroyNow(comp.gameObject); return; }
                DestroyComponent(comp);
                comp.gameObjectRef.components.Remove(comp);
                return;
            }
            obj.destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            MonoBehaviour m = c as MonoBehaviour;
            if (m != null)
            {
                StopCoroutines(m);
                ScriptType s = Info(m.GetType());
                if (m.awoken && m.enabledFlag && m.gameObjectRef.activeInHierarchy && s.onDisable != null) Call(m, s.onDisable, new object[0]);
                if (m.awoken && s.onDestroy != null) Call(m, s.onDestroy, new object[0]);
            }
            c.destroyed = true;
        }
        static void RunDestroys(bool all)
        {
            if (destroys.Count == 0) return;
            List<KeyValuePair<Object, double>> keep = new List<KeyValuePair<Object, double>>();
            List<Object> now = new List<Object>();
            foreach (KeyValuePair<Object, double> d in destroys)
            {
                if (d.Key.destroyed) continue;
                if (all || d.Value <= time + 1e-6) now.Add(d.Key); else keep.Add(d);
            }
            destroys = keep;
            foreach (Object o in now) DestroyNow(o);
        }

        // ---- cloning ----
        internal static Object Instantiate(Object original, Vector3? pos, Quaternion? rot, Action<GameObject> beforeAwake)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
                throw new ArgumentException("The thing you want to instantiate is null.");
            GameObject src = original as GameObject;
            Component srcComp = original as Component;
            if (srcComp != null) src = srcComp.gameObject;
            if (src == null)
            {
                // Any other asset is copied with MemberwiseClone. This is a shallow copy whose
                // reference fields still point at the source's objects, whereas Unity's
                // Instantiate makes a serialized deep copy.
                Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.id = NewId();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            Hold();
            GameObject clone;
            try
            {
                clone = CloneTree(src.transform, null, map, pairs);
                foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, map);
                clone.name = src.name + "(Clone)";
                Transform ct = clone.transform;
                ct.lpos = pos.HasValue ? pos.Value : src.transform.position;
                ct.lrot = rot.HasValue ? Quaternion.Norm(rot.Value) : src.transform.rotation;
                foreach (Transform t in ct.AllInHierarchy()) Register(t.gameObjectRef);
            }
            finally { Release(); }
            if (beforeAwake != null) beforeAwake(clone);
            if (!Held) AwakeHierarchy(clone);
            return srcComp != null ? map[srcComp] : clone;
        }
        static int NewId() { return new Object().id; }
        static GameObject CloneTree(Transform st, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject s = st.gameObjectRef;
            GameObject g = new GameObject(s.name, true);
            g.tag = s.tag; g.layer = s.layer; g.activeSelfFlag = s.activeSelfFlag;
            map[s] = g;
            foreach (Component c in s.components)
            {
                if (c.destroyed) continue;
                Component n;
                if (c is Transform)
                {
                    Transform nt = new Transform();
                    nt.lpos = st.lpos; nt.lrot = st.lrot; nt.lscale = st.lscale;
                    nt.gameObjectRef = g;
                    g.SetTransform(nt);
                    nt.parentRef = parent;
                    if (parent != null) parent.children.Add(nt);
                    n = nt;
                }
                else
                {
                    n = (Component)Activator.CreateInstance(c.GetType(), true);
                    n.gameObjectRef = g;
                    pairs.Add(new KeyValuePair<Component, Component>(c, n));
                }
                g.components.Add(n);
                map[c] = n;
            }
            foreach (Transform ch in st.children)
                if (!ch.destroyed) CloneTree(ch, g.transform, map, pairs);
            return g;
        }
        static FieldInfo[] CloneFields(Type type)
        {
            ScriptType s = Info(type);
            if (s.cloneFields != null) return s.cloneFields;
            List<FieldInfo> list = new List<FieldInfo>();
            // Built-in component types of this stub copy every field that is not readonly or
            // const, without the serialization checks applied to scripts below.
            bool builtIn = type.Assembly == typeof(Object).Assembly;
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsInitOnly) continue;
                    if (t == typeof(MonoBehaviour)) continue;
                    if (t == typeof(Behaviour)) { list.Add(f); continue; }
                    if (builtIn) { list.Add(f); continue; }
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!Serializable(f.FieldType, 0)) continue;
                    list.Add(f);
                }
            }
            s.cloneFields = list.ToArray();
            return s.cloneFields;
        }
        static bool UserType(Type t)
        {
            string a = t.Assembly.GetName().Name;
            return !(a == "System.Private.CoreLib" || a.StartsWith("System") || a == "mscorlib" || a == "netstandard");
        }
        static bool Serializable(Type t, int depth)
        {
            if (depth > 7) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], depth + 1);
            if (t.Assembly == typeof(Object).Assembly && (t.IsValueType || t == typeof(GUIStyle))) return true;
            if (UserType(t) && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType) return true;
            return false;
        }
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in CloneFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
            FillNulls(dst);
        }
        /// <summary>As Unity's serializer does for scene objects, prefabs and clones, a script's serialized
        /// arrays, lists, strings and serializable classes are never null: a null one becomes empty.
        /// (A script added at run time keeps its nulls, as in Unity.)</summary>
        static void FillNulls(Component c)
        {
            if (!(c is MonoBehaviour)) return;
            foreach (FieldInfo f in CloneFields(c.GetType()))
                if (f.DeclaringType != typeof(Behaviour) && f.DeclaringType != typeof(MonoBehaviour)) FillNull(c, f, 0);
        }
        static void FillNull(object target, FieldInfo f, int depth)
        {
            Type t = f.FieldType;
            if (t.IsValueType || typeof(Object).IsAssignableFrom(t)) return;
            object v = f.GetValue(target);
            if (v == null)
            {
                if (t == typeof(string)) v = "";
                else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                else if (depth < 7)
                {
                    try { v = Activator.CreateInstance(t, true); } catch (MissingMethodException) { v = RuntimeHelpers.GetUninitializedObject(t); }
                }
                if (v == null) return;
                f.SetValue(target, v);
            }
            if (!t.IsArray && !t.IsGenericType && t != typeof(string) && depth < 7)
                foreach (FieldInfo g in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (g.IsInitOnly || g.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!g.IsPublic && !g.IsDefined(typeof(SerializeField), false)) continue;
                    if (Serializable(g.FieldType, depth + 1)) FillNull(v, g, depth + 1);
                }
        }
        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            Object o = v as Object;
            if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            Type t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (t.IsArray)
            {
                Array a = (Array)v;
                Type et = t.GetElementType();
                if (et.IsValueType || et == typeof(string)) return a.Clone();
                Array n = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (v is IList && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) n.Add(CopyValue(e, map, depth + 1));
                return n;
            }
            if (UserType(t) && t.IsDefined(typeof(SerializableAttribute), false) && depth < 7)
            {
                object n;
                try { n = Activator.CreateInstance(t, true); } catch (MissingMethodException) { n = RuntimeHelpers.GetUninitializedObject(t); }
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!Serializable(f.FieldType, depth + 1)) continue;
                    f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
                }
                return n;
            }
            // A value reaching this point is shared with the source rather than copied, for
            // example a non-serializable reference field of a built-in component.
            return v;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner.destroyed || owner.gameObjectRef == null || !owner.gameObjectRef.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.owner = owner;
            c.stack.Push(routine);
            Step(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { LogException(e, c.owner, "coroutine"); c.done = true; return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; return; }
                    continue;
                }
                object y = top.Current;
                c.waitingFor = null; c.resumeTime = 0; c.resumeFrame = frameCount + 1;
                if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
                if (y is WaitForSeconds) c.resumeTime = time + ((WaitForSeconds)y).seconds;
                else if (y is Coroutine) c.waitingFor = (Coroutine)y;
                // Any other yielded value, null included, resumes after the next frame's Update.
                // Unity's special waits other than WaitForSeconds, such as waiting for the end of
                // the frame or for the next fixed update, get no timing of their own here.
                return;
            }
        }
        static void RunCoroutines()
        {
            if (coroutines.Count == 0) return;
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObjectRef.activeInHierarchy) { c.done = true; continue; }
                if (frameCount < c.resumeFrame || time + 1e-6 < c.resumeTime) continue;
                if (c.waitingFor != null && !c.waitingFor.done) continue;
                Step(c);
            }
            coroutines.RemoveAll(x => x.done);
        }
        internal static void StopCoroutines(MonoBehaviour m)
        {
            foreach (Coroutine c in coroutines) if (c.owner == m) c.done = true;
        }

        // ---- frames ----
        static void RunStarts()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour m = c as MonoBehaviour;
                    if (m == null || m.started || m.destroyed || !m.enabledFlag || !Allowed(m)) continue;
                    if (!m.awoken) { Awake(m); if (!m.enabledFlag || m.destroyed) continue; }
                    m.started = true;
                    ScriptType s = Info(m.GetType());
                    if (s.main != null) Call(m, s.main, new object[0]);
                    if (s.start != null && !m.destroyed) Call(m, s.start, new object[0]);
                }
            }
        }
        static void Phase(int which)
        {
            bool playing = Application.isPlaying;
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour m = c as MonoBehaviour;
                    if (m == null || !m.started || m.destroyed || !m.enabledFlag) continue;
                    ScriptType s = Info(m.GetType());
                    if (!playing && !s.editMode) continue;
                    MethodInfo mi = which == 0 ? s.fixedUpdate : which == 1 ? s.update : which == 2 ? s.lateUpdate : s.onGUI;
                    if (mi == null || !go.activeInHierarchy) continue;
                    if (which == 3) GUI.BeginScript();
                    Call(m, mi, new object[0]);
                }
            }
        }
        internal static void Frame()
        {
            // Frames do not nest, so calling Host.Frame from inside a script callback or a Later
            // action throws.
            if (inFrame) throw new InvalidOperationException("Host.Frame called inside a frame");
            inFrame = true;
            try
            {
                frameCount++;
                Debug.lines.Clear();
                time += frameStep;
                if (later.Count > 0)
                {
                    Action[] l = later.ToArray();
                    later.Clear();
                    foreach (Action a in l)
                    {
                        try { a(); } catch (Exception e) { LogException(e, null, "Later"); }
                    }
                }
                deltaTime = fixedStep;
                while (fixedTime + fixedStep <= time + 1e-6)
                {
                    fixedTime += fixedStep;
                    RunStarts();
                    Phase(0);
                    if (Application.isPlaying) Physics.Step(fixedStep);
                }
                deltaTime = frameStep;
                RunStarts();
                Phase(1);
                RunCoroutines();
                RunStarts();
                Phase(2);
                GUI.BeginPass();
                // OnGUI runs once per frame here, whereas Unity calls it several times a frame,
                // once per GUI event such as layout, repaint and input.
                Phase(3);
                GUI.EndPass();
                RunDestroys(false);
                Input.EndFrame();
            }
            finally { inFrame = false; }
            if (pendingLoad >= 0) { int l = pendingLoad; pendingLoad = -1; LoadNow(l); }
        }

        // ---- levels ----
        internal static void LoadLevel(int index)
        {
            if (index < 0 || index >= levels.Count)
            {
                Debug.LogError("Level '" + index + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (inFrame || Held) pendingLoad = index;
            else LoadNow(index);
        }
        internal static void LoadLevel(string name)
        {
            for (int i = 0; i < levels.Count; i++)
                if (levels[i].Key == name) { LoadLevel(i); return; }
            Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
        }
        static void LoadNow(int index)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || go.transform.parentRef != null) continue;
                if (!go.keepOnLoad) DestroyNow(go);
            }
            RunDestroys(false);
            destroys.RemoveAll(d => d.Key.destroyed);
            loadedLevel = index;
            loadedLevelName = levels[index].Key;
            Hold();
            try { levels[index].Value(); }
            catch (Exception e) { LogException(e, null, "level builder " + levels[index].Key); }
            finally { Release(); }
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour) Awake((MonoBehaviour)c);
            }
            // As in Unity, the first level (the one the player starts with) gets no OnLevelWasLoaded.
            if (firstLoadDone) Host.Broadcast("OnLevelWasLoaded", index);
            firstLoadDone = true;
        }
        static bool firstLoadDone;
    }
}
