// Stand-in for Unity's engine (UnityEngine), not Unity: plain physics. Rigidbodies integrate forces,
// gravity and drag; colliders are axis-aligned boxes; raycasts, trigger and collision messages,
// static push-out and ray-based wheel colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's ForceMode also has VelocityChange, which is absent here, though AddForce and
    /// AddTorque treat any other value as a direct change of velocity.
    /// </summary>
    public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }
    /// <summary>
    /// Unity also has ContinuousDynamic and ContinuousSpeculative; the collisionDetectionMode field
    /// is never read here, and every body instead gets its box swept over its last move.
    /// </summary>
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1 }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public override string ToString() { return "Center: " + center + ", Extents: " + extents; }
    }

    public struct RaycastHit
    {
        Vector3 _point, _normal;
        float _distance;
        Collider _collider;
        internal RaycastHit(Vector3 p, Vector3 n, float d, Collider c) { _point = p; _normal = n; _distance = d; _collider = c; }
        public Vector3 point { get { return _point; } set { _point = value; } }
        public Vector3 normal { get { return _normal; } set { _normal = value; } }
        public float distance { get { return _distance; } set { _distance = value; } }
        public Collider collider { get { return _collider; } }
        public Transform transform
        {
            get
            {
                if (_collider == null) return null;
                Rigidbody rb = _collider.attachedRigidbody;
                return rb != null ? rb.transform : _collider.transform;
            }
        }
    }

    public struct ContactPoint
    {
        internal Vector3 p, n;
        public Vector3 point { get { return p; } }
        public Vector3 normal { get { return n; } }
    }

    public class Collision
    {
        internal Collider other;
        internal Vector3 relVel;
        internal ContactPoint[] contactList;
        public Vector3 relativeVelocity { get { return relVel; } }
        public Rigidbody rigidbody { get { return other.attachedRigidbody; } }
        public GameObject gameObject { get { Rigidbody rb = rigidbody; return rb != null ? rb.gameObject : other.gameObject; } }
        public ContactPoint[] contacts { get { return contactList; } }
    }

    public class Collider : Component
    {
        internal bool enabledFlag = true;
        public bool enabled { get { return enabledFlag; } set { enabledFlag = value; } }
        public bool isTrigger;
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentRef)
                {
                    Rigidbody rb = t.gameObjectRef.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }
        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
        internal virtual Vector3 LocalSize { get { return Vector3.one; } }
        /// <summary>
        /// Every collider here, whether box, sphere or wheel, collides as this world-space
        /// axis-aligned box, so a rotated box grows to enclose its corners; Unity collides each
        /// shape as it is, in its own orientation.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                // The axis-aligned box around the (scaled, rotated) collider box.
                Transform t = transform;
                Vector3 s = Vector3.Scale(LocalSize, t.lossyScale);
                Quaternion q = t.rotation;
                Vector3 ax = q * new Vector3(s.x, 0, 0), ay = q * new Vector3(0, s.y, 0), az = q * new Vector3(0, 0, s.z);
                Vector3 size = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(t.TransformPoint(LocalCenter), size);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalSize { get { return size; } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        internal override Vector3 LocalCenter { get { return center; } }
        /// <summary>
        /// A sphere is a cube of side 2 × radius in this stub, for rays and overlaps alike, whereas
        /// Unity treats it as a true sphere.
        /// </summary>
        internal override Vector3 LocalSize { get { return Vector3.one * radius * 2f; } }
    }

    /// <summary>
    /// Unity's JointSpring also has damper and targetPosition; only the spring rate exists here, so
    /// the suspension has no damping.
    /// </summary>
    public struct JointSpring
    {
        public float spring;
    }

    /// <summary>
    /// This is empty in this stub, unlike Unity's, which holds the slip and stiffness values of the
    /// tyre friction curve; nothing here reads it.
    /// </summary>
    public struct WheelFrictionCurve { }

    public struct WheelHit
    {
        public Vector3 point, normal;
        public float force;
    }

    /// <summary>A wheel: grounded by a downward ray of suspensionDistance + radius; takes no part in overlaps.</summary>
    public class WheelCollider : Collider
    {
        /// <summary>
        /// Unity's WheelCollider also has motorTorque, brakeTorque and steerAngle, and it pushes
        /// suspension and tyre forces into its Rigidbody. Here the wheel only reports ground hits
        /// through GetGroundHit and isGrounded, and its mass and friction fields are not read.
        /// </summary>
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float suspensionDistance = 0.3f;
        public JointSpring suspensionSpring = new JointSpring { spring = 35000f };
        public WheelFrictionCurve forwardFriction;
        public WheelFrictionCurve sidewaysFriction;
        public float mass = 1f;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalSize { get { return new Vector3(0.2f, radius * 2f, radius * 2f); } }

        public bool isGrounded { get { WheelHit h; return GetGroundHit(out h); } }
        public bool GetGroundHit(out WheelHit hit)
        {
            hit = new WheelHit();
            if (!enabledFlag || gameObject == null || !gameObject.activeInHierarchy) return false;
            Vector3 origin = transform.TransformPoint(center);
            Vector3 down = -transform.up;
            float reach = suspensionDistance + radius;
            Rigidbody own = attachedRigidbody;
            RaycastHit best = new RaycastHit();
            bool found = false;
            foreach (RaycastHit h in Physics.Cast(origin, down, reach, Physics.DefaultRaycastLayers, true))
            {
                if (h.collider.isTrigger) continue;
                if (own != null && h.collider.attachedRigidbody == own) continue;
                if (!found || h.distance < best.distance) { best = h; found = true; }
            }
            if (!found) return false;
            hit.point = best.point;
            hit.normal = best.normal;
            hit.force = Math.Max(0f, reach - best.distance) * suspensionSpring.spring;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity = Vector3.zero;
        public Vector3 angularVelocity = Vector3.zero;
        public float mass = 1f;
        public float drag = 0f;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public bool freezeRotation;
        public float maxAngularVelocity = 7f;
        public CollisionDetectionMode collisionDetectionMode;
        /// <summary>
        /// The centre of mass defaults to the local origin and stays there unless set, whereas
        /// Unity computes it from the attached colliders.
        /// </summary>
        internal Vector3 com = Vector3.zero;
        internal bool customTensor;
        internal Vector3 tensor = Vector3.one;
        internal Vector3 forceAcc, dvAcc, torqueAcc, dwAcc;
        internal Vector3 lastMove;

        public Vector3 centerOfMass { get { return com; } set { com = value; } }
        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(com); } }
        public Vector3 inertiaTensor { get { return customTensor ? tensor : ComputeTensor(); } set { tensor = value; customTensor = true; } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 f) { AddForce(f, ForceMode.Force); }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }
        public void AddForce(Vector3 f, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: forceAcc += f / SafeMass; break;
                case ForceMode.Acceleration: forceAcc += f; break;
                case ForceMode.Impulse: dvAcc += f / SafeMass; break;
                default: dvAcc += f; break;
            }
        }
        public void AddTorque(Vector3 t, ForceMode mode)
        {
            // Torque in world space; the inertia tensor is diagonal in local space.
            Vector3 local = transform.InverseTransformDirection(t);
            Vector3 I = inertiaTensor;
            Vector3 acc = new Vector3(local.x / Safe(I.x), local.y / Safe(I.y), local.z / Safe(I.z));
            Vector3 w = transform.TransformDirection(acc);
            switch (mode)
            {
                case ForceMode.Force: torqueAcc += w; break;
                case ForceMode.Acceleration: torqueAcc += t; break;
                case ForceMode.Impulse: dwAcc += w; break;
                default: dwAcc += t; break;
            }
        }
        public void AddRelativeTorque(Vector3 t) { AddTorque(transform.TransformDirection(t), ForceMode.Force); }
        public Vector3 GetPointVelocity(Vector3 worldPoint) { return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass); }
        public void SetMaxAngularVelocity(float a) { maxAngularVelocity = a; }
        float SafeMass { get { return mass > 1e-7f ? mass : 1e-7f; } }
        static float Safe(float f) { return Math.Abs(f) > 1e-7f ? f : 1e-7f; }
        /// <summary>
        /// The tensor is that of a solid box as big as the largest world-space collider bounds on
        /// each axis, or mass on every axis when there is no collider. Unity derives it from the
        /// actual collider shapes in the body's own frame.
        /// </summary>
        Vector3 ComputeTensor()
        {
            Vector3 size = Vector3.zero;
            bool any = false;
            foreach (Component c in gameObject.GetComponentsInChildren(typeof(Collider)))
            {
                Collider col = (Collider)c;
                if (col is WheelCollider || col.isTrigger) continue;
                Bounds b = col.bounds;
                size = any ? Vector3.Max(size, b.size) : b.size;
                any = true;
            }
            if (!any) return Vector3.one * mass;
            float m = mass / 12f;
            return new Vector3(m * (size.y * size.y + size.z * size.z), m * (size.x * size.x + size.z * size.z), m * (size.x * size.x + size.y * size.y));
        }

        internal void Integrate(float dt)
        {
            lastMove = Vector3.zero;
            if (isKinematic) { ClearAcc(); return; }
            Vector3 v = velocity + forceAcc * dt + dvAcc;
            if (useGravity) v += Physics.gravity * dt;
            v *= Mathf.Clamp01(1f - drag * dt);
            Vector3 w = angularVelocity + torqueAcc * dt + dwAcc;
            w *= Mathf.Clamp01(1f - angularDrag * dt);
            if (freezeRotation) w = Vector3.zero;
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
            velocity = v; angularVelocity = w;
            ClearAcc();
            Transform t = transform;
            t.position = t.position + v * dt;
            lastMove = v * dt;
            float ang = w.magnitude * dt * Mathf.Rad2Deg;
            if (ang > 1e-6f)
            {
                // Rotate about the centre of mass.
                Vector3 c = worldCenterOfMass;
                Quaternion q = Quaternion.AngleAxis(ang, w);
                t.rotation = q * t.rotation;
                t.position = t.position + (c - worldCenterOfMass);
            }
        }
        void ClearAcc() { forceAcc = Vector3.zero; dvAcc = Vector3.zero; torqueAcc = Vector3.zero; dwAcc = Vector3.zero; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static readonly HashSet<long> ignored = new HashSet<long>();
        static Dictionary<long, Pair> contacts = new Dictionary<long, Pair>();
        const float Skin = 0.02f;

        sealed class Pair { internal Collider a, b; internal bool trigger; }
        // min/max: the box now; smin/smax: swept over the last step's move, so fast bodies do not tunnel.
        sealed class Entry { internal Collider c; internal Rigidbody rb; internal Vector3 min, max, smin, smax; }

        internal static void Reset() { ignored.Clear(); contacts.Clear(); gravity = new Vector3(0, -9.81f, 0); }
        static long Key(Collider a, Collider b)
        {
            int x = Math.Min(a.id, b.id), y = Math.Max(a.id, b.id);
            return ((long)x << 32) | (uint)y;
        }
        public static void IgnoreCollision(Collider a, Collider b) { IgnoreCollision(a, b, true); }
        public static void IgnoreCollision(Collider a, Collider b, bool ignore)
        {
            if (a == null || b == null) { Debug.LogError("IgnoreCollision: collider is null"); return; }
            if (ignore) ignored.Add(Key(a, b)); else ignored.Remove(Key(a, b));
        }

        static List<Entry> Gather(bool forOverlap)
        {
            List<Entry> r = new List<Entry>();
            foreach (GameObject go in World.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    Collider col = c as Collider;
                    if (col == null || col.destroyed || !col.enabledFlag || col is WheelCollider) continue;
                    Entry e = new Entry { c = col, rb = col.attachedRigidbody };
                    if (forOverlap && e.rb != null && !e.rb.detectCollisions) continue;
                    Bounds b = col.bounds;
                    e.min = b.min; e.max = b.max;
                    e.smin = e.min; e.smax = e.max;
                    if (forOverlap && e.rb != null)
                    {
                        e.smin = Vector3.Min(e.min, e.min - e.rb.lastMove);
                        e.smax = Vector3.Max(e.max, e.max - e.rb.lastMove);
                    }
                    r.Add(e);
                }
            }
            return r;
        }

        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float dist, out Vector3 normal)
        {
            dist = 0f; normal = Vector3.zero;
            if (o.x > min.x && o.x < max.x && o.y > min.y && o.y < max.y && o.z > min.z && o.z < max.z) return false;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i], lo = min[i], hi = max[i];
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                float s = -1f;
                if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmax < 0f || tmin < 0f) return false;
            dist = tmin;
            normal = Vector3.zero; normal[axis] = sign;
            return true;
        }

        internal static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, maxDistance, layerMask, false);
        }
        /// <summary>Hits sorted by distance; with insideHits a ray starting inside a box hits it at distance 0
        /// (used by wheels: a wheel centre sunk into the ground is fully compressed).</summary>
        internal static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, bool insideHits)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            if (d.sqrMagnitude < 1e-12f) return hits;
            foreach (Entry e in Gather(false))
            {
                if ((layerMask & (1 << (e.c.gameObject.layer & 31))) == 0) continue;
                float dist; Vector3 n;
                if (RayBox(origin, d, e.min, e.max, out dist, out n) && dist <= maxDistance)
                    hits.Add(new RaycastHit(origin + d * dist, n, dist, e.c));
                else if (insideHits && origin.x > e.min.x && origin.x < e.max.x && origin.y > e.min.y && origin.y < e.max.y && origin.z > e.min.z && origin.z < e.max.z)
                {
                    // The exit face against the ray is the surface the wheel sinks into.
                    Vector3 face = origin; int axis = 0; float best = float.MaxValue;
                    for (int i = 0; i < 3; i++)
                    {
                        if (Math.Abs(d[i]) < 1e-6f) continue;
                        float t = d[i] < 0 ? (e.max[i] - origin[i]) / -d[i] : (origin[i] - e.min[i]) / d[i];
                        if (t < best) { best = t; axis = i; }
                    }
                    face[axis] = d[axis] < 0 ? e.max[axis] : e.min[axis];
                    Vector3 fn = Vector3.zero; fn[axis] = d[axis] < 0 ? 1f : -1f;
                    hits.Add(new RaycastHit(face, fn, 0f, e.c));
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance) { return Raycast(origin, direction, out hit, distance, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask)
        {
            List<RaycastHit> l = Cast(origin, direction, distance, layerMask);
            hit = l.Count > 0 ? l[0] : new RaycastHit();
            return l.Count > 0;
        }
        public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask) { return Raycast(ray.origin, ray.direction, out hit, distance, layerMask); }
        /// <summary>
        /// Hits come back sorted nearest first here, while Unity's RaycastAll gives them in no
        /// guaranteed order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray) { return Cast(ray.origin, ray.direction, Mathf.Infinity, DefaultRaycastLayers).ToArray(); }
        sealed class Event { internal GameObject[] to; internal string msg; internal object arg; }

        /// <summary>One physics step: integrate bodies, then overlaps, push-out and contact messages.</summary>
        internal static void Step(float dt)
        {
            List<Rigidbody> bodies = new List<Rigidbody>();
            foreach (GameObject go in World.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (c is Rigidbody && !c.destroyed) bodies.Add((Rigidbody)c);
            }
            foreach (Rigidbody rb in bodies) rb.Integrate(dt);

            List<Entry> es = Gather(true);
            Dictionary<long, Pair> now = new Dictionary<long, Pair>();
            List<Event> events = new List<Event>();
            for (int i = 0; i < es.Count; i++)
            {
                for (int j = i + 1; j < es.Count; j++)
                {
                    Entry a = es[i], b = es[j];
                    if (a.rb == null && b.rb == null) continue;
                    if (a.rb != null && a.rb == b.rb) continue;
                    if (a.smax.x < b.smin.x - Skin || b.smax.x < a.smin.x - Skin || a.smax.y < b.smin.y - Skin || b.smax.y < a.smin.y - Skin || a.smax.z < b.smin.z - Skin || b.smax.z < a.smin.z - Skin) continue;
                    long key = Key(a.c, b.c);
                    if (ignored.Contains(key)) continue;
                    bool trigger = a.c.isTrigger || b.c.isTrigger;
                    if (trigger && (a.smax.x < b.smin.x || b.smax.x < a.smin.x || a.smax.y < b.smin.y || b.smax.y < a.smin.y || a.smax.z < b.smin.z || b.smax.z < a.smin.z)) continue;
                    bool aDyn = a.rb != null && !a.rb.isKinematic, bDyn = b.rb != null && !b.rb.isKinematic;
                    if (!trigger && !aDyn && !bDyn) continue;
                    Pair p = new Pair { a = a.c, b = b.c, trigger = trigger };
                    now[key] = p;
                    bool isNew = !contacts.ContainsKey(key);
                    // Only Enter and Exit messages are sent for triggers and collisions here;
                    // Unity also sends OnTriggerStay and OnCollisionStay each step while a pair
                    // keeps touching.
                    if (trigger)
                    {
                        if (isNew)
                        {
                            events.Add(new Event { to = Receivers(a), msg = "OnTriggerEnter", arg = b.c });
                            events.Add(new Event { to = Receivers(b), msg = "OnTriggerEnter", arg = a.c });
                        }
                        continue;
                    }
                    // Contact normal along the axis of least overlap, pointing from b to a.
                    Vector3 n; float depth;
                    LeastOverlap(a, b, out n, out depth);
                    Vector3 va = a.rb != null ? a.rb.velocity : Vector3.zero, vb = b.rb != null ? b.rb.velocity : Vector3.zero;
                    Vector3 cmin = Vector3.Max(a.min, b.min), cmax = Vector3.Min(a.max, b.max);
                    Vector3 point = (cmin + cmax) * 0.5f;
                    // Only a dynamic body meeting a static or kinematic one is pushed out. Two
                    // dynamic bodies pass into each other with no response here, whereas Unity
                    // resolves contacts between them.
                    if (aDyn && !bDyn) PushOut(a, n, depth, es);
                    else if (bDyn && !aDyn) PushOut(b, -n, depth, es);
                    if (isNew)
                    {
                        events.Add(new Event { to = Receivers(a), msg = "OnCollisionEnter", arg = MakeCollision(b.c, vb - va, point, n) });
                        events.Add(new Event { to = Receivers(b), msg = "OnCollisionEnter", arg = MakeCollision(a.c, va - vb, point, -n) });
                    }
                }
            }
            foreach (KeyValuePair<long, Pair> kv in contacts)
            {
                if (now.ContainsKey(kv.Key)) continue;
                Pair p = kv.Value;
                if (p.a.destroyed || p.b.destroyed || !p.a.enabledFlag || !p.b.enabledFlag) continue;
                if (!p.a.gameObject.activeInHierarchy || !p.b.gameObject.activeInHierarchy) continue;
                string msg = p.trigger ? "OnTriggerExit" : "OnCollisionExit";
                Entry ea = new Entry { c = p.a, rb = p.a.attachedRigidbody }, eb = new Entry { c = p.b, rb = p.b.attachedRigidbody };
                if (p.trigger)
                {
                    events.Add(new Event { to = Receivers(ea), msg = msg, arg = p.b });
                    events.Add(new Event { to = Receivers(eb), msg = msg, arg = p.a });
                }
                else
                {
                    events.Add(new Event { to = Receivers(ea), msg = msg, arg = MakeCollision(p.b, Vector3.zero, p.a.transform.position, Vector3.up) });
                    events.Add(new Event { to = Receivers(eb), msg = msg, arg = MakeCollision(p.a, Vector3.zero, p.b.transform.position, Vector3.up) });
                }
            }
            contacts = now;
            foreach (Event e in events)
                foreach (GameObject go in e.to)
                    if (!go.destroyed && go.activeInHierarchy)
                        World.SendMessage(go, e.msg, true, e.arg, SendMessageOptions.DontRequireReceiver);
        }
        static GameObject[] Receivers(Entry e)
        {
            GameObject g = e.c.gameObject;
            if (e.rb != null && e.rb.gameObject != g) return new[] { g, e.rb.gameObject };
            return new[] { g };
        }
        static Collision MakeCollision(Collider other, Vector3 relVel, Vector3 point, Vector3 normal)
        {
            return new Collision
            {
                other = other,
                relVel = relVel,
                contactList = new[] { new ContactPoint { p = point, n = normal } }
            };
        }
        // The contact normal (from b to a) along the axis of least overlap, preferring the axes on
        // which the boxes were still apart before this step's move (where they first touched).
        static void LeastOverlap(Entry a, Entry b, out Vector3 normal, out float depth)
        {
            depth = float.MaxValue; normal = Vector3.up;
            Vector3 ca = (a.min + a.max) * 0.5f, cb = (b.min + b.max) * 0.5f;
            Vector3 rel = (a.rb != null ? a.rb.lastMove : Vector3.zero) - (b.rb != null ? b.rb.lastMove : Vector3.zero);
            bool anyApart = false;
            bool[] apart = new bool[3];
            for (int i = 0; i < 3; i++)
            {
                float pmin = a.min[i] - rel[i], pmax = a.max[i] - rel[i];
                apart[i] = pmax <= b.min[i] || pmin >= b.max[i];
                anyApart |= apart[i];
            }
            for (int i = 0; i < 3; i++)
            {
                if (anyApart && !apart[i]) continue;
                // Pointing the way a came from when it moved in along this axis, else away from b's centre.
                float side = anyApart && Math.Abs(rel[i]) > 1e-6f ? -Math.Sign(rel[i]) : (ca[i] >= cb[i] ? 1f : -1f);
                float o = side > 0 ? b.max[i] - a.min[i] : a.max[i] - b.min[i];
                if (o < depth)
                {
                    depth = o;
                    normal = Vector3.zero;
                    normal[i] = side;
                }
            }
        }
        static void PushOut(Entry e, Vector3 n, float depth, List<Entry> all)
        {
            if (depth > 0f)
            {
                Vector3 delta = n * depth;
                Transform t = e.rb.transform;
                t.position = t.position + delta;
                foreach (Entry o in all) if (o.rb == e.rb) { o.min += delta; o.max += delta; o.smin += delta; o.smax += delta; }
            }
            // Only the velocity into the surface is removed, so no bounce or friction is applied,
            // unlike Unity, which applies friction and bounciness from physic materials.
            float vn = Vector3.Dot(e.rb.velocity, n);
            if (vn < 0f) e.rb.velocity = e.rb.velocity - n * vn;
        }
    }

    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Only these built-in names resolve, and any user-defined layer name gives -1 here,
        /// whereas Unity also looks up the layers named in the project's settings.
        /// </summary>
        public static int NameToLayer(string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            for (int i = 0; i < builtIn.Length; i++) if (builtIn[i] == name) return i;
            return -1;
        }
    }
}
