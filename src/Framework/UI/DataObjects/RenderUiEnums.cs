namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// What a mouse drag does to the camera.
    /// </summary>
    public enum ERenderManipulatorMode
    {
        /// <summary>No manipulation.</summary>
        None,
        /// <summary>Moves the camera sideways.</summary>
        Pan,
        /// <summary>Turns the camera about the model.</summary>
        Rotate,
        /// <summary>Moves the camera in and out.</summary>
        Zoom,
        /// <summary>Drags a selection rectangle.</summary>
        Marquee
    }

    /// <summary>
    /// Whether a highlight is set or cleared, and on what.
    /// </summary>
    public enum EHighlightMode
    {
        /// <summary>Clears the highlight of the occurrence and all its children.</summary>
        DeselectParentAndAllChildren
    }

    /// <summary>
    /// The look of a highlight.
    /// </summary>
    public enum EHighlightStyle
    {
        /// <summary>The selection highlight.</summary>
        Selection
    }
}
