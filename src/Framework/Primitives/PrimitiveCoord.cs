using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// A vertex or normal of a set of primitives.
    /// </summary>
    public class PrimitiveCoord
    {
        private readonly Coords3f m_coords;

        /// <summary>Wraps coordinates.</summary>
        public PrimitiveCoord(Coords3f coords)
        {
            m_coords = coords;
        }

        /// <summary>The coordinates as stored.</summary>
        public Coords3f ToCoords3f()
        {
            return m_coords;
        }

        /// <summary>The coordinates as a double precision point.</summary>
        public Vector3d ToPoint3d()
        {
            return new Vector3d(m_coords.x, m_coords.y, m_coords.z);
        }
    }
}
