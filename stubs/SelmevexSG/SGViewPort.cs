// Stand-in for the view port of the native SelmevexSG scene-graph library (a window the native
// renderer draws into), which is not rebuilt here. It keeps its window and size, counts frames
// and keeps the last disableError flag.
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

        /// <summary>Draws a frame (counts it).</summary>
        public void Render(bool disableError)
        {
            FrameCount++;
        }
    }
}
