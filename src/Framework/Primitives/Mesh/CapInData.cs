using System.Collections.Generic;
using Selmevex.Core.Component.Render.Renderer;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    /// <summary>
    /// The closed outlines a cut leaves on a plane, to be filled as a cap.
    /// </summary>
    public class CapInData
    {
        /// <summary>The outlines, each a closed list of points on the plane.</summary>
        public List<List<Vector3d>> polygons = new List<List<Vector3d>>();

        /// <summary>The normal of the cut plane.</summary>
        public Vector3d planeNormal;

        /// <summary>Creates empty cap input for a plane.</summary>
        public CapInData(Vector3d planeNormal)
        {
            this.planeNormal = planeNormal;
        }

        /// <summary>When compress is true, welds the outlines through the tool's CompressPoly.</summary>
        public void Compress(ICapTool tool, bool compress)
        {
            if (compress)
            {
                polygons = tool.CompressPoly(polygons);
            }
        }
    }
}
