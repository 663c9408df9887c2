// Stand-in for Unity's engine, not Unity's code: plain physics in which every collider is its
// axis-aligned box (rotation and scale are not applied).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Acceleration, VelocityChange }
    public enum RigidbodyInterpolation { None, Interpolate }
    public enum CollisionDetectionMode { Discrete, Continuous }
    public enum QueryTriggerInteraction { Collide, Ignore }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public abstract class Collider : Behaviour
    {
        public bool isTrigger;
        internal abstract Vector3 Center { get; }
        internal abstract Vector3 HalfSize { get; }
        internal Vector3 Min => transform.position + Center - HalfSize;
        internal Vector3 Max => transform.position + Center + HalfSize;

        /// <summary>How deep the two boxes overlap along an axis; 0 or less when apart.</summary>
        internal float Overlap(Collider other, int axis) =>
            MathF.Min(Max[axis], other.Max[axis]) - MathF.Max(Min[axis], other.Min[axis]);

        internal bool Overlaps(Collider other) => Overlap(other, 0) > 0f && Overlap(other, 1) > 0f && Overlap(other, 2) > 0f;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Vector3 Center => center;
        internal override Vector3 HalfSize => size * 0.5f;
    }

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        internal override Vector3 Center => center;
        internal override Vector3 HalfSize => new Vector3(radius, MathF.Max(height * 0.5f, radius), radius);
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity;
        /// <summary>
        /// Stored only: this stub simulates no rotation, so angularVelocity, freezeRotation,
        /// interpolation and the detection mode change nothing, while Unity uses them.
        /// </summary>
        public Vector3 angularVelocity;
        public bool useGravity = true;
        public bool isKinematic;
        public bool freezeRotation;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        /// <summary>
        /// Sets the position at once here; Unity moves the body there during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => this.position = position;

        /// <summary>VelocityChange adds the force to the velocity, Acceleration adds it times the step.</summary>
        public void AddForce(Vector3 force, ForceMode mode) =>
            velocity += mode == ForceMode.VelocityChange ? force : force * Time.fixedDeltaTime;
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        internal static void Clear() => _touching.Clear();

        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction queryTriggers) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0
                && !(c.isTrigger && queryTriggers == QueryTriggerInteraction.Ignore));

        /// <summary>The nearest hit; a collider that holds the ray's origin is skipped.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                Vector3 min = c.Min, max = c.Max;
                float near = 0f, far = hitInfo.collider == null ? maxDistance : hitInfo.distance;
                bool inside = true;
                for (int axis = 0; axis < 3 && near <= far; axis++)
                {
                    float o = ray.origin[axis], d = ray.direction[axis];
                    inside &= o > min[axis] && o < max[axis];
                    if (MathF.Abs(d) < 1e-7f)
                    {
                        if (o < min[axis] || o > max[axis]) near = float.MaxValue;
                        continue;
                    }
                    float t1 = (min[axis] - o) / d, t2 = (max[axis] - o) / d;
                    near = MathF.Max(near, MathF.Min(t1, t2));
                    far = MathF.Min(far, MathF.Max(t1, t2));
                }
                if (!inside && near <= far)
                    hitInfo = new RaycastHit { point = ray.origin + ray.direction * near, distance = near, collider = c };
            }
            return hitInfo.collider != null;
        }

        /// <summary>Colliders whose box lies within the radius, touching included.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            int count = 0;
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
            {
                Vector3 min = c.Min, max = c.Max, closest = position;
                for (int axis = 0; axis < 3; axis++)
                    closest[axis] = Mathf.Clamp(position[axis], min[axis], max[axis]);
                if ((closest - position).sqrMagnitude <= radius * radius && count < results.Length)
                    results[count++] = c;
            }
            return count;
        }

        /// <summary>One fixed step: each active non-kinematic body falls, moves and is pushed out of
        /// the solid colliders of other objects; then triggers that a body's collider entered get
        /// OnTriggerEnter on both objects.</summary>
        internal static void Step()
        {
            var bodies = Object.FindObjectsOfType<Rigidbody>();
            var solids = Colliders(~0, QueryTriggerInteraction.Ignore).ToArray();
            foreach (var body in bodies.Where(b => !b.isKinematic))
            {
                if (body.useGravity)
                    body.velocity += new Vector3(0f, -9.81f, 0f) * Time.fixedDeltaTime;
                body.position += body.velocity * Time.fixedDeltaTime;
                foreach (var own in Own(body).Where(c => !c.isTrigger))
                    foreach (var other in solids.Where(c => c.gameObject != body.gameObject))
                        PushOut(body, own, other);
            }

            var touching = new HashSet<(Collider, Collider)>();
            var triggers = Colliders(~0, QueryTriggerInteraction.Collide).Where(c => c.isTrigger).ToArray();
            foreach (var body in bodies)
                foreach (var own in Own(body))
                    foreach (var trigger in triggers.Where(t => t.gameObject != body.gameObject && own.Overlaps(t)))
                        if (touching.Add((own, trigger)) && !_touching.Contains((own, trigger)))
                        {
                            // Only OnTriggerEnter is sent; this stub sends no OnTriggerStay,
                            // OnTriggerExit or OnCollision messages, which Unity does.
                            Engine.Send(trigger.gameObject, "OnTriggerEnter", own);
                            Engine.Send(body.gameObject, "OnTriggerEnter", trigger);
                        }
            _touching = touching;
        }

        static IEnumerable<Collider> Own(Rigidbody body) => body.gameObject.Components.OfType<Collider>().Where(c => c.enabled);

        /// <summary>Moves the body out along the axis of least overlap and drops the velocity into
        /// the other collider.</summary>
        static void PushOut(Rigidbody body, Collider own, Collider other)
        {
            int axis = -1;
            float least = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float overlap = own.Overlap(other, i);
                if (overlap <= 0f)
                    return;
                if (overlap < least)
                {
                    least = overlap;
                    axis = i;
                }
            }
            bool below = own.Min[axis] + own.Max[axis] < other.Min[axis] + other.Max[axis];
            float move = below ? other.Min[axis] - own.Max[axis] : other.Max[axis] - own.Min[axis];
            // Only this body is moved; the other collider stays put even when it has its own
            // non-kinematic body, whereas Unity separates two dynamic bodies by moving both.
            var position = body.position;
            position[axis] += move;
            body.position = position;
            var velocity = body.velocity;
            if (velocity[axis] * move < 0f)
            {
                velocity[axis] = 0f;
                body.velocity = velocity;
            }
        }
    }
}
