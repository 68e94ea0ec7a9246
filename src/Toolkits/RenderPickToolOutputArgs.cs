using System;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// This structure encapsulates the outputs of pick tool.
    /// </summary>
    public class RenderPickToolOutputArgs : CoreOutputArgs, IRenderPickToolOutputArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public RenderPickToolOutputArgs()
        {
            // ObjectId starts at 0 and FacePid at -1, so an unset face pid reads as "no valid
            // face" and never collides with a real pid.
            ObjectId = 0;
            // -1 is the marker for a pick without a valid face pid; consumers must test for it
            // before using the value as an index.
            FacePid = -1;
        }
        /// <summary>
        /// Gets or sets the id of the pick object.
        /// </summary>
        public int ObjectId { get; set; }

        /// <summary>
        /// Gets or sets the id of the owner component. This might be 0.
        /// </summary>
        public int OwnerId { get; set; }

        /// <summary>
        /// Gets or sets the face pid of the pick. -1 if the item which was picked did not
        /// have a valid face pid.
        /// </summary>
        public int FacePid { get; set; }

        /// <summary>
        /// Gets or sets the pid of the pick object.
        /// </summary>
        public int Pid { get; set; }

        /// <summary>
        /// Gets or sets the type of geometry that was picked.
        /// </summary>
        public PickType Type { get; set; }
    }
}
