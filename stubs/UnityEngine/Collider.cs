// Stand-ins for UnityEngine.Collider and BoxCollider (not the Unity engine): a box in the object's local space that
// can be switched off; nothing here collides.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_enabled = true;

        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_center = Vector3.zero;
        [SerializeField] Vector3 m_size = Vector3.one;

        public Vector3 center { get { return m_center; } set { m_center = value; } }
        public Vector3 size { get { return m_size; } set { m_size = value; } }
    }
}
