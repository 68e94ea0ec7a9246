using System.Collections.Generic;

namespace Selmevex.Core.Framework.Logging.Documents
{
    /// <summary>
    /// Process-wide log that keeps its entries.
    /// </summary>
    public class LoggingDocument
    {
        private readonly List<LogEntry> m_entries = new List<LogEntry>();

        /// <summary>
        /// The one log of the process.
        /// </summary>
        public static LoggingDocument Instance { get; } = new LoggingDocument();

        /// <summary>
        /// A copy of the entries, oldest first.
        /// </summary>
        public IReadOnlyList<LogEntry> Entries
        {
            get { return m_entries.ToArray(); }
        }

        /// <summary>
        /// Adds an entry.
        /// </summary>
        public void Log(LoggingLevel level, string category, string text)
        {
            m_entries.Add(new LogEntry(level, category, text));
        }
    }

    /// <summary>
    /// One entry of the log.
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public LogEntry(LoggingLevel level, string category, string text)
        {
            Level = level;
            Category = category;
            Text = text;
        }

        /// <summary>The severity.</summary>
        public LoggingLevel Level { get; }

        /// <summary>The category.</summary>
        public string Category { get; }

        /// <summary>The message.</summary>
        public string Text { get; }
    }
}
