namespace Selmevex.Core.Framework.Utility.Math
{
    /// <summary>
    /// A plane through a point; the side its normal points to is the side that is cut away.
    /// </summary>
    public class Plane3d
    {
        /// <summary>Creates a plane from a point on it and its normal.</summary>
        public Plane3d(Vector3d pointOnPlane, Vector3d normal)
        {
            PointOnPlane = new Vector3d(pointOnPlane);
            NormalVector = new Vector3d(normal);
        }

        /// <summary>A point on the plane.</summary>
        public Vector3d PointOnPlane { get; }

        /// <summary>The plane normal.</summary>
        public Vector3d NormalVector { get; }
    }
}
