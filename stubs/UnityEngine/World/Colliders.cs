// Stand-in for Unity's colliders, CharacterController and Rigidbody: plain geometry and plain values, no physics
// engine. Colliders give their world shape and bounds to the Physics stand-in; CharacterController.Move moves the
// transform over a ground that is the plane y = 0; a Rigidbody's velocity changes with forces and gravity and its
// Update moves the transform (it collides with nothing).
using System;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        bool m_IsTrigger;

        public Collider()
        {
            Physics.Register(this);
        }

        void OnEnable()
        {
            Physics.Register(this);
        }

        // A Collider is a Component with its own enabled flag (it is not a Behaviour).
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        /// <summary>
        /// This is computed even for a disabled collider or an inactive GameObject, where Unity
        /// returns an empty bounding box.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Shape s = WorldShape();
                return new Bounds((s.min + s.max) * 0.5f, s.max - s.min);
            }
        }

        public Rigidbody attachedRigidbody { get { return gameObject.GetComponentInParent<Rigidbody>(); } }

        internal bool IsLive { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }

        // The base class (added for a [RequireComponent(typeof(Collider))]) is a unit box.
        internal virtual Shape WorldShape()
        {
            return BoxShape(Vector3.zero, Vector3.one);
        }

        internal Shape BoxShape(Vector3 center, Vector3 size)
        {
            Vector3 s = transform.lossyScale;
            Quaternion q = transform.rotation;
            Vector3 c = transform.position + q * Vector3.Scale(center, s);
            Vector3 h = Vector3.Scale(size, s) * 0.5f;
            Vector3 ex = Abs(q * new Vector3(h.x, 0f, 0f)) + Abs(q * new Vector3(0f, h.y, 0f)) + Abs(q * new Vector3(0f, 0f, h.z));
            return Shape.Box(c - ex, c + ex);
        }

        // direction: 0 = X, 1 = Y, 2 = Z axis of the transform.
        internal Shape CapsuleShape(Vector3 center, float radius, float height, int direction)
        {
            Vector3 s = Abs(transform.lossyScale);
            Quaternion q = transform.rotation;
            float r = radius * Math.Max(s[(direction + 1) % 3], s[(direction + 2) % 3]);
            float half = Math.Max(0f, height * s[direction] * 0.5f - r);
            Vector3 axis = Vector3.zero;
            axis[direction] = 1f;
            axis = q * axis;
            Vector3 c = transform.position + q * Vector3.Scale(center, transform.lossyScale);
            return Shape.Capsule(c - axis * half, c + axis * half, r);
        }

        static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override Shape WorldShape()
        {
            return BoxShape(m_Center, m_Size);
        }
    }

    public class SphereCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override Shape WorldShape()
        {
            Vector3 s = transform.lossyScale;
            Vector3 c = transform.position + transform.rotation * Vector3.Scale(m_Center, s);
            float r = m_Radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return Shape.Capsule(c, c, r);
        }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        float m_Radius = 0.5f;
        float m_Height = 2f;
        int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        internal override Shape WorldShape()
        {
            return CapsuleShape(m_Center, m_Radius, m_Height, m_Direction);
        }
    }

    public class ControllerColliderHit
    {
        internal ControllerColliderHit(CharacterController controller, Collider collider, Vector3 point, Vector3 normal, Vector3 moveDirection)
        {
            this.controller = controller;
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.moveDirection = moveDirection;
        }

        public CharacterController controller { get; }
        public Collider collider { get; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
        public Vector3 point { get; }
        public Vector3 normal { get; }
        public Vector3 moveDirection { get; }
    }

    // An upright capsule (its shape ignores the transform's rotation, as Unity's does).
    public class CharacterController : Collider
    {
        const float SkinWidth = 0.08f;

        Vector3 m_Center = Vector3.zero;
        float m_Radius = 0.5f;
        float m_Height = 2f;
        [NonSerialized] CollisionFlags m_Flags;
        [NonSerialized] Vector3 m_Velocity;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public CollisionFlags collisionFlags { get { return m_Flags; } }
        public bool isGrounded { get { return (m_Flags & CollisionFlags.Below) != 0; } }
        public Vector3 velocity { get { return m_Velocity; } }

        internal override Shape WorldShape()
        {
            return ShapeAt(transform.position, 0f);
        }

        Shape ShapeAt(Vector3 position, float inflate)
        {
            Vector3 s = transform.lossyScale;
            float r = m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float half = Math.Max(0f, m_Height * Math.Abs(s.y) * 0.5f - r);
            Vector3 c = position + Vector3.Scale(m_Center, s);
            return Shape.Capsule(c - Vector3.up * half, c + Vector3.up * half, r + inflate);
        }

        // Moves by motion; the capsule's bottom never goes below y = 0, and touching it reports Below. Each solid
        // collider the moved capsule touches (within the skin width) gets an OnControllerColliderHit message sent to
        // this GameObject.
        public CollisionFlags Move(Vector3 motion)
        {
            // No collider blocks or deflects the move, as Unity's colliders would; only the plane
            // y = 0 stops it, so Sides and Above are never reported.
            Vector3 start = transform.position;
            Vector3 end = start + motion;
            CollisionFlags flags = CollisionFlags.None;
            float bottom = ShapeAt(end, 0f).min.y;
            if (bottom < 0f)
            {
                end.y -= bottom;
                flags |= CollisionFlags.Below;
            }
            transform.position = end;
            m_Flags = flags;
            m_Velocity = Time.deltaTime > 0f ? (end - start) * (1f / Time.deltaTime) : Vector3.zero;
            if (motion.sqrMagnitude > 0f)
            {
                SendHits(ShapeAt(end, SkinWidth), motion);
            }
            return flags;
        }

        void SendHits(Shape me, Vector3 motion)
        {
            foreach (Collider c in Physics.LiveColliders())
            {
                if (c == this || c.isTrigger || c.transform.IsChildOf(transform) || transform.IsChildOf(c.transform))
                {
                    continue;
                }
                Shape other = c.WorldShape();
                if (!other.AabbOverlaps(me.min, me.max) || !other.Overlaps(me))
                {
                    continue;
                }
                other.CoreDistance(me.a, me.b, out Vector3 onMe, out Vector3 onOther);
                Vector3 normal = onMe - onOther;
                normal = normal.sqrMagnitude > 1e-12f ? normal.normalized : -motion.normalized;
                var hit = new ControllerColliderHit(this, c, onOther + normal * other.r, normal, motion.normalized);
                gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Gravity is a fixed value here; Unity's Rigidbody uses Physics.gravity, which defaults to
        /// this value but can be changed.
        /// </summary>
        static readonly Vector3 Gravity = new Vector3(0f, -9.81f, 0f);

        float m_Mass = 1f;
        float m_Drag;
        bool m_UseGravity = true;
        bool m_IsKinematic;
        [NonSerialized] Vector3 m_Velocity;
        [NonSerialized] internal Vector3 m_LastStep;   // how far this frame's Update moved the body (the contact pass sweeps it)

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public float drag { get { return m_Drag; } set { m_Drag = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }

        // ForceMode.Force: the force acts for one fixed step.
        public void AddForce(Vector3 force)
        {
            if (!m_IsKinematic)
            {
                m_Velocity += force * (Time.fixedDeltaTime / m_Mass);
            }
        }

        // Pushes away from the explosion (lifted by upwardsModifier), falling off linearly to nothing at the radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f)
        {
            Vector3 position = transform.position;
            float distance = (position - explosionPosition).magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
            {
                return;
            }
            Vector3 direction = (position - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            AddForce(direction * (explosionForce * falloff));
        }

        /// <summary>
        /// Unity integrates a Rigidbody in its physics step with the fixed timestep. Here the
        /// velocity is applied once per Update, scaled by Time.deltaTime.
        /// </summary>
        void Update()
        {
            m_LastStep = Vector3.zero;
            if (m_IsKinematic)
            {
                return;
            }
            float dt = Time.deltaTime;
            if (m_UseGravity)
            {
                m_Velocity += Gravity * dt;
            }
            if (m_Drag > 0f)
            {
                m_Velocity *= Math.Max(0f, 1f - m_Drag * dt);
            }
            m_LastStep = m_Velocity * dt;
            transform.position += m_LastStep;
        }
    }
}
