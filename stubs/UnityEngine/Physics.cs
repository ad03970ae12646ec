// Stand-in for Unity's physics queries (not the Unity engine): a ray against the world boxes of the BoxColliders
// (rotation ignored) on the layers of the mask; layers are named by LayerMask's table.
namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public static class LayerMask
    {
        static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "3DUI", "Box" };

        public static int NameToLayer(string name) { return System.Array.IndexOf(s_names, name); }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit { distance = maxDistance };
            bool found = false;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
                Vector3 scale = box.transform.lossyScale;
                Vector3 half = Vector3.Scale(box.size, scale) * 0.5f;
                Vector3 center = box.transform.position + Vector3.Scale(box.center, scale);
                // With near starting at 0, a box that contains the ray origin is hit at distance 0
                // here; Unity's Raycast does not report colliders that the ray starts inside.
                float near = 0f, far = maxDistance;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; ++axis)
                {
                    float o = ray.origin[axis], d = ray.direction[axis];
                    float lo = center[axis] - Mathf.Abs(half[axis]), hi = center[axis] + Mathf.Abs(half[axis]);
                    if (Mathf.Abs(d) < 1e-6f) { miss = o < lo || o > hi; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    near = Mathf.Max(near, Mathf.Min(t1, t2));
                    far = Mathf.Min(far, Mathf.Max(t1, t2));
                    miss = near > far;
                }
                if (!miss && near < hit.distance) { hit.collider = box; hit.distance = near; found = true; }
            }
            return found;
        }
    }
}
