using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// Index lists of one primitive type and colour.
    /// </summary>
    public class PrimitiveGroup
    {
        /// <summary>Creates a group without a colour of its own.</summary>
        public PrimitiveGroup(PrimitiveType type)
            : this(type, null)
        {
        }

        /// <summary>Creates a group with a colour.</summary>
        public PrimitiveGroup(PrimitiveType type, Color4f color)
        {
            Type = type;
            Color = color;
        }

        /// <summary>How the lists are read.</summary>
        public PrimitiveType Type { get; }

        /// <summary>The group colour (null when it has none).</summary>
        public Color4f Color { get; }

        /// <summary>
        /// The index lists: vertex indices, or after Compress with normals, pairs of normal index
        /// and vertex index.
        /// </summary>
        public List<List<int>> VertexIndexData { get; } = new List<List<int>>();
    }
}
