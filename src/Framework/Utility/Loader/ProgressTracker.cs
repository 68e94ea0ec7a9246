namespace Selmevex.Core.Framework.Utility.Loader
{
    /// <summary>
    /// Keeps the progress of a long task: how many items, how many done, and the last status.
    /// </summary>
    public class ProgressTracker
    {
        /// <summary>The number of items the task has.</summary>
        public int ItemCount { get; private set; }

        /// <summary>The number of items finished since Init.</summary>
        public int FinishedCount { get; private set; }

        /// <summary>The last status text.</summary>
        public string Status { get; private set; }

        /// <summary>Starts counting a task of the given number of items.</summary>
        public void Init(int count)
        {
            ItemCount = count;
            FinishedCount = 0;
        }

        /// <summary>Sets the status text.</summary>
        public void SetStatus(string text)
        {
            Status = text;
        }

        /// <summary>Counts one item as finished.</summary>
        public void FinishedItem()
        {
            FinishedCount++;
        }
    }
}
