namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// The outcome of a tool run.
    /// </summary>
    public interface IOutputArgs
    {
        /// <summary>
        /// Whether the run succeeded.
        /// </summary>
        bool Success { get; set; }

        /// <summary>
        /// What went wrong; empty on success.
        /// </summary>
        string ErrorMessage { get; set; }
    }
}
