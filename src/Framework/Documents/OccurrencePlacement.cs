using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Where a view or frame puts an occurrence: its placement and the coordinate system it is in.
    /// </summary>
    public class OccurrencePlacement
    {
        /// <summary>The placement, used in place of the occurrence's instance transform.</summary>
        public Matrix4x4 Placement { get; set; } = new Matrix4x4();

        /// <summary>The coordinate system of the placement.</summary>
        public Matrix4x4 CoordinateSystem { get; set; } = new Matrix4x4();
    }
}
