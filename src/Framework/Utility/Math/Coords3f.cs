namespace Selmevex.Core.Framework.Utility.Math
{
    /// <summary>
    /// A point or direction with single precision, as meshes store them.
    /// </summary>
    public struct Coords3f
    {
        /// <summary>The x component.</summary>
        public float x;

        /// <summary>The y component.</summary>
        public float y;

        /// <summary>The z component.</summary>
        public float z;

        /// <summary>Creates coordinates from components.</summary>
        public Coords3f(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>Creates coordinates from a double precision vector.</summary>
        public Coords3f(Vector3d v)
            : this((float)v.X, (float)v.Y, (float)v.Z)
        {
        }
    }
}
