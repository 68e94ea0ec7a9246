using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A plain camera, e.g. of an animation frame or a process step.
    /// </summary>
    public class CameraSettings : ICameraSettings
    {
        /// <summary>The eye position (0, 0, 1 at first).</summary>
        public Vector3d Eye { get; set; } = new Vector3d(0, 0, 1);

        /// <summary>The point looked at (the origin at first).</summary>
        public Vector3d Target { get; set; } = new Vector3d();

        /// <summary>The up direction (0, 1, 0 at first).</summary>
        public Vector3d Up { get; set; } = new Vector3d(0, 1, 0);

        public EViewProjectionMode Projection { get; set; } = EViewProjectionMode.Perspective;

        /// <summary>
        /// Blends two cameras: eye, target and up linearly; t = 0 gives a, t = 1 gives b.
        /// The projection is a's.
        /// </summary>
        public static CameraSettings LerpCameraSettings(ICameraSettings a, ICameraSettings b, double t)
        {
            return new CameraSettings
            {
                Eye = Lerp(a.Eye, b.Eye, t),
                Target = Lerp(a.Target, b.Target, t),
                Up = Lerp(a.Up, b.Up, t),
                Projection = a.Projection
            };
        }

        private static Vector3d Lerp(Vector3d a, Vector3d b, double t)
        {
            return new Vector3d(a).ScaleAndAdd(b.Subtract(a), t);
        }
    }
}
