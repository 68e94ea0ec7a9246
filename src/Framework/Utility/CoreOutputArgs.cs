namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Plain holder of a tool run's outcome.
    /// </summary>
    public class CoreOutputArgs : IOutputArgs
    {
        /// <summary>
        /// Whether the run succeeded.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// What went wrong; empty on success.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
