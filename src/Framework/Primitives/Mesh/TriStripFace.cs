using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    /// <summary>
    /// A face of a part mesh, made of triangle strips.
    /// </summary>
    public class TriStripFace
    {
        /// <summary>The strips of the face.</summary>
        public List<TriStrip> StripData { get; } = new List<TriStrip>();

        /// <summary>True when the face carries its own colour.</summary>
        public bool HasColorAttribute { get; set; }

        /// <summary>The face colour (used when HasColorAttribute is true).</summary>
        public Color4f Color { get; set; }

        /// <summary>The persistent id of the face.</summary>
        public int FacePid { get; set; }
    }
}
