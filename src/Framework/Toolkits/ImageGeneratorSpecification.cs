using System;

namespace Selmevex.Core.Framework.Toolkits
{
    /// <summary>
    /// The settings an image generator is built with; equal settings compare equal, so it can key a cache.
    /// </summary>
    public sealed class ImageGeneratorSpecification : IEquatable<ImageGeneratorSpecification>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ImageGeneratorSpecification(int width, int height, int backgroundRed, int backgroundGreen, int backgroundBlue,
            RenderMode renderMode, bool pmiInFront)
        {
            Width = width;
            Height = height;
            BackgroundRed = backgroundRed;
            BackgroundGreen = backgroundGreen;
            BackgroundBlue = backgroundBlue;
            RenderMode = renderMode;
            PmiInFront = pmiInFront;
        }

        /// <summary>Image width in pixels.</summary>
        public int Width { get; }

        /// <summary>Image height in pixels.</summary>
        public int Height { get; }

        /// <summary>Red of the background, 0..255.</summary>
        public int BackgroundRed { get; }

        /// <summary>Green of the background, 0..255.</summary>
        public int BackgroundGreen { get; }

        /// <summary>Blue of the background, 0..255.</summary>
        public int BackgroundBlue { get; }

        /// <summary>The render mode.</summary>
        public RenderMode RenderMode { get; }

        /// <summary>Whether PMI is drawn in front of the model.</summary>
        public bool PmiInFront { get; }

        public bool Equals(ImageGeneratorSpecification other)
        {
            return other != null
                && Width == other.Width
                && Height == other.Height
                && BackgroundRed == other.BackgroundRed
                && BackgroundGreen == other.BackgroundGreen
                && BackgroundBlue == other.BackgroundBlue
                && RenderMode == other.RenderMode
                && PmiInFront == other.PmiInFront;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ImageGeneratorSpecification);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = Width;
                hash = hash * 31 + Height;
                hash = hash * 31 + BackgroundRed;
                hash = hash * 31 + BackgroundGreen;
                hash = hash * 31 + BackgroundBlue;
                hash = hash * 31 + (int)RenderMode;
                return hash * 31 + (PmiInFront ? 1 : 0);
            }
        }
    }
}
