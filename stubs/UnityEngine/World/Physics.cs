// Stand-in for Unity's physics queries and contact messages (Physics, RaycastHit, Collision): no physics engine, only
// plain geometry on the enabled colliders' world shapes (sphere, capsule, axis-aligned box). Each frame, just before
// LateUpdate, overlapping collider pairs (a moving Rigidbody's sphere swept over its move) send OnTriggerEnter/Stay/Exit (a trigger involved, and a Rigidbody or
// CharacterController on one side) or OnCollisionEnter (two solid colliders, a moving Rigidbody on one side).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        /// <summary>
        /// In this stub this is always the collider's Transform. Unity's RaycastHit.transform gives
        /// the attached Rigidbody's Transform when the hit collider has one.
        /// </summary>
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public class Collision
    {
        internal Collision(Collider other)
        {
            collider = other;
        }

        public Collider collider { get; }
        /// <summary>
        /// gameObject and transform here always come from the collider. Unity's Collision gives the
        /// Rigidbody's GameObject and Transform when the other collider has an attached Rigidbody.
        /// </summary>
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
    }

    // A collider's shape in world space: a capsule (segment a-b, radius r; a sphere when a == b) or an axis-aligned box.
    internal struct Shape
    {
        public bool box;
        public Vector3 a, b;
        public float r;
        public Vector3 min, max;

        public static Shape Capsule(Vector3 a, Vector3 b, float r)
        {
            return new Shape { a = a, b = b, r = r, min = Vector3.Min(a, b) - Vector3.one * r, max = Vector3.Max(a, b) + Vector3.one * r };
        }

        public static Shape Box(Vector3 min, Vector3 max)
        {
            return new Shape { box = true, min = min, max = max, a = (min + max) * 0.5f, b = (min + max) * 0.5f };
        }

        public bool AabbOverlaps(Vector3 otherMin, Vector3 otherMax)
        {
            return min.x <= otherMax.x && max.x >= otherMin.x && min.y <= otherMax.y && max.y >= otherMin.y
                && min.z <= otherMax.z && max.z >= otherMin.z;
        }

        // Distance from segment p-q to this shape's core (the box itself, or the capsule's segment), with the closest
        // points on both.
        public float CoreDistance(Vector3 p, Vector3 q, out Vector3 onSegment, out Vector3 onShape)
        {
            if (!box)
            {
                return ShapeMath.SegmentSegment(p, q, a, b, out onSegment, out onShape);
            }
            Shape self = this;
            float t = ShapeMath.MinimizeConvex(s => (Clamp(p + (q - p) * s, self.min, self.max) - (p + (q - p) * s)).sqrMagnitude, 0f, 1f);
            onSegment = p + (q - p) * t;
            onShape = Clamp(onSegment, min, max);
            return (onSegment - onShape).magnitude;
        }

        public bool Overlaps(Shape other)
        {
            if (box && other.box)
            {
                return AabbOverlaps(other.min, other.max);
            }
            Shape round = box ? other : this, rest = box ? this : other;
            return rest.CoreDistance(round.a, round.b, out _, out _) <= round.r + rest.r;
        }

        static Vector3 Clamp(Vector3 v, Vector3 lo, Vector3 hi)
        {
            return Vector3.Min(Vector3.Max(v, lo), hi);
        }
    }

    internal static class ShapeMath
    {
        // Closest points of segments p1-q1 and p2-q2.
        public static float SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            const float eps = 1e-8f;
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= eps && e <= eps)
            {
                s = t = 0f;
            }
            else if (a <= eps)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= eps)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > eps ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
            return (c1 - c2).magnitude;
        }

        // Ternary search for the minimum of a convex function on [lo, hi].
        public static float MinimizeConvex(Func<float, float> f, float lo, float hi)
        {
            for (int i = 0; i < 60 && hi - lo > 1e-6f; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (f(m1) <= f(m2))
                {
                    hi = m2;
                }
                else
                {
                    lo = m1;
                }
            }
            return (lo + hi) * 0.5f;
        }
    }

    public static class Physics
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = ~(1 << 2);   // all but "Ignore Raycast"

        static readonly List<Collider> s_Colliders = new List<Collider>();
        static readonly HashSet<Collider> s_Known = new HashSet<Collider>(ReferenceEqualityComparer.Instance);
        static Dictionary<long, Contact> s_Contacts = new Dictionary<long, Contact>();

        class Contact
        {
            public Collider a, b;
            public bool trigger;
        }

        static Physics()
        {
            Hook();
        }

        // EngineHost.Reset may drop event subscribers, so every new collider hooks the frame pass again (once).
        static void Hook()
        {
            EngineHost.BeforeLateUpdate -= Step;
            EngineHost.BeforeLateUpdate += Step;
        }

        internal static void Register(Collider c)
        {
            Hook();
            if (s_Known.Add(c))
            {
                s_Colliders.Add(c);
            }
        }

        static List<Collider> Live()
        {
            s_Colliders.RemoveAll(c =>
            {
                if (c == null)
                {
                    s_Known.Remove(c);
                    return true;
                }
                return false;
            });
            return s_Colliders.FindAll(c => c.IsLive);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            Shape probe = Shape.Capsule(position, position, radius);
            return Live().FindAll(c => InMask(c, layerMask) && c.WorldShape().Overlaps(probe)).ToArray();
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
        {
            Vector3 d = end - start;
            return Sweep(start, start, 0f, d.normalized, d.magnitude, layerMask, out hitInfo);
        }

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Sweep(point1, point2, radius, direction.normalized, maxDistance, layerMask, out _);
        }

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Sweep(point1, point2, radius, direction.normalized, maxDistance, layerMask, out hitInfo);
        }

        static bool InMask(Collider c, int layerMask)
        {
            return (layerMask & (1 << c.gameObject.layer)) != 0;
        }

        // Moves the capsule p1-p2 (radius r) along dir and reports the first collider it touches within maxDistance.
        // As in Unity, colliders that already overlap it at the start are not reported.
        static bool Sweep(Vector3 p1, Vector3 p2, float r, Vector3 dir, float maxDistance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in Live())
            {
                if (!InMask(c, layerMask))
                {
                    continue;
                }
                Shape target = c.WorldShape();
                Vector3 center = (target.min + target.max) * 0.5f;
                float reach = (center - p1).magnitude + (target.max - target.min).magnitude + (p2 - p1).magnitude + r;
                float far = Math.Min(maxDistance, reach);
                Shape swept = Shape.Capsule(p1, p2, r);
                Shape sweptEnd = Shape.Capsule(p1 + dir * far, p2 + dir * far, r);
                if (!target.AabbOverlaps(Vector3.Min(swept.min, sweptEnd.min), Vector3.Max(swept.max, sweptEnd.max)))
                {
                    continue;
                }
                Func<float, float> gap = s => target.CoreDistance(p1 + dir * s, p2 + dir * s, out _, out _) - target.r - r;
                if (gap(0f) <= 0f)
                {
                    continue;
                }
                float sMin = ShapeMath.MinimizeConvex(gap, 0f, far);
                if (gap(sMin) > 0f)
                {
                    continue;
                }
                float lo = 0f, hi = sMin;
                for (int i = 0; i < 40; i++)
                {
                    float mid = (lo + hi) * 0.5f;
                    if (gap(mid) > 0f)
                    {
                        lo = mid;
                    }
                    else
                    {
                        hi = mid;
                    }
                }
                if (found && hi >= hitInfo.distance)
                {
                    continue;
                }
                target.CoreDistance(p1 + dir * hi, p2 + dir * hi, out Vector3 onSweep, out Vector3 onTarget);
                Vector3 normal = onSweep - onTarget;
                normal = normal.sqrMagnitude > 1e-12f ? normal.normalized : -dir;
                hitInfo = new RaycastHit { point = onTarget + normal * target.r, normal = normal, distance = hi, collider = c };
                found = true;
            }
            return found;
        }

        // The per-frame contact pass.
        static void Step()
        {
            List<Collider> live = Live();
            var shapes = new Shape[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                shapes[i] = live[i].WorldShape();
                // A fast body's sphere is swept over this frame's move, so it cannot pass through a collider unseen.
                Rigidbody body = live[i].attachedRigidbody;
                if (body != null && !shapes[i].box && shapes[i].a == shapes[i].b && body.m_LastStep != Vector3.zero)
                {
                    shapes[i] = Shape.Capsule(shapes[i].a - body.m_LastStep, shapes[i].b, shapes[i].r);
                }
            }
            var now = new Dictionary<long, Contact>();
            var messages = new List<KeyValuePair<Contact, string>>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    if (!shapes[i].AabbOverlaps(shapes[j].min, shapes[j].max) || !shapes[i].Overlaps(shapes[j])
                        || a.transform.IsChildOf(b.transform) || b.transform.IsChildOf(a.transform))
                    {
                        continue;
                    }
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool reported = trigger
                        ? ra != null || rb != null || a is CharacterController || b is CharacterController
                        : ra != null && !ra.isKinematic || rb != null && !rb.isKinematic;
                    if (!reported || ra != null && ra == rb)
                    {
                        continue;
                    }
                    long key = Key(a, b);
                    Contact contact;
                    bool stays = s_Contacts.TryGetValue(key, out contact) && contact.trigger == trigger;
                    if (!stays)
                    {
                        contact = new Contact { a = a, b = b, trigger = trigger };
                    }
                    now[key] = contact;
                    if (trigger)
                    {
                        messages.Add(new KeyValuePair<Contact, string>(contact, stays ? "OnTriggerStay" : "OnTriggerEnter"));
                    }
                    else if (!stays)
                    {
                        // A solid pair only ever sends OnCollisionEnter here; a pair that stays or
                        // ends sends nothing. Unity also sends OnCollisionStay and
                        // OnCollisionExit.
                        messages.Add(new KeyValuePair<Contact, string>(contact, "OnCollisionEnter"));
                    }
                }
            }
            // A pair that ends because a collider was destroyed, disabled or deactivated sends nothing, as in Unity.
            foreach (KeyValuePair<long, Contact> old in s_Contacts)
            {
                if (old.Value.trigger && !now.ContainsKey(old.Key) && old.Value.a.IsLive && old.Value.b.IsLive)
                {
                    messages.Add(new KeyValuePair<Contact, string>(old.Value, "OnTriggerExit"));
                }
            }
            s_Contacts = now;
            foreach (KeyValuePair<Contact, string> m in messages)
            {
                Deliver(m.Key.a, m.Value, m.Key.b);
                Deliver(m.Key.b, m.Value, m.Key.a);
            }
        }

        static long Key(Collider a, Collider b)
        {
            long x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x << 32) ^ (uint)y : (y << 32) ^ (uint)x;
        }

        // To the collider's GameObject, and to its Rigidbody's GameObject when that is another one.
        static void Deliver(Collider to, string message, Collider other)
        {
            if (to == null || other == null)
            {
                return;
            }
            object arg = message == "OnCollisionEnter" ? new Collision(other) : (object)other;
            to.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject)
            {
                body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            }
        }

        internal static IEnumerable<Collider> LiveColliders()
        {
            return Live();
        }
    }
}
