// Stand-in for the browsers of the browser-hosted scene-graph renderer (SceneGraphRenderer), which is
// not rebuilt here: they only keep what they are told.
namespace SceneGraphRenderer
{
    /// <summary>
    /// A browser that hosts the scene-graph renderer.
    /// </summary>
    public interface IBrowserRenderer
    {
    }

    /// <summary>
    /// An off-screen browser in this process.
    /// </summary>
    public class BrowserOffScreen : IBrowserRenderer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public BrowserOffScreen(bool showDevTools, int remoteDebuggingPort)
        {
        }

        /// <summary>Whether WaitForBrowserToLoad was called.</summary>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Waits until the page is loaded.
        /// </summary>
        public void WaitForBrowserToLoad()
        {
            IsLoaded = true;
        }
    }

    /// <summary>
    /// A browser in an external process, reached through a port; tests share one instance.
    /// </summary>
    public class BrowserExternalProcess : IBrowserRenderer
    {
        private static IBrowserRenderer s_instance;

        /// <summary>
        /// Constructor.
        /// </summary>
        public BrowserExternalProcess(TestBrowserExternalProcessManager.BrowserExternalProcessPort port)
        {
            Port = port;
        }

        /// <summary>The port of the process.</summary>
        public TestBrowserExternalProcessManager.BrowserExternalProcessPort Port { get; }

        /// <summary>
        /// The shared browser; made for the current port on first use.
        /// </summary>
        public static IBrowserRenderer Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new BrowserExternalProcess(TestBrowserExternalProcessManager.GetBrowserExternalProcessPort());
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Makes a new browser for the port, makes it the shared one and returns it.
        /// </summary>
        public static IBrowserRenderer ReplaceInstance(TestBrowserExternalProcessManager.BrowserExternalProcessPort port)
        {
            s_instance = new BrowserExternalProcess(port);
            return s_instance;
        }
    }
}
