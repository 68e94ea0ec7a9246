namespace Selmevex.Core.Framework.ToolKits
{
    /// <summary>
    /// What a pick looks for.
    /// </summary>
    public enum EPickMode
    {
        /// <summary>No pick.</summary>
        ePickMode_none,
        /// <summary>Picks a part occurrence.</summary>
        ePickMode_part
    }
}
