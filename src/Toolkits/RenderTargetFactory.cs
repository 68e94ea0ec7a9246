/*
 * Creates and hands out SceneGraphRenderer render targets. Outside tests, one target is kept in a
 * static field that all factory instances share: the browser overload replaces it, and the
 * parameterless overload builds one over an off-screen browser only when none exists yet. Under
 * tests, targets are keyed by the port reported by TestBrowserExternalProcessManager. Ports queued
 * for deletion are dropped before each lookup, and a target's browser can be swapped for the
 * replacement instance of a port.
 */
using System.Collections.Generic;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;
using SceneGraphRenderer;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// Hooks SceneGraphRenderer onto a given IBrowserRenderer.
    /// </summary>
    public class RenderTargetFactory : ITestBrowserExternalProcessRenderTargetFactory
    {
        /// <summary>
        /// Static, so every factory instance sees the same target; ExecuteTool(browser) overwrites
        /// it and ExecuteTool() reuses it.
        /// </summary>
        private static SgRenderTarget m_renderTarget;
        /// <summary>
        /// Test-only map from port to target, also static and shared across instances.
        /// </summary>
        private static readonly Dictionary<TestBrowserExternalProcessManager.BrowserExternalProcessPort, SgRenderTarget>
            RenderTargetTestCollection = new Dictionary<TestBrowserExternalProcessManager.BrowserExternalProcessPort, SgRenderTarget>();


        /// <summary>
        /// Returns a SceneGraphRenderer render target for the given browser. Will cache the
        /// target, so calling this with the same browser will return the same target. Modifying
        /// the browser but not constructing a new target will lead to undefined behavior (and is thus
        /// prohibited).
        /// </summary>
        public SgRenderTarget ExecuteTool(IBrowserRenderer browser)
        {
            SgRenderTarget ret = null;
            if (browser != null)
            {
                // A new target is built on every call with a non-null browser, replacing whatever
                // the static field held before.
                m_renderTarget = new SgRenderTarget(browser, this);

                if (ApplicationInfo.IsTest())
                {
                    var key = TestBrowserExternalProcessManager.GetBrowserExternalProcessPort();
                    // Removing first lets the Add below succeed when the port already has a
                    // target, since Add throws on a duplicate key.
                    if (RenderTargetTestCollection.ContainsKey(key))
                    {
                        RenderTargetTestCollection.Remove(key);
                    }
                    RenderTargetTestCollection.Add(key, m_renderTarget);
                }

                // The recipe getter is attached only if a recipe exists now; the lambda reads the
                // model again on each call, so it returns whatever recipe is current then.
                if (CoreToolkitFactory.Instance.DataConnectorModel != null &&
                    CoreToolkitFactory.Instance.DataConnectorModel.CadTransformerRecipe != null)
                {
                    m_renderTarget.RetrieveRecipe =
                        () => (ICadScriptDocument)CoreToolkitFactory.Instance.DataConnectorModel.CadTransformerRecipe;
                }

                ret = m_renderTarget;
            }
            // Null when no browser was given.
            return ret;
        }

        /// <summary>
        /// Returns a SceneGraphRenderer render target.
        /// </summary>
        public SgRenderTarget ExecuteTool()
        {

            // Tests take the per-port path, and the static field is neither read nor set.
            if (ApplicationInfo.IsTest())
            {
                return ExecuteToolTest();
            }

            if (m_renderTarget == null)
            {
                var browser = new BrowserOffScreen(false, 0);
                // The off-screen browser finishes loading before a target is built on it.
                browser.WaitForBrowserToLoad();
                m_renderTarget = new SgRenderTarget(browser, this);
            }

            return m_renderTarget;
        }

        /// <summary>
        /// Returns a SceneGraphRenderer render target.
        /// Only used in tests.
        /// </summary>
        public SgRenderTarget ExecuteToolTest()
        {
            // Queued ports are purged first, so a deleted port gets a fresh target below instead
            // of its old one.
            RemoveDeletedRenderTargets();
            var key = TestBrowserExternalProcessManager.GetBrowserExternalProcessPort();
            if (!RenderTargetTestCollection.ContainsKey(key))
            {
                var browser = BrowserExternalProcess.Instance;
                RenderTargetTestCollection.Add(key,
                    new SgRenderTarget(browser, this));
            }
            return RenderTargetTestCollection[key];
        }

        private static void RemoveDeletedRenderTargets()
        {
            foreach (var portToDelete in TestBrowserExternalProcessManager.RenderTargetPortsToDelete)
            {
                if (RenderTargetTestCollection.ContainsKey(portToDelete))
                {
                    RenderTargetTestCollection.Remove(portToDelete);
                }
            }

            // Clearing the queue means each queued port is purged only once.
            TestBrowserExternalProcessManager.RenderTargetPortsToDelete.Clear();
        }

        /// <summary>
        /// The object is cast to SgRenderTarget, so any other type throws InvalidCastException.
        /// </summary>
        public void BrowserExternalProcessReplaceInstance(TestBrowserExternalProcessManager.BrowserExternalProcessPort port, object renderTarget)
        {
            ((SgRenderTarget)renderTarget).SetBrowser(BrowserExternalProcess.ReplaceInstance(port));
        }
    }
}
