using System;

namespace Selmevex.Core.Framework.Utility.Math
{
    /// <summary>
    /// A point or direction in 3D space with double precision.
    /// </summary>
    public class Vector3d
    {
        /// <summary>The x component.</summary>
        public double X { get; set; }

        /// <summary>The y component.</summary>
        public double Y { get; set; }

        /// <summary>The z component.</summary>
        public double Z { get; set; }

        /// <summary>Creates the zero vector.</summary>
        public Vector3d()
        {
        }

        /// <summary>Creates a vector from its components.</summary>
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>Creates a copy of another vector.</summary>
        public Vector3d(Vector3d other)
            : this(other.X, other.Y, other.Z)
        {
        }

        /// <summary>Sets the components.</summary>
        public void Set(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>The euclidean length.</summary>
        public double Length()
        {
            return System.Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        /// <summary>Scales this vector to unit length; a zero vector is left as it is.</summary>
        public void NormalizeInPlace()
        {
            double length = Length();
            if (length > 0.0)
            {
                X /= length;
                Y /= length;
                Z /= length;
            }
        }

        /// <summary>The cross product this × v as a new vector.</summary>
        public Vector3d Cross(Vector3d v)
        {
            return new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        }

        /// <summary>The difference this - v as a new vector.</summary>
        public Vector3d Subtract(Vector3d v)
        {
            return new Vector3d(X - v.X, Y - v.Y, Z - v.Z);
        }

        /// <summary>Adds v * s to this vector and returns this.</summary>
        public Vector3d ScaleAndAdd(Vector3d v, double s)
        {
            X += v.X * s;
            Y += v.Y * s;
            Z += v.Z * s;
            return this;
        }

        /// <summary>The angle between two vectors in degrees (0 when either is zero).</summary>
        public static double Angle(Vector3d a, Vector3d b)
        {
            double lengths = a.Length() * b.Length();
            if (lengths == 0.0)
            {
                return 0.0;
            }
            double cos = (a.X * b.X + a.Y * b.Y + a.Z * b.Z) / lengths;
            cos = System.Math.Max(-1.0, System.Math.Min(1.0, cos));
            return System.Math.Acos(cos) * 180.0 / System.Math.PI;
        }
    }
}
