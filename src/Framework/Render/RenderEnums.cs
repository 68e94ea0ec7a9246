namespace Selmevex.Core.Framework
{
    /// <summary>
    /// How a hide or show call treats the descendants of the named occurrences.
    /// </summary>
    public enum EHideShowMode
    {
        /// <summary>Shows the occurrence only, not its descendants.</summary>
        apply_show_except_descendents,
        /// <summary>Shows the occurrence and all its descendants.</summary>
        apply_show_and_descendents,
        /// <summary>Hides the occurrence and all its descendants.</summary>
        apply_hide_and_descendents
    }

    /// <summary>
    /// The projection of the camera.
    /// </summary>
    public enum EViewProjectionMode
    {
        /// <summary>Perspective projection.</summary>
        Perspective,
        /// <summary>Orthographic projection.</summary>
        Orthographic
    }

    /// <summary>
    /// What changed in the document, as the renderer's scene update understands it.
    /// </summary>
    public enum EUpdateSceneMode
    {
        /// <summary>Reloads the geometry of the given entities.</summary>
        LoadGeom,
        /// <summary>Occurrences were added.</summary>
        AddOccurrences,
        /// <summary>Occurrences were removed.</summary>
        RemoveOccurrences,
        /// <summary>Occurrence placements changed.</summary>
        SetOccurrencePlacementData,
        /// <summary>Occurrence visibility changed.</summary>
        SetOccurrenceVisibilityData,
        /// <summary>All view dependent data changed.</summary>
        NotifyAllViewDependentDataChanged,
        /// <summary>All view independent data changed.</summary>
        NotifyAllViewIndependentDataChanged
    }
}
