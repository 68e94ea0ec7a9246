using System.Drawing;

namespace Selmevex.Core.Framework.Toolkits
{
    /// <summary>
    /// Takes the frames of an image sequence, one by one.
    /// </summary>
    public interface IViewBitmapStream
    {
        /// <summary>
        /// Writes the next frame; the caller may dispose the bitmap afterwards.
        /// </summary>
        void Write(Bitmap bitmap);
    }
}
