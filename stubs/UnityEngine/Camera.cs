// Stand-in for UnityEngine.Camera (not the Unity engine): the layers it draws and its projection, perspective or
// orthographic, looking along its transform's forward axis; viewport points run 0..1 from the bottom-left corner.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public int cullingMask = -1;

        // the first enabled camera tagged "MainCamera"
        public static Camera main
        {
            get
            {
                foreach (Camera cam in FindObjectsOfType<Camera>())
                    if (cam.enabled && cam.CompareTag("MainCamera")) return cam;
                return null;
            }
        }
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        // width / height of the view; there is no screen here, so it is a setting
        public float aspect = 16f / 9f;

        // z of the result is the distance in front of the camera, in world units
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeightAt(p.z);
            if (halfHeight == 0f) return new Vector3(0.5f, 0.5f, p.z);
            return new Vector3(0.5f + p.x / (2f * halfHeight * aspect), 0.5f + p.y / (2f * halfHeight), p.z);
        }

        // z of the point is the distance in front of the camera, in world units
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            Vector3 p = new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * p;
        }

        // pixels from the bottom-left of a screen of pixelHeight; z is the distance in front of the camera
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelHeight * aspect, v.y * pixelHeight, v.z);
        }

        // the ray from the camera through a screen point (pixels, from the bottom-left of a screen of pixelHeight)
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 viewport = new Vector3(position.x / (pixelHeight * aspect), position.y / pixelHeight, 1f);
            Vector3 far = ViewportToWorldPoint(viewport);
            Vector3 origin = orthographic ? far - transform.forward : transform.position;
            return new Ray(origin, far - origin);
        }

        public float pixelHeight = 640f;

        // half the height of the view at that distance in front of the camera
        float HalfHeightAt(float distance)
        {
            return orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }
    }
}
