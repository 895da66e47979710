// Stand-in for the engine's RaycastHit: what a physics query found.
namespace UnityEngine
{
    public partial struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

    }
}
