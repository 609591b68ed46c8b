// A plain stand-in for the Unity engine, written from its callers; not Unity's own code.
namespace UnityEngine
{
    /// <summary>
    /// An orthographic 2D camera centred on the screen.
    /// </summary>
    public class Camera : Behaviour
    {
        public Camera()
        {
            main = this;
        }

        /// <summary>
        /// The scene's camera: the last one added.
        /// </summary>
        public static Camera main { get; private set; }

        /// <summary>
        /// Half the height of the view in world units.
        /// </summary>
        public float orthographicSize { get; set; } = 5f;

        /// <summary>
        /// Pixel position of a world point; z is its distance in front of the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float pixelsPerUnit = Screen.height / (2f * orthographicSize);
            Vector3 camera = transform.position;
            return new Vector3((position.x - camera.x) * pixelsPerUnit + Screen.width / 2f,
                (position.y - camera.y) * pixelsPerUnit + Screen.height / 2f, position.z - camera.z);
        }
    }
}
