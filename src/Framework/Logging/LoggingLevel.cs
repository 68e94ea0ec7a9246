namespace Selmevex.Core.Framework.Logging
{
    /// <summary>
    /// The severity of a log entry.
    /// </summary>
    public enum LoggingLevel
    {
        /// <summary>Developer detail.</summary>
        Debug
    }
}
