/*
 * A 4x4 transform stored as 16 doubles in row-major order, read through the [row, col] indexer at
 * row * 4 + col. Multiply, TransformPosition, Inverse and LerpMatrix each build a new matrix or
 * vector and leave their inputs unchanged. Inverse runs Gauss-Jordan elimination on a copy,
 * applying every row step to an identity matrix as well.
 */
using System;

namespace Selmevex.Core.Framework.Utility.Math
{
    /// <summary>
    /// A 4x4 transform, row-major, acting on column vectors (p' = M p); the translation is in the last column.
    /// </summary>
    public class Matrix4x4
    {
        /// <summary>
        /// Row-major storage: for example, the x translation [0, 3] sits at index 3.
        /// </summary>
        private readonly double[] m_values = new double[16];

        /// <summary>Creates the identity.</summary>
        public Matrix4x4()
        {
            // The diagonal indices 0, 5, 10 and 15 are row * 5, so this sets the identity.
            m_values[0] = m_values[5] = m_values[10] = m_values[15] = 1.0;
        }

        /// <summary>Creates a matrix from 16 values in row-major order.</summary>
        public Matrix4x4(params double[] rowMajor)
        {
            // Only the first 16 values are copied; extra values are ignored, and Array.Copy throws
            // when fewer than 16 are given.
            Array.Copy(rowMajor, m_values, 16);
        }

        /// <summary>The value at a row and column.</summary>
        public double this[int row, int col]
        {
            get { return m_values[row * 4 + col]; }
        }

        /// <summary>The product this × other: other is applied first.</summary>
        public Matrix4x4 Multiply(Matrix4x4 other)
        {
            var result = new double[16];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    double sum = 0.0;
                    for (int k = 0; k < 4; k++)
                    {
                        // Row r of this times column c of other, so for p' = (this × other) p,
                        // other acts on p first.
                        sum += this[r, k] * other[k, c];
                    }
                    result[r * 4 + c] = sum;
                }
            }
            return new Matrix4x4(result);
        }

        /// <summary>Transforms a point (translation included) into a new point.</summary>
        public Vector3d TransformPosition(Vector3d p)
        {
            double x = this[0, 0] * p.X + this[0, 1] * p.Y + this[0, 2] * p.Z + this[0, 3];
            double y = this[1, 0] * p.X + this[1, 1] * p.Y + this[1, 2] * p.Z + this[1, 3];
            double z = this[2, 0] * p.X + this[2, 1] * p.Y + this[2, 2] * p.Z + this[2, 3];
            // w is the homogeneous coordinate; for an affine last row 0 0 0 1 it is exactly 1.
            double w = this[3, 0] * p.X + this[3, 1] * p.Y + this[3, 2] * p.Z + this[3, 3];
            // Divides only for projective matrices; w of 1 needs no division, and w of 0 returns
            // the undivided components.
            if (w != 0.0 && w != 1.0)
            {
                return new Vector3d(x / w, y / w, z / w);
            }
            return new Vector3d(x, y, z);
        }

        /// <summary>The inverse, by Gauss-Jordan elimination with partial pivoting.</summary>
        public Matrix4x4 Inverse()
        {
            // Elimination works on a copy so this matrix keeps its values; inv starts as identity
            // and ends as the inverse.
            var a = (double[])m_values.Clone();
            var inv = new Matrix4x4().m_values;
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                // Partial pivoting takes the row at or below col with the largest magnitude in
                // this column, which limits rounding error.
                for (int r = col + 1; r < 4; r++)
                {
                    if (System.Math.Abs(a[r * 4 + col]) > System.Math.Abs(a[pivot * 4 + col]))
                    {
                        pivot = r;
                    }
                }
                // Only an exact zero pivot throws; a very small pivot still divides.
                if (a[pivot * 4 + col] == 0.0)
                {
                    throw new InvalidOperationException("The matrix is singular.");
                }
                if (pivot != col)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        Swap(a, pivot * 4 + c, col * 4 + c);
                        // Rows are swapped in both arrays so inv sees the same row operations as
                        // a.
                        Swap(inv, pivot * 4 + c, col * 4 + c);
                    }
                }
                double scale = 1.0 / a[col * 4 + col];
                for (int c = 0; c < 4; c++)
                {
                    a[col * 4 + c] *= scale;
                    inv[col * 4 + c] *= scale;
                }
                // Clears column col in every other row, both above and below the pivot.
                for (int r = 0; r < 4; r++)
                {
                    double factor = a[r * 4 + col];
                    if (r == col || factor == 0.0)
                    {
                        continue;
                    }
                    for (int c = 0; c < 4; c++)
                    {
                        a[r * 4 + c] -= factor * a[col * 4 + c];
                        inv[r * 4 + c] -= factor * inv[col * 4 + c];
                    }
                }
            }
            return new Matrix4x4(inv);
        }

        /// <summary>Blends two matrices element by element; t = 0 gives a, t = 1 gives b.</summary>
        public static Matrix4x4 LerpMatrix(Matrix4x4 a, Matrix4x4 b, double t)
        {
            var result = new double[16];
            for (int i = 0; i < 16; i++)
            {
                // For example, values 2 and 10 at t = 0.25 give 2 + 8 * 0.25 = 4; t outside 0 to 1
                // extrapolates.
                result[i] = a.m_values[i] + (b.m_values[i] - a.m_values[i]) * t;
            }
            return new Matrix4x4(result);
        }

        private static void Swap(double[] values, int i, int j)
        {
            double tmp = values[i];
            values[i] = values[j];
            values[j] = tmp;
        }
    }
}
