namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// How the index lists of a primitive group are read.
    /// </summary>
    public enum PrimitiveType
    {
        /// <summary>Each list is one closed polygon.</summary>
        Polygon,

        /// <summary>Triangles; after Compress the group is one triangle strip.</summary>
        Triangle,

        /// <summary>Three entries a triangle.</summary>
        TriangleList
    }
}
