// Stand-in for the browser-hosted scene-graph renderer (SceneGraphRenderer), which is not rebuilt here:
// the records SgRenderTarget keeps of what it was told, for a caller to read back.
using System.Collections.Generic;
using System.Drawing;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Toolkits;

namespace SceneGraphRenderer
{
    /// <summary>
    /// One UpdateScene call.
    /// </summary>
    public class SgSceneUpdate
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SgSceneUpdate(int? ownerId, List<int> entityIds, ICadDocument document, EUpdateSceneMode mode)
        {
            OwnerId = ownerId;
            EntityIds = entityIds;
            Document = document;
            Mode = mode;
        }

        public int? OwnerId { get; }

        public List<int> EntityIds { get; }

        public ICadDocument Document { get; }

        public EUpdateSceneMode Mode { get; }
    }

    /// <summary>
    /// One HighlightObject call.
    /// </summary>
    public class SgHighlight
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SgHighlight(int id, EHighlightMode mode)
        {
            Id = id;
            Mode = mode;
        }

        public int Id { get; }

        public EHighlightMode Mode { get; }
    }

    /// <summary>
    /// A camera drag: started by a mouse button down, moved by mouse moves.
    /// </summary>
    public class SgCameraDrag
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SgCameraDrag(ERenderManipulatorMode mode, Point start)
        {
            Mode = mode;
            Start = start;
            Last = start;
        }

        public ERenderManipulatorMode Mode { get; }

        public Point Start { get; }

        /// <summary>The last point the mouse was at.</summary>
        public Point Last { get; set; }
    }

    /// <summary>
    /// The view state that image capture replaces and restores.
    /// </summary>
    public class SgImageCaptureState
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public Color BackgroundTopColor { get; set; }

        public Color BackgroundBottomColor { get; set; }

        public RenderMode RenderMode { get; set; }
    }

    /// <summary>
    /// The image size of the last Prepare/UpdateSceneGraphStateForImageCapture call.
    /// </summary>
    public class SgImageCaptureSettings
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }
}
