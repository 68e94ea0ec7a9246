// Stand-in for the view port of the native SelmevexSG scene-graph library (a window the native
// renderer draws into), which is not rebuilt here. It keeps its window and size and counts frames.
using System;

namespace SelmevexSG
{
    /// <summary>
    /// A window area the scene is drawn into.
    /// </summary>
    public class SGViewPort
    {
        /// <summary>Creates a view port on a window with a size.</summary>
        public SGViewPort(IntPtr hwnd, int width, int height)
        {
            HWND = hwnd;
            Width = width;
            Height = height;
        }

        /// <summary>The window handle.</summary>
        public IntPtr HWND { get; }

        /// <summary>The width in pixels.</summary>
        public int Width { get; }

        /// <summary>The height in pixels.</summary>
        public int Height { get; }

        /// <summary>The number of frames drawn.</summary>
        public int FrameCount { get; private set; }

        /// <summary>
        /// Draws a frame. An empty view port cannot be drawn: that throws, unless disableError is
        /// true, when the frame is skipped.
        /// </summary>
        public void Render(bool disableError)
        {
            if (Width <= 0 || Height <= 0)
            {
                if (disableError)
                {
                    return;
                }
                throw new InvalidOperationException("The view port has no area to draw into.");
            }
            FrameCount++;
        }
    }
}
