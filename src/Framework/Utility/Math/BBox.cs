namespace Selmevex.Core.Framework.Utility.Math
{
    /// <summary>
    /// An axis-aligned bounding box; empty until a point is added.
    /// </summary>
    public class BBox
    {
        /// <summary>The smallest corner (null while empty).</summary>
        public Vector3d Min { get; private set; }

        /// <summary>The largest corner (null while empty).</summary>
        public Vector3d Max { get; private set; }

        /// <summary>Grows the box to hold a point.</summary>
        public void Add(Vector3d p)
        {
            if (IsEmpty())
            {
                Min = new Vector3d(p);
                Max = new Vector3d(p);
                return;
            }
            Min.Set(System.Math.Min(Min.X, p.X), System.Math.Min(Min.Y, p.Y), System.Math.Min(Min.Z, p.Z));
            Max.Set(System.Math.Max(Max.X, p.X), System.Math.Max(Max.Y, p.Y), System.Math.Max(Max.Z, p.Z));
        }

        /// <summary>True when no point was added.</summary>
        public bool IsEmpty()
        {
            return Min == null;
        }

        /// <summary>Copies another box into this one.</summary>
        public void Set(BBox other)
        {
            Min = other == null || other.IsEmpty() ? null : new Vector3d(other.Min);
            Max = other == null || other.IsEmpty() ? null : new Vector3d(other.Max);
        }
    }
}
