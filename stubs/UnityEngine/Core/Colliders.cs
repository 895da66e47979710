// Stand-in for the engine's colliders and Rigidbody: shape data for the plain Physics queries; no simulation.
using System;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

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
            // This clamps to the world-aligned box around the shape, so for capsules and rotated
            // boxes the point can lie outside the real shape, unlike in Unity.
            return new Vector3(
                Math.Max(c.x - h.x, Math.Min(position.x, c.x + h.x)),
                Math.Max(c.y - h.y, Math.Min(position.y, c.y + h.y)),
                Math.Max(c.z - h.z, Math.Min(position.z, c.z + h.z)));
        }

        // Ray (or swept sphere of the given radius) against the shape; dir is unit length.
        internal virtual bool IntersectRay(Vector3 origin, Vector3 dir, float inflate, float maxDistance, out float distance, out Vector3 normal)
        {
            Vector3 c;
            Vector3 h;
            // Every shape is hit as its world-aligned box, so capsules and rotated boxes are hit
            // where Unity's exact shapes would be missed.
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
                // Unity's sphere casts skip colliders that the sphere already overlaps at its
                // start, whereas this reports them at distance 0.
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

    public partial class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }

        public Vector3 velocity
        {
            get { return linearVelocity; }
            set { linearVelocity = value; }
        }
    }
}
