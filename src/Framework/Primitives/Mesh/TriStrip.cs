using System.Collections.Generic;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    /// <summary>
    /// A triangle strip: triangle k is (k, k+1, k+2), with the first two swapped on odd k.
    /// </summary>
    public class TriStrip
    {
        /// <summary>The mesh vertex indices of the strip.</summary>
        public List<int> vertexList = new List<int>();
    }
}
