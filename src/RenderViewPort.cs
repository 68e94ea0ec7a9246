/*
 * Wraps a SelmevexSG.SGViewPort in a value type exposing it as IRenderViewPort; the handle, size
 * and Render call all pass straight to the wrapped view port.
 */
using System;

using Selmevex.Core.Framework;

namespace Selmevex.Core.Component.Render.Implementation
{
    public struct RenderViewPort : IRenderViewPort
    {
        #region Constructors
        /// <summary>
        /// Builds the wrapped view port from the window handle and size.
        /// </summary>
        public RenderViewPort(IntPtr HWND, int width, int height)
            : this(new SelmevexSG.SGViewPort(HWND, width, height))
        {
        }

        RenderViewPort(SelmevexSG.SGViewPort viewPort)
        {
            this.viewPort = viewPort;
        }
        #endregion

        /// <summary>
        /// Lets callers wrap a view port they already have, since the constructor taking one is
        /// private.
        /// </summary>
        public static explicit operator RenderViewPort(SelmevexSG.SGViewPort inViewPort)
        {
            return new RenderViewPort(inViewPort);
        }

        #region IRenderViewPort Members

        public IntPtr Handle
        {
            get { return viewPort.HWND; }
        }

        public int Width
        {
            get { return viewPort.Width; }
        }

        public int Height
        {
            get { return viewPort.Height; }
        }

        /// <summary>
        /// Draws through the wrapped view port.
        /// </summary>
        public void Render(bool disableError)
        {
            viewPort.Render(disableError);
        }
        #endregion

        /// <summary>
        /// Only field; every member reads through it.
        /// </summary>
        SelmevexSG.SGViewPort viewPort;
    }
}
