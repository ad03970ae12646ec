// Stand-in for Unity's meshes (not the Unity engine): nothing is drawn here, so a mesh holds no vertices; a skinned
// renderer bakes its current pose into a (blank) mesh, and a mesh filter keeps the mesh it is given.
namespace UnityEngine
{
    public class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;

        public void BakeMesh(Mesh mesh) { mesh.name = sharedMesh != null ? sharedMesh.name : name; }
    }
}
