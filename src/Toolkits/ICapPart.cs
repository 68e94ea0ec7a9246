using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// Represents the minimum capably of a renderer regarding computing of part capping geometry.
    /// </summary>
    public interface ICapPart
    {
        /// <summary>
        /// Does the computation of cap.
        /// This is intended for Whale.Do not use for Kraken.
        /// </summary>
        /// <param name="mesh">The component's geometry mesh</param>
        /// <param name="transform">The matrix representing the component's placement</param>
        /// <param name="planeNormal">the normal of the cap plane</param>
        /// <param name="planeA">the x component of the cap plane</param>
        /// <param name="planeB">the y component of the cap plane</param>
        /// <param name="planeC">the z component of the cap plane</param>
        /// <param name="planeD">the constant component of the cap plane</param>
        /// <returns>Computed cap geometry ready to be converted</returns>
        CapInData BuildCapPolygonsForCurrentMesh(PartMesh mesh, Matrix4x4 transform, 
            Vector3d planeNormal, double planeA, double planeB, double planeC, double planeD);
    }
}
