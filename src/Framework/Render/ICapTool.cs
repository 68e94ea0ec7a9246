using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Render.Renderer
{
    /// <summary>
    /// The part of the cap tool that cap polygon data calls back into.
    /// </summary>
    public interface ICapTool
    {
        /// <summary>
        /// Welds equal points of the polygons and drops polygons left with fewer than 3 points.
        /// </summary>
        List<List<Vector3d>> CompressPoly(List<List<Vector3d>> polygons);
    }
}
