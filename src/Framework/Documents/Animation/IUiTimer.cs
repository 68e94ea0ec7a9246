using System;

namespace Selmevex.Core.Framework.Documents.Animation
{
    /// <summary>
    /// A timer that drives an animation by ticking while it is enabled.
    /// </summary>
    public interface IUiTimer
    {
        /// <summary>True between Start and Stop.</summary>
        bool Enabled { get; }

        /// <summary>Raised on each tick.</summary>
        event EventHandler<EventArgs> Tick;

        /// <summary>Starts ticking.</summary>
        void Start();

        /// <summary>Stops ticking.</summary>
        void Stop();
    }
}
