// Stand-in for the test support of the browser-hosted scene-graph renderer (SceneGraphRenderer), which
// is not rebuilt here: the port a test runs its external browser on, set by the test.
using System;
using System.Collections.Generic;

namespace SceneGraphRenderer
{
    /// <summary>
    /// Keeps track of the external browser processes of tests.
    /// </summary>
    public static class TestBrowserExternalProcessManager
    {
        /// <summary>
        /// The port of an external browser process; equal numbers are equal ports.
        /// </summary>
        public struct BrowserExternalProcessPort : IEquatable<BrowserExternalProcessPort>
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public BrowserExternalProcessPort(int number)
            {
                Number = number;
            }

            /// <summary>The port number.</summary>
            public int Number { get; }

            public bool Equals(BrowserExternalProcessPort other)
            {
                return Number == other.Number;
            }

            public override bool Equals(object obj)
            {
                return obj is BrowserExternalProcessPort other && Equals(other);
            }

            public override int GetHashCode()
            {
                return Number;
            }
        }

        /// <summary>
        /// The port the current test uses; a test sets it.
        /// </summary>
        public static BrowserExternalProcessPort CurrentPort { get; set; }

        /// <summary>
        /// Ports whose render targets are to be dropped, because their process was replaced.
        /// </summary>
        public static List<BrowserExternalProcessPort> RenderTargetPortsToDelete { get; } = new List<BrowserExternalProcessPort>();

        /// <summary>
        /// Returns the port the current test uses.
        /// </summary>
        public static BrowserExternalProcessPort GetBrowserExternalProcessPort()
        {
            return CurrentPort;
        }
    }

    /// <summary>
    /// Builds render targets for tests and swaps their browser when a process is replaced.
    /// </summary>
    public interface ITestBrowserExternalProcessRenderTargetFactory
    {
        /// <summary>
        /// Gives the render target the new browser of the process on that port.
        /// </summary>
        void BrowserExternalProcessReplaceInstance(TestBrowserExternalProcessManager.BrowserExternalProcessPort port, object renderTarget);
    }
}
