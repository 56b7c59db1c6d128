// Stand-in for UnityEngine physics (Physics, Ray, RaycastHit, Collision, ContactPoint), written for
// this project; not Unity's code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Plain physics over the world boxes of colliders: ray and sphere queries, trigger enter/exit,
    /// and falling bodies that stop on what they land on.
    /// </summary>
    public static class Physics
    {
        private const float Gravity = -9.81f;
        /// <summary>Overlaps shallower than this do not count; gaps narrower than it still touch.</summary>
        private const float Epsilon = 1e-4f;
        private const int IgnoreRaycastLayer = 2;
        private static HashSet<(Collider, Collider)> _triggerPairs = new HashSet<(Collider, Collider)>();

        /// <summary>A collider in the physics world this frame, with its body and world box.</summary>
        private sealed class Entry
        {
            internal Collider Collider;
            internal Rigidbody Body;
            internal Box Box;
        }

        /// <summary>
        /// The nearest collider box that the ray enters (not one it starts inside); as with Unity's
        /// default layer mask, objects on the "Ignore Raycast" layer are left out.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            bool found = false;
            foreach (var entry in Entries())
            {
                if (entry.Collider.gameObject.layer != IgnoreRaycastLayer && entry.Box.Raycast(ray, out float distance, out var normal) && (!found || distance < hitInfo.distance))
                {
                    hitInfo = new RaycastHit(ray.origin + ray.direction * distance, normal, distance, entry.Collider);
                    found = true;
                }
            }
            return found;
        }

        /// <summary>Every collider whose box is within radius of the position.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Entries().Where(e => e.Box.SqrDistance(position) <= radius * radius).Select(e => e.Collider).ToArray();
        }

        /// <summary>Does nothing: collision shapes here are the colliders' boxes, so there is no mesh to bake.</summary>
        public static void BakeMesh(int meshID, bool convex)
        {
        }

        /// <summary>One physics step, run by the player loop before Update.</summary>
        internal static void Simulate(float deltaTime)
        {
            var entries = Entries();
            var solid = entries.Where(e => !e.Collider.isTrigger).ToList();
            var bodies = solid.Where(e => e.Body != null).ToLookup(e => e.Body);
            foreach (var body in PlayerLoop.ActiveComponents().OfType<Rigidbody>().ToList())
            {
                if (!body.isKinematic && body != null)
                {
                    Step(body, bodies[body].ToList(), solid, deltaTime);
                }
            }
            UpdateTriggers(entries);
        }

        private static List<Entry> Entries()
        {
            var entries = new List<Entry>();
            foreach (var collider in PlayerLoop.ActiveComponents().OfType<Collider>())
            {
                if (collider.enabled && collider.TryGetWorldBox(out var box))
                {
                    entries.Add(new Entry { Collider = collider, Body = collider.attachedRigidbody, Box = box });
                }
            }
            return entries;
        }

        /// <summary>
        /// Moves a body by its velocity under gravity. A collider of the body that comes to overlap
        /// another solid collider in this step (overlaps it had already are ignored) backs the body out
        /// to the touching point, stops it and sends OnCollisionEnter to both sides.
        /// </summary>
        private static void Step(Rigidbody body, List<Entry> own, List<Entry> solid, float deltaTime)
        {
            if (body.Resting)
            {
                if (body.velocity == Vector3.zero && own.Any(o => solid.Any(e => e.Body != body && o.Box.Overlaps(e.Box, Epsilon) && o.Box.Min.y >= e.Box.Max.y - Epsilon)))
                {
                    return;
                }
                body.Resting = false;
            }
            body.velocity += new Vector3(0f, Gravity * deltaTime, 0f);
            var delta = body.velocity * deltaTime;
            var hits = new List<(Entry Own, Entry Other, float Back, int Axis)>();
            float back = 0f;
            foreach (var o in own)
            {
                var moved = o.Box.Shift(delta);
                foreach (var e in solid)
                {
                    if (e.Body != body && moved.Overlaps(e.Box, -Epsilon) && !o.Box.Overlaps(e.Box, -Epsilon))
                    {
                        float t = moved.BackOut(e.Box, delta, out int axis);
                        hits.Add((o, e, t, axis));
                        back = Mathf.Max(back, t);
                    }
                }
            }
            delta *= 1f - back;
            body.transform.position += delta;
            foreach (var o in own)
            {
                o.Box = o.Box.Shift(delta);
            }
            if (hits.Count == 0)
            {
                return;
            }
            var velocity = body.velocity;
            body.velocity = Vector3.zero;
            body.Resting = true;
            var struck = new HashSet<Collider>();
            foreach (var hit in hits)
            {
                if (hit.Back < back - Epsilon || !struck.Add(hit.Other.Collider))
                {
                    continue;
                }
                var normal = Vector3.zero;
                normal[hit.Axis] = velocity[hit.Axis] > 0f ? -1f : 1f;
                var point = hit.Own.Box.ContactPoint(hit.Other.Box);
                var otherVelocity = hit.Other.Body != null ? hit.Other.Body.velocity : Vector3.zero;
                var mine = hit.Own.Collider;
                var other = hit.Other.Collider;
                Send(mine, "OnCollisionEnter", new Collision(other, otherVelocity - velocity, point, normal));
                Send(other, "OnCollisionEnter", new Collision(mine, velocity - otherVelocity, point, -normal));
            }
        }

        /// <summary>
        /// Sends OnTriggerEnter for trigger pairs that begin to overlap and OnTriggerExit for those
        /// that stop while both stay in the world (a collider that leaves it drops its pairs silently).
        /// </summary>
        private static void UpdateTriggers(List<Entry> entries)
        {
            var pairs = new HashSet<(Collider, Collider)>();
            foreach (var trigger in entries.Where(e => e.Collider.isTrigger))
            {
                foreach (var e in entries)
                {
                    if (e != trigger && (e.Body == null || e.Body != trigger.Body) && trigger.Box.Overlaps(e.Box, -Epsilon))
                    {
                        var a = trigger.Collider;
                        var b = e.Collider;
                        pairs.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                    }
                }
            }
            var present = new HashSet<Collider>(entries.Select(e => e.Collider));
            var previous = _triggerPairs;
            _triggerPairs = pairs;
            foreach (var (a, b) in pairs.Where(p => !previous.Contains(p)).ToList())
            {
                Send(a, "OnTriggerEnter", b);
                Send(b, "OnTriggerEnter", a);
            }
            foreach (var (a, b) in previous.Where(p => !pairs.Contains(p) && present.Contains(p.Item1) && present.Contains(p.Item2)).ToList())
            {
                Send(a, "OnTriggerExit", b);
                Send(b, "OnTriggerExit", a);
            }
        }

        /// <summary>Sends a message to the scripts of the collider's object and of its Rigidbody's object.</summary>
        private static void Send(Collider collider, string message, object argument)
        {
            if (collider == null)
            {
                return;
            }
            var body = collider.attachedRigidbody;
            PlayerLoop.SendToObject(collider.gameObject, message, argument);
            if (body != null && body.gameObject != collider.gameObject)
            {
                PlayerLoop.SendToObject(body.gameObject, message, argument);
            }
        }
    }

    /// <summary>An axis-aligned box in world space, by its corners.</summary>
    internal struct Box
    {
        internal Vector3 Min;
        internal Vector3 Max;

        internal Box(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>The box around a local box's 8 corners after the matrix.</summary>
        internal static Box Transform(Matrix4x4 matrix, Vector3 min, Vector3 max)
        {
            var box = new Box(Vector3.positiveInfinity, Vector3.negativeInfinity);
            for (int i = 0; i < 8; i++)
            {
                var corner = matrix.MultiplyPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z));
                box.Min = Vector3.Min(box.Min, corner);
                box.Max = Vector3.Max(box.Max, corner);
            }
            return box;
        }

        internal Bounds ToBounds()
        {
            return new Bounds((Min + Max) * 0.5f, Max - Min);
        }

        internal Box Shift(Vector3 delta)
        {
            return new Box(Min + delta, Max + delta);
        }

        /// <summary>True when the boxes overlap by more than -margin on every axis.</summary>
        internal bool Overlaps(Box other, float margin)
        {
            for (int i = 0; i < 3; i++)
            {
                if (Min[i] >= other.Max[i] + margin || Max[i] <= other.Min[i] - margin)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The fraction of delta by which this box, moved by delta into other, must go back to
        /// touch it; axis is the one whose faces meet.
        /// </summary>
        internal float BackOut(Box other, Vector3 delta, out int axis)
        {
            float back = float.PositiveInfinity;
            axis = 1;
            for (int i = 0; i < 3; i++)
            {
                if (delta[i] != 0f)
                {
                    float depth = delta[i] > 0f ? Max[i] - other.Min[i] : other.Max[i] - Min[i];
                    float t = depth / Mathf.Abs(delta[i]);
                    if (t < back)
                    {
                        back = t;
                        axis = i;
                    }
                }
            }
            return Mathf.Clamp01(back);
        }

        /// <summary>The centre of the region where the two boxes meet.</summary>
        internal Vector3 ContactPoint(Box other)
        {
            return (Vector3.Max(Min, other.Min) + Vector3.Min(Max, other.Max)) * 0.5f;
        }

        internal float SqrDistance(Vector3 point)
        {
            return (Vector3.Max(Min, Vector3.Min(point, Max)) - point).sqrMagnitude;
        }

        /// <summary>Slab test: the distance at which the ray enters the box, and that face's normal.</summary>
        internal bool Raycast(Ray ray, out float distance, out Vector3 normal)
        {
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            int axis = 0;
            distance = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float origin = ray.origin[i];
                float direction = ray.direction[i];
                if (direction == 0f)
                {
                    if (origin < Min[i] || origin > Max[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (Min[i] - origin) / direction;
                float t2 = (Max[i] - origin) / direction;
                if (Mathf.Min(t1, t2) > near)
                {
                    near = Mathf.Min(t1, t2);
                    axis = i;
                }
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            if (near < 0f || near > far)
            {
                return false;
            }
            distance = near;
            normal[axis] = ray.direction[axis] > 0f ? -1f : 1f;
            return true;
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
    }

    public struct RaycastHit
    {
        internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
        {
            this.point = point;
            this.normal = normal;
            this.distance = distance;
            this.collider = collider;
        }

        public Vector3 point { get; }
        public Vector3 normal { get; }
        public float distance { get; }
        public Collider collider { get; }
    }

    public struct ContactPoint
    {
        internal ContactPoint(Vector3 point, Vector3 normal)
        {
            this.point = point;
            this.normal = normal;
        }

        public Vector3 point { get; }
        /// <summary>Points from the other collider towards this one.</summary>
        public Vector3 normal { get; }
    }

    /// <summary>What OnCollisionEnter receives: the other collider and one contact.</summary>
    public class Collision
    {
        private readonly ContactPoint _contact;

        internal Collision(Collider other, Vector3 relativeVelocity, Vector3 point, Vector3 normal)
        {
            collider = other;
            this.relativeVelocity = relativeVelocity;
            _contact = new ContactPoint(point, normal);
        }

        public Collider collider { get; }
        /// <summary>The other side's object: the one holding its Rigidbody, else its collider's.</summary>
        public GameObject gameObject => collider.attachedRigidbody != null ? collider.attachedRigidbody.gameObject : collider.gameObject;
        /// <summary>The other side's velocity relative to this one.</summary>
        public Vector3 relativeVelocity { get; }
        public int contactCount => 1;

        /// <summary>The one contact, whatever the index (the project asks for contact 0).</summary>
        public ContactPoint GetContact(int index)
        {
            return _contact;
        }
    }
}
