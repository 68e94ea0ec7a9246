/*
 * Runs a pick at a screen point against an IRenderer and packs the result, or the reasons it could
 * not pick, into a RenderPickToolOutputArgs. The renderer is set once at construction, and each
 * ExecuteTool call gathers error text, setting Success from whether any was gathered.
 */
using System;
using System.Text;

using Selmevex.Core.Framework;
using Selmevex.Core.Framework.ToolKits;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    public class RenderPickTool
    {
        #region Constructor

        public RenderPickTool(IRenderer renderer)
        {
            renderTarget = renderer;
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Returns an IOutputArgs holding the outcome of the operation.
        /// </summary>
        /// <param name="pickMode"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public IOutputArgs ExecuteTool(EPickMode pickMode, int x, int y)
        {
            // Collects every problem message; any text here later marks the call as failed.
            StringBuilder error = new StringBuilder();
            RenderPickToolOutputArgs outputArgs = new RenderPickToolOutputArgs();

            if (renderTarget != null)
            {
                // With mode none no pick is attempted, and the call fails with ObjectId 0.
                if (pickMode != EPickMode.ePickMode_none)
                {
                    // Fields are copied from the pick as they are, and since this branch adds no
                    // error text, the call reports success.
                    PickInfo pickInfo = renderTarget.PickObject(pickMode, x, y);

                    outputArgs.Type = pickInfo.Type;
                    outputArgs.ObjectId = pickInfo.ObjectId;
                    outputArgs.OwnerId = pickInfo.OwnerId;
                    outputArgs.Pid = pickInfo.Pid;
                }
                else
                {
                    error.Append("Pick Mode is set to none. So no object was selected.\n");
                    outputArgs.ObjectId = 0;
                }
            }
            else
            {
                // Only Success and ErrorMessage are then set on the result.
                error.Append("Render target is null.\n");
            }

            if (error.Length > 0)
            {
                outputArgs.Success = false;
                outputArgs.ErrorMessage = error.ToString();
            }
            else
            {
                outputArgs.Success = true;
                outputArgs.ErrorMessage = String.Empty;
            }

            return outputArgs;
        }
        #endregion

        #region Private Members
        private readonly IRenderer renderTarget;
        #endregion
    }
}
