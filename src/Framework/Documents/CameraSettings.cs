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
        /// Blends two cameras: eye and target linearly, up linearly and normalised; t = 0 gives a,
        /// t = 1 gives b. The projection is a's until t reaches 1.
        /// </summary>
        public static CameraSettings LerpCameraSettings(ICameraSettings a, ICameraSettings b, double t)
        {
            var up = Lerp(a.Up, b.Up, t);
            if (up.Length() > 0.0)
            {
                up.NormalizeInPlace();
            }
            else
            {
                up = new Vector3d(a.Up);
            }
            return new CameraSettings
            {
                Eye = Lerp(a.Eye, b.Eye, t),
                Target = Lerp(a.Target, b.Target, t),
                Up = up,
                Projection = t < 1.0 ? a.Projection : b.Projection
            };
        }

        private static Vector3d Lerp(Vector3d a, Vector3d b, double t)
        {
            return new Vector3d(a).ScaleAndAdd(b.Subtract(a), t);
        }
    }
}
