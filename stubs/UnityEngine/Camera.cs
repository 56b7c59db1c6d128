// Stand-in for UnityEngine.Camera, written for this project; not Unity's code.
namespace UnityEngine
{
    /// <summary>A pinhole camera at its transform, looking along its forward axis; renders nothing.</summary>
    public class Camera : Behaviour
    {
        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;
        public int pixelWidth { get; set; } = 1280;
        public int pixelHeight { get; set; } = 720;
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>The ray from the camera through a screen point (pixels, origin bottom-left).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((pos.x / pixelWidth * 2f - 1f) * tan * aspect, (pos.y / pixelHeight * 2f - 1f) * tan, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}
