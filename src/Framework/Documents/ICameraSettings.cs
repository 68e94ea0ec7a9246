using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A camera: where it is, where it looks, which way is up and how it projects.
    /// </summary>
    public interface ICameraSettings
    {
        /// <summary>The eye position.</summary>
        Vector3d Eye { get; set; }

        /// <summary>The point looked at.</summary>
        Vector3d Target { get; set; }

        /// <summary>The up direction.</summary>
        Vector3d Up { get; set; }

        /// <summary>The projection.</summary>
        EViewProjectionMode Projection { get; set; }
    }
}
