// Stand-in for the engine's colliders and Rigidbody: shape data for the plain Physics queries; no simulation.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        public float contactOffset { get; set; } = 0.01f;

        public Rigidbody attachedRigidbody
        {
            get { return gameObject != null ? gameObject.GetComponentInParent<Rigidbody>(true) : null; }
        }

        // World-space axis-aligned box around the shape.
        internal virtual void GetWorldBox(out Vector3 center, out Vector3 half)
        {
            center = transform.position;
            half = Vector3.zero;
        }

        internal static Vector3 RotatedHalf(Transform t, Vector3 localHalf)
        {
            Vector3 s = t.lossyScale;
            Vector3 h = new Vector3(Math.Abs(localHalf.x * s.x), Math.Abs(localHalf.y * s.y), Math.Abs(localHalf.z * s.z));
            Quaternion r = t.rotation;
            Vector3 ax = r * new Vector3(h.x, 0f, 0f);
            Vector3 ay = r * new Vector3(0f, h.y, 0f);
            Vector3 az = r * new Vector3(0f, 0f, h.z);
            return new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
        }

        public Bounds bounds
        {
            get
            {
                Vector3 c;
                Vector3 h;
                GetWorldBox(out c, out h);
                return new Bounds(c, h * 2f);
            }
        }

        public virtual Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c;
            Vector3 h;
            GetWorldBox(out c, out h);
            return new Vector3(
                Math.Max(c.x - h.x, Math.Min(position.x, c.x + h.x)),
                Math.Max(c.y - h.y, Math.Min(position.y, c.y + h.y)),
                Math.Max(c.z - h.z, Math.Min(position.z, c.z + h.z)));
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            return ClosestPoint(position);
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            float dist;
            Vector3 normal;
            hitInfo = default(RaycastHit);
            Vector3 dir = ray.direction.normalized;
            if (!IntersectRay(ray.origin, dir, 0f, maxDistance, out dist, out normal))
            {
                return false;
            }
            hitInfo.point = ray.origin + dir * dist;
            hitInfo.normal = normal;
            hitInfo.distance = dist;
            hitInfo.collider = this;
            return true;
        }

        // Ray (or swept sphere of the given radius) against the shape; dir is unit length.
        internal virtual bool IntersectRay(Vector3 origin, Vector3 dir, float inflate, float maxDistance, out float distance, out Vector3 normal)
        {
            Vector3 c;
            Vector3 h;
            GetWorldBox(out c, out h);
            h = new Vector3(h.x + inflate, h.y + inflate, h.z + inflate);
            distance = 0f;
            normal = Vector3.up;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int hitAxis = -1;
            float hitSign = 1f;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                float d = axis == 0 ? dir.x : axis == 1 ? dir.y : dir.z;
                float lo = (axis == 0 ? c.x - h.x : axis == 1 ? c.y - h.y : c.z - h.z);
                float hi = (axis == 0 ? c.x + h.x : axis == 1 ? c.y + h.y : c.z + h.z);
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o) / d;
                float t2 = (hi - o) / d;
                float sign = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    sign = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    hitAxis = axis;
                    hitSign = sign;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (tMax < 0f)
            {
                return false;
            }
            if (tMin < 0f)
            {
                // Starting inside: rays miss, swept spheres report an initial overlap.
                if (inflate <= 0f)
                {
                    return false;
                }
                distance = 0f;
                normal = -dir;
                return true;
            }
            if (tMin > maxDistance)
            {
                return false;
            }
            distance = tMin;
            normal = hitAxis == 0 ? new Vector3(hitSign, 0f, 0f) : hitAxis == 1 ? new Vector3(0f, hitSign, 0f) : new Vector3(0f, 0f, hitSign);
            return true;
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;

        public Vector3 size { get; set; } = Vector3.one;

        internal override void GetWorldBox(out Vector3 c, out Vector3 half)
        {
            c = transform.TransformPoint(center);
            half = RotatedHalf(transform, size * 0.5f);
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;

        public float radius { get; set; } = 0.5f;

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override void GetWorldBox(out Vector3 c, out Vector3 half)
        {
            c = transform.TransformPoint(center);
            float r = WorldRadius;
            half = new Vector3(r, r, r);
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 d = position - c;
            float r = WorldRadius;
            float len = d.magnitude;
            return len <= r ? position : c + d * (r / len);
        }

        internal override bool IntersectRay(Vector3 origin, Vector3 dir, float inflate, float maxDistance, out float distance, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(center);
            float r = WorldRadius + inflate;
            Vector3 oc = origin - c;
            float b = Vector3.Dot(oc, dir);
            float cc = oc.sqrMagnitude - r * r;
            distance = 0f;
            normal = Vector3.up;
            if (cc <= 0f)
            {
                if (inflate <= 0f)
                {
                    return false;
                }
                normal = -dir;
                return true;
            }
            float disc = b * b - cc;
            if (disc < 0f)
            {
                return false;
            }
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f || t > maxDistance)
            {
                return false;
            }
            distance = t;
            normal = (origin + dir * t - c).normalized;
            return true;
        }
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        // 0 = X, 1 = Y, 2 = Z.
        public int direction { get; set; } = 1;

        internal override void GetWorldBox(out Vector3 c, out Vector3 half)
        {
            c = transform.TransformPoint(center);
            float along = Math.Max(height * 0.5f, radius);
            Vector3 local = direction == 0 ? new Vector3(along, radius, radius) : direction == 2 ? new Vector3(radius, radius, along) : new Vector3(radius, along, radius);
            half = RotatedHalf(transform, local);
        }
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public bool convex { get; set; }

        internal override void GetWorldBox(out Vector3 c, out Vector3 half)
        {
            if (sharedMesh == null)
            {
                base.GetWorldBox(out c, out half);
                return;
            }
            Bounds b = sharedMesh.bounds;
            c = transform.TransformPoint(b.center);
            half = RotatedHalf(transform, b.extents);
        }
    }

    public partial class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }

        public Vector3 velocity
        {
            get { return linearVelocity; }
            set { linearVelocity = value; }
        }

        public Vector3 angularVelocity { get; set; }

        public float mass { get; set; } = 1f;

        public float linearDamping { get; set; }

        public float drag
        {
            get { return linearDamping; }
            set { linearDamping = value; }
        }

        public float angularDamping { get; set; } = 0.05f;

        public float angularDrag
        {
            get { return angularDamping; }
            set { angularDamping = value; }
        }

        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;

        public bool detectCollisions { get; set; } = true;

        public float maxAngularVelocity { get; set; } = 7f;

        public RigidbodyConstraints constraints { get; set; }

        public RigidbodyInterpolation interpolation { get; set; }

        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public Vector3 centerOfMass { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        private bool m_sleeping;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Impulse:
                    linearVelocity += force / m;
                    break;
                case ForceMode.VelocityChange:
                    linearVelocity += force;
                    break;
                case ForceMode.Acceleration:
                    linearVelocity += force * Time.fixedDeltaTime;
                    break;
                default:
                    linearVelocity += force * (Time.fixedDeltaTime / m);
                    break;
            }
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddForce(new Vector3(x, y, z), mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
        }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return linearVelocity;
        }

        public void Sleep()
        {
            m_sleeping = true;
        }

        public void WakeUp()
        {
            m_sleeping = false;
        }

        public bool IsSleeping()
        {
            return m_sleeping;
        }
    }
}
