namespace Selmevex.Core.Framework.Utility.CustomEventArgs
{
    /// <summary>
    /// What changed in a document when it raises DocumentModified.
    /// </summary>
    public enum DocUpdateType
    {
        /// <summary>Occurrences were removed.</summary>
        RemoveOccurrences,
        /// <summary>Occurrence placements changed.</summary>
        SetOccurrencePlacementData,
        /// <summary>Occurrence visibility changed.</summary>
        SetOccurrenceVisibilityData,
        /// <summary>All view dependent data changed.</summary>
        NotifyAllViewDependentDataChanged,
        /// <summary>All view independent data changed.</summary>
        NotifyAllViewIndependentDataChanged,
        /// <summary>The evaluated products of occurrences changed.</summary>
        SetOccurrenceEvaluatedProducts,
        /// <summary>The flashing state of occurrences changed.</summary>
        ViewFlashing,
        /// <summary>The view override colour or opacity of occurrences changed.</summary>
        ViewOverrideAppearance
    }
}
