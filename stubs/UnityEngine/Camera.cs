// Stand-in for Unity's engine (not the real engine): an orthographic camera without rotation.
namespace UnityEngine
{
    public class Camera : MonoBehaviour
    {
        public static Camera main;

        public float orthographicSize = 5f;
        public float aspect = 9f / 16f;
        public int pixelHeight = 1920;

        void Awake()
        {
            main = this;
        }

        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            float pixelsPerUnit = pixelHeight / (2f * orthographicSize);
            Vector3 centre = new Vector3(pixelHeight * aspect / 2f, pixelHeight / 2f, 0f);
            Vector3 offset = (screen - centre) * (1f / pixelsPerUnit);
            return transform.position + new Vector3(offset.x, offset.y, screen.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            float pixelsPerUnit = pixelHeight / (2f * orthographicSize);
            Vector3 centre = new Vector3(pixelHeight * aspect / 2f, pixelHeight / 2f, 0f);
            Vector3 offset = world - transform.position;
            // The returned z is always 0 here, whereas Unity gives the point's distance from the
            // camera in world units.
            return centre + new Vector3(offset.x, offset.y, 0f) * pixelsPerUnit;
        }
    }
}
