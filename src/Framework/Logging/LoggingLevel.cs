namespace Selmevex.Core.Framework.Logging
{
    /// <summary>
    /// The severity of a log entry.
    /// </summary>
    public enum LoggingLevel
    {
        /// <summary>Developer detail.</summary>
        Debug,
        /// <summary>Information.</summary>
        Info,
        /// <summary>Something unexpected that was handled.</summary>
        Warning,
        /// <summary>A failure.</summary>
        Error
    }
}
