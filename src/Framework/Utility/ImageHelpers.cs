using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Bitmap helpers.
    /// </summary>
    public static class ImageHelpers
    {
        /// <summary>
        /// Returns a new bitmap of the given size and format holding the source scaled to fit it;
        /// the source is left as it is.
        /// </summary>
        public static Bitmap Resize(Bitmap source, int width, int height, PixelFormat pixelFormat)
        {
            var result = new Bitmap(width, height, pixelFormat);

            using (var graphics = Graphics.FromImage(result))
            using (var attributes = new ImageAttributes())
            {
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                // Mirrored tiling keeps the edge pixels from blending with transparent black.
                attributes.SetWrapMode(WrapMode.TileFlipXY);
                graphics.DrawImage(source, new Rectangle(0, 0, width, height),
                    0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
            }

            return result;
        }
    }
}
