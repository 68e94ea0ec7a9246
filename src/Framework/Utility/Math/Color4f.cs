namespace Selmevex.Core.Framework.Utility.Math
{
    /// <summary>
    /// A colour with float channels from 0 to 1.
    /// </summary>
    public class Color4f
    {
        /// <summary>Creates a colour from its channels.</summary>
        public Color4f(float r, float g, float b)
        {
            R = r;
            G = g;
            B = b;
        }

        /// <summary>The red channel.</summary>
        public float R { get; set; }

        /// <summary>The green channel.</summary>
        public float G { get; set; }

        /// <summary>The blue channel.</summary>
        public float B { get; set; }
    }
}
