using System;

namespace Selmevex.Core.Framework
{
    /// <summary>
    /// A target window that a renderer draws into.
    /// </summary>
    public interface IRenderViewPort
    {
        /// <summary>
        /// The native window handle.
        /// </summary>
        IntPtr Handle { get; }

        /// <summary>
        /// The width in pixels.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// The height in pixels.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Draws one frame; disableError suppresses error reporting of the draw.
        /// </summary>
        void Render(bool disableError);
    }
}
