// Stand-in for Unity's NavMeshPath (not the Unity engine): an empty path; there is no navigation mesh here.
namespace UnityEngine
{
    public sealed class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
    }
}
