using System.Text;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// A tool that is used to manipulate a camera associated with a given renderer.
    /// This tool is used to hook a trackball manipulator to a camera, such that it
    /// can move about an enclosing object.
    /// </summary>
    public class RenderTrackBallTool
    {
        // The renderer instance
        private readonly IRenderer m_renderer;

        /// <summary>
        /// Constructor
        /// </summary>
        public RenderTrackBallTool(IRenderer renderer)
        {
            m_renderer = renderer;
        }

        /// <summary>
        /// Executes the ToolkitTool API.
        /// </summary>
        /// <returns>Returns an IOutputArgs Object.</returns>
        public IOutputArgs ExecuteTool(ERenderManipulatorMode cameraMode, int x, int y, EUserAction userAction)
        {
            // Any text appended here marks the call as failed; an empty builder means success.
            StringBuilder strBuilder = new StringBuilder();
                if (m_renderer != null)
                {
                    // None is reported as a failure, while key actions and unhandled camera modes
                    // fall through and report success without doing anything.
                    if (userAction == EUserAction.None)
                    {
                        strBuilder.Append("No user action.\n");
                    }
                    else if (cameraMode != ERenderManipulatorMode.None)
                    {
                        // Then mouse action is camera manipulation
                        // mouse up
                        if (userAction == EUserAction.MouseUp)
                        {
                            // Mouse up ends the current drag whatever mode started it, so no mode
                            // check is needed.
                            m_renderer.SGMouseButtonUp(x, y);
                        }
                        else if (userAction == EUserAction.MouseDown)
                        {
                            // Then we check the mode enumeration to pick the correct
                            // manipulator
                            if (cameraMode == ERenderManipulatorMode.Pan)
                            {
                                // Then we pan around
                                m_renderer.SGMouseButtonDownPan(x, y);
                            }
                            else if (cameraMode == ERenderManipulatorMode.Rotate)
                            {
                                m_renderer.SGMouseButtonDownRotate(x, y);
                            }
                            else if (cameraMode == ERenderManipulatorMode.Zoom)
                            {
                                m_renderer.SGMouseButtonDownZoom(x, y);
                            }
                            else if (cameraMode == ERenderManipulatorMode.Marquee)
                            {
                                m_renderer.SGMouseButtonDownMarquee(x, y);
                            }
                        }
                        else if (userAction == EUserAction.MouseMotion)
                        {
                            m_renderer.SGMouseMove(x, y);
                        }
                    }
                    else
                    {
                        strBuilder.Append("Camera mode is not set.\n");
                    }
                }
                else
                {
                    strBuilder.Append("Render target is null.\n");
                }

                IOutputArgs response = new CoreOutputArgs();

                // The success flag is driven only by the collected messages, not by the renderer
                // calls themselves.
                if (strBuilder.Length > 0)
                {
                    response.Success = false;
                    response.ErrorMessage = strBuilder.ToString();
                }
                else
                {
                    response.Success = true;
                    response.ErrorMessage = string.Empty;
                }

                return response;
        }
    }
}
