using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    /// <summary>
    /// The triangles filling a cap, three points a triangle.
    /// </summary>
    public class CapOutData
    {
        /// <summary>The normal of the cut plane.</summary>
        public Vector3d planeNormal;

        /// <summary>The triangle corners, three a triangle, wound to follow the plane normal.</summary>
        public List<Vector3d> triangleCoords = new List<Vector3d>();

        /// <summary>Creates empty cap output for a plane.</summary>
        public CapOutData(Vector3d planeNormal)
        {
            this.planeNormal = planeNormal;
        }
    }
}
