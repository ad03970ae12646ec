// Stand-ins for UnityEngine.Renderer and Material (not the Unity engine): each renderer has its own material, whose
// render queue orders drawing; nothing is drawn.
namespace UnityEngine
{
    public class Material : Object
    {
        // Unity's queue for opaque geometry
        public int renderQueue = 2000;
        public Vector2 mainTextureOffset;

        internal Material() { }
    }

    public class Renderer : Component
    {
        Material m_material;

        public Material material
        {
            get
            {
                if (m_material == null) m_material = new Material { name = name + " (Instance)" };
                return m_material;
            }
            set { m_material = value; }
        }
    }
}
