/*
 * Tests for the render layer: how RenderToolkit passes document edits to a renderer, how
 * RenderTargetFactory builds and caches render targets per port, the pick and trackball tools, the
 * viewport cast, the CefSharp context menu handler and the WCF message contract. Most toolkit
 * tests build the cube document from TestModel and attach an SgRenderTarget through a
 * RenderToolkit. They then change the model and read back the updates and highlights the renderer
 * recorded. Factory tests change static state (current port, data connector model, cached toolkit)
 * and restore it in finally blocks, so they rely on tests running one at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel.Description;
using BrowserExternalProcessWcf;
using CefSharp;
using SceneGraphRenderer;
using Selmevex.Core.Component.Render.Implementation;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.ToolKits;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.Utility.CustomEventArgs;
using SelmevexSG;
using Xunit;
using Port = SceneGraphRenderer.TestBrowserExternalProcessManager.BrowserExternalProcessPort;

namespace Selmevex.Render.Tests
{
    /// <summary>
    /// Each test builds its own document and renderer; only the factory singletons and the port
    /// manager are shared, and each test that changes them puts them back.
    /// </summary>
    public class ToolkitTests
    {
        // Job 1: RenderToolkit.

        [Fact]
        public void SetDocument_BuildsSceneAndForwardsPlacementEdits()
        {
            var document = TestModel.CubeDocument(out var part, out _);
            var renderer = NewRenderer();
            var toolkit = new RenderToolkit { RenderTarget = renderer };

            // SetDocument returns true only because a renderer is set; the test also expects it to
            // build the scene and subscribe to the document's notifications.
            Assert.True(toolkit.SetDocument(document));
            // The first argument, 7, must come back unchanged as the update's OwnerId, and the
            // occurrence's id must be the only entity id.
            TestModel.OccurrenceOf(part).NotifyObservers(7, DocUpdateType.SetOccurrencePlacementData);

            Assert.Same(document, renderer.SceneDocument);
            // Exactly one update is expected, so building the scene during SetDocument must not
            // add to SceneUpdates.
            var update = Assert.Single(renderer.SceneUpdates);
            Assert.Equal(EUpdateSceneMode.SetOccurrencePlacementData, update.Mode);
            Assert.Equal(7, update.OwnerId);
            Assert.Equal(new[] { TestModel.OccurrenceOf(part).Id }, update.EntityIds);
            Assert.Same(document, update.Document);
        }

        /// <summary>
        /// ViewFlashing has no direct mapping and is expected to fall back to LoadGeom;
        /// SetOccurrenceEvaluatedProducts is expected to send nothing, which leaves LastSceneUpdate
        /// null.
        /// </summary>
        [Theory]
        [InlineData(DocUpdateType.ViewFlashing, EUpdateSceneMode.LoadGeom)]
        [InlineData(DocUpdateType.SetOccurrenceEvaluatedProducts, null)]
        public void DocumentEdit_OutsideTheMap_FallsBackOrIsSkipped(DocUpdateType type, EUpdateSceneMode? expected)
        {
            var document = TestModel.CubeDocument(out var part, out _);
            var renderer = Attach(document);

            TestModel.OccurrenceOf(part).NotifyObservers(null, type);

            // The null-conditional turns a missing update into a null mode, so it compares equal
            // to the null expectation of the second case.
            Assert.Equal(expected, renderer.LastSceneUpdate?.Mode);
        }

        [Fact]
        public void AddedInstance_ReachesRendererAsAddOccurrences()
        {
            var document = TestModel.CubeDocument(out var part, out _);
            // The original id is taken before the second placement so the new occurrence can be
            // told apart from it.
            var oldOccurrence = TestModel.OccurrenceOf(part).Id;
            var renderer = Attach(document);

            AddInstance(document, part);

            var update = Assert.Single(renderer.SceneUpdates);
            Assert.Equal(EUpdateSceneMode.AddOccurrences, update.Mode);
            Assert.Same(document, update.Document);
            var newOccurrence = Assert.Single(update.EntityIds);
            // After the rebuild the part has two occurrences, and the single entity in the update
            // must be the one that is not the original.
            Assert.Contains(newOccurrence, part.Occurrences.Select(o => o.Id).Where(id => id != oldOccurrence));
        }

        [Fact]
        public void RemovedInstance_DeselectsThenRemovesOccurrence()
        {
            var document = TestModel.CubeDocument(out var part, out var instance);
            var occurrenceId = TestModel.OccurrenceOf(part).Id;
            var renderer = NewRenderer();
            var calls = new List<string>();
            // The toolkit gets the proxy instead of the renderer, so the name of each IRenderer
            // call is recorded before it reaches the real SgRenderTarget. That target still
            // records highlights and updates for the checks below. The cast is needed because
            // GetTransparentProxy returns object.
            new RenderToolkit { RenderTarget = (IRenderer)new CallRecorder(renderer, calls).GetTransparentProxy() }.SetDocument(document);
            // Calls made while attaching are dropped so only those caused by the removal remain.
            calls.Clear();

            document.GetProduct().RootAssembly.RemoveInstance(instance);
            document.GetProduct().RebuildOccurrenceTree();

            // The order matters: the occurrence and its children are deselected before the
            // occurrence leaves the scene.
            Assert.Equal(new[] { "HighlightObject", "UpdateScene" }, calls);
            var highlight = Assert.Single(renderer.Highlights);
            Assert.Equal(occurrenceId, highlight.Id);
            Assert.Equal(EHighlightMode.DeselectParentAndAllChildren, highlight.Mode);
            var update = Assert.Single(renderer.SceneUpdates);
            Assert.Equal(EUpdateSceneMode.RemoveOccurrences, update.Mode);
            Assert.Equal(new[] { occurrenceId }, update.EntityIds);
        }

        [Fact]
        public void IgnoreDocumentUpdateNotifications_StopsAddAndRemoveUpdates()
        {
            var document = TestModel.CubeDocument(out var part, out var instance);
            var renderer = NewRenderer();
            // The flag is set in the initializer, before SetDocument attaches anything.
            var toolkit = new RenderToolkit { RenderTarget = renderer, IgnoreDocumentUpdateNotifications = true };
            toolkit.SetDocument(document);

            AddInstance(document, part);
            document.GetProduct().RootAssembly.RemoveInstance(instance);
            document.GetProduct().RebuildOccurrenceTree();

            // Both lists must stay empty, so neither the added nor the removed instance reaches
            // the renderer.
            Assert.Empty(renderer.SceneUpdates);
            Assert.Empty(renderer.Highlights);
        }

        [Fact]
        public void SetDocument_AnotherOrNull_DetachesPreviousDocument()
        {
            var first = TestModel.CubeDocument(out var firstPart, out _);
            var second = TestModel.CubeDocument(out _, out _);
            var renderer = NewRenderer();
            var toolkit = new RenderToolkit { RenderTarget = renderer };
            toolkit.SetDocument(first);

            // Switching documents must unhook the first one; edits and new instances on it
            // afterwards must produce no update.
            Assert.True(toolkit.SetDocument(second));
            TestModel.OccurrenceOf(firstPart).NotifyObservers(null, DocUpdateType.SetOccurrencePlacementData);
            AddInstance(first, firstPart);
            Assert.Empty(renderer.SceneUpdates);

            // Passing null still returns true and is expected to clear the renderer's scene
            // document as well as the toolkit's.
            Assert.True(toolkit.SetDocument(null));
            Assert.Null(renderer.SceneDocument);
            Assert.Null(toolkit.GetDocument());
        }

        [Fact]
        public void SharedScene_BuildsWithoutHandlers_AndIgnoresNonCadDocument()
        {
            var document = TestModel.CubeDocument(out var part, out _);
            var renderer = NewRenderer();
            var toolkit = new RenderToolkit { RenderTarget = renderer };

            // With the second argument true the scene is built and the document is kept, but per
            // the assertions below no handlers are attached, so later edits send no updates.
            toolkit.SetDocument(document, true);
            Assert.Same(document, renderer.SceneDocument);
            Assert.Same(document, toolkit.GetDocument());
            TestModel.OccurrenceOf(part).NotifyObservers(null, DocUpdateType.SetOccurrencePlacementData);
            AddInstance(document, part);
            Assert.Empty(renderer.SceneUpdates);

            // A CadScriptDocument is not a CadDocument; passing it leaves the toolkit with no
            // document even though the cube document was set before.
            toolkit.SetDocument(new CadScriptDocument(), true);
            Assert.Null(toolkit.GetDocument());
        }

        [Fact]
        public void SetDocument_WithoutRenderer_LogsAndReturnsFalse()
        {
            var document = TestModel.CubeDocument(out _, out _);
            // LoggingDocument is a shared singleton, so only the entries added after this count
            // are checked.
            var before = LoggingDocument.Instance.Entries.Count;

            Assert.False(new RenderToolkit().SetDocument(document));

            // Exactly one new entry is expected, and its text must match exactly.
            Assert.Equal("RenderToolkit scene is null.", Assert.Single(LoggingDocument.Instance.Entries.Skip(before)).Text);
        }

        [Fact]
        public void GetCachedCopy_ReturnsOneToolkitKeptInFactory()
        {
            // The factory is a singleton, so its cached toolkit is saved here and restored in
            // finally.
            var saved = CoreToolkitFactory.Instance.RenderToolkit;
            try
            {
                // Clearing the cache forces GetCachedCopy to create a toolkit on the first call.
                CoreToolkitFactory.Instance.RenderToolkit = null;

                var first = RenderToolkit.GetCachedCopy();

                // The first call must store its toolkit in the factory, and the second must return
                // that same instance.
                Assert.Same(first, CoreToolkitFactory.Instance.RenderToolkit);
                Assert.Same(first, RenderToolkit.GetCachedCopy());
            }
            finally
            {
                CoreToolkitFactory.Instance.RenderToolkit = saved;
            }
        }

        // Job 2: RenderTargetFactory.

        [Fact]
        public void ExecuteTool_WithBrowser_BuildsTargetReadingRecipeAtUseTime()
        {
            var browser = new BrowserOffScreen(false, 0);
            var factory = new RenderTargetFactory();
            // The model starts with one recipe and is given another after the target is built.
            var model = new DataConnectorModel { CadTransformerRecipe = new CadScriptDocument() };
            var later = new CadScriptDocument();

            WithPortAndModel(9501, model, () =>
            {
                // Building the target with a browser attaches RetrieveRecipe; the recipe is
                // swapped before that delegate is invoked.
                var target = factory.ExecuteTool(browser);
                model.CadTransformerRecipe = later;

                // Getting the later recipe shows that the delegate reads the model when it is
                // called, not when the target is built.
                Assert.Same(later, target.RetrieveRecipe());
                return target;
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ExecuteTool_WithoutRecipe_AttachesNoRetrieveRecipe(bool withModel)
        {
            var model = withModel ? new DataConnectorModel() : null;

            // The theory covers both a null model and a model without a recipe; either must leave
            // RetrieveRecipe unset.
            var target = WithPortAndModel(9502, model, () => new RenderTargetFactory().ExecuteTool(new BrowserOffScreen(false, 0)));

            // The delegate itself is checked, not invoked.
            Assert.Null(target.RetrieveRecipe);
        }

        [Fact]
        public void ExecuteTool_InTestRun_KeepsOneTargetPerPort()
        {
            // Targets stay cached per port across tests, so each test uses ports no other test
            // uses. This keeps earlier targets from leaking in.
            var built = WithPortAndModel(9503, null, () => new RenderTargetFactory().ExecuteTool(new BrowserOffScreen(false, 0)));
            var first = TargetOnPort(9504);

            Assert.Same(built, TargetOnPort(9503));
            Assert.Same(first, TargetOnPort(9504));
            Assert.NotSame(built, first);
            // A target built without a browser argument gets a BrowserExternalProcess as its
            // browser.
            Assert.IsType<BrowserExternalProcess>(first.Browser);
        }

        [Fact]
        public void ExecuteTool_PortMarkedForDeletion_GetsFreshTarget()
        {
            var old = TargetOnPort(9505);
            var kept = TargetOnPort(9506);

            // Marking a port for deletion must make the next request on it build a new target and
            // clear the mark, while other ports keep their targets.
            TestBrowserExternalProcessManager.RenderTargetPortsToDelete.Add(new Port(9505));
            var fresh = TargetOnPort(9505);

            Assert.NotSame(old, fresh);
            Assert.Empty(TestBrowserExternalProcessManager.RenderTargetPortsToDelete);
            // The fresh target is cached in turn, so asking again returns it.
            Assert.Same(fresh, TargetOnPort(9505));
            Assert.Same(kept, TargetOnPort(9506));
        }

        [Fact]
        public void BrowserExternalProcessReplaceInstance_SwapsBrowserInsideTarget()
        {
            var target = TargetOnPort(9507);
            var oldBrowser = target.Browser;

            // Replacing the instance changes only the browser; the cached target object on the
            // port stays the same.
            new RenderTargetFactory().BrowserExternalProcessReplaceInstance(new Port(9507), target);

            var browser = Assert.IsType<BrowserExternalProcess>(target.Browser);
            Assert.NotSame(oldBrowser, browser);
            Assert.Same(target, TargetOnPort(9507));
        }

        // Job 3: RenderPickTool.

        [Fact]
        public void PickTool_WithScene_ReturnsPickedOccurrence()
        {
            var document = TestModel.CubeDocument(out var part, out _);
            var renderer = NewRenderer();
            // The scene is built straight on the renderer, with no toolkit involved.
            renderer.BuildScene(document);

            // ExecuteTool returns a more general type; IsAssignableFrom checks the type and casts
            // it in one step.
            var result = Assert.IsAssignableFrom<IRenderPickToolOutputArgs>(
                new RenderPickTool(renderer).ExecuteTool(EPickMode.ePickMode_part, 10, 20));

            Assert.True(result.Success);
            Assert.Equal(PickType.Part, result.Type);
            Assert.Equal(TestModel.OccurrenceOf(part).Id, result.ObjectId);
            Assert.Equal(part.Id, result.OwnerId);
            // The cube's faces carry FacePids 1 to 6, and this pick is expected to report 1.
            Assert.Equal(1, result.Pid);
            // The x and y passed to the tool must reach the renderer as one Point.
            Assert.Equal(new Point(10, 20), renderer.LastPickPosition);
        }

        [Theory]
        [InlineData(true, "Pick Mode is set to none. So no object was selected.\n")]
        [InlineData(false, "Render target is null.\n")]
        public void PickTool_NoneModeOrNoRenderer_FailsWithMessage(bool withRenderer, string message)
        {
            var renderer = NewRenderer();
            renderer.BuildScene(TestModel.CubeDocument(out _, out _));
            // Each case isolates one failure: none mode with a renderer, or a normal mode with no
            // renderer.
            var tool = new RenderPickTool(withRenderer ? renderer : null);

            var result = (IRenderPickToolOutputArgs)tool.ExecuteTool(withRenderer ? EPickMode.ePickMode_none : EPickMode.ePickMode_part, 10, 20);

            Assert.False(result.Success);
            // The expected messages end with a newline.
            Assert.Equal(message, result.ErrorMessage);
        }

        // Job 4: RenderTrackBallTool.

        [Theory]
        [InlineData(ERenderManipulatorMode.Rotate)]
        [InlineData(ERenderManipulatorMode.Pan)]
        [InlineData(ERenderManipulatorMode.Zoom)]
        [InlineData(ERenderManipulatorMode.Marquee)]
        public void TrackBall_MouseDownMoveUp_DrivesDrag(ERenderManipulatorMode mode)
        {
            var renderer = NewRenderer();
            var tool = new RenderTrackBallTool(renderer);

            // MouseDown starts a drag on the renderer holding the mode and the start point.
            Assert.True(tool.ExecuteTool(mode, 10, 20, EUserAction.MouseDown).Success);
            Assert.Equal(mode, renderer.ActiveCameraDrag.Mode);
            Assert.Equal(new Point(10, 20), renderer.ActiveCameraDrag.Start);

            // MouseMotion moves only the drag's last point; the start stays at (10, 20).
            Assert.True(tool.ExecuteTool(mode, 30, 40, EUserAction.MouseMotion).Success);
            Assert.Equal(new Point(30, 40), renderer.ActiveCameraDrag.Last);

            // MouseUp ends the drag: the active one is cleared and kept as LastCameraDrag with the
            // final point (50, 60).
            Assert.True(tool.ExecuteTool(mode, 50, 60, EUserAction.MouseUp).Success);
            Assert.Null(renderer.ActiveCameraDrag);
            Assert.Equal(new Point(50, 60), renderer.LastCameraDrag.Last);
        }

        [Theory]
        [InlineData(true, ERenderManipulatorMode.Rotate, EUserAction.None, "No user action.\n")]
        [InlineData(true, ERenderManipulatorMode.None, EUserAction.MouseDown, "Camera mode is not set.\n")]
        [InlineData(false, ERenderManipulatorMode.Rotate, EUserAction.MouseDown, "Render target is null.\n")]
        public void TrackBall_InvalidInput_FailsWithMessage(bool withRenderer, ERenderManipulatorMode mode, EUserAction action, string message)
        {
            var renderer = NewRenderer();

            var result = new RenderTrackBallTool(withRenderer ? renderer : null).ExecuteTool(mode, 10, 20, action);

            Assert.False(result.Success);
            Assert.Equal(message, result.ErrorMessage);
            // A failed call must not start a drag; in the no-renderer case the renderer was never
            // given to the tool.
            Assert.Null(renderer.ActiveCameraDrag);
        }

        // Job 5: RenderViewPort.

        [Fact]
        public void RenderViewPort_WrapsWindowAndDrawsThroughViewPort()
        {
            var sgViewPort = new SGViewPort(new IntPtr(7), 320, 200);
            // The explicit conversion wraps the SGViewPort, so calls through the interface reach
            // it.
            IRenderViewPort cast = (RenderViewPort)sgViewPort;

            cast.Render(true);
            cast.Render(false);

            // Rendering with true and with false must each draw one frame.
            Assert.Equal(2, sgViewPort.FrameCount);
        }

        // Job 6: DisabledCefSharpContextMenu.

        [Fact]
        public void DisabledContextMenu_EmptiesMenuAndHandlesNothing()
        {
            // Two items are added so that clearing the menu can be seen.
            var menu = new MenuModel();
            menu.AddItem(CefMenuCommand.Back, "Back");
            menu.AddItem(CefMenuCommand.Print, "Print");
            var handler = new DisabledCefSharpContextMenu();

            // The browser, frame and parameter arguments are null; only the menu model is used.
            handler.OnBeforeContextMenu(null, null, null, null, menu);

            Assert.Equal(0, menu.Count);
            // Both return false, so the handler neither runs its own menu nor handles any command,
            // and the menu it left is empty.
            Assert.False(handler.RunContextMenu(null, null, null, null, menu, null));
            Assert.False(handler.OnContextMenuCommand(null, null, null, null, CefMenuCommand.Copy, CefEventFlags.None));
        }

        // Job 7: IMessageService.

        [Fact]
        public void MessageService_ContractHasOperationsAndKnownTypes()
        {
            // GetContract reads the operations and known types from the WCF attributes on the
            // interface.
            var contract = ContractDescription.GetContract(typeof(IMessageService));

            // The names are sorted ordinally, so the check does not depend on declaration order.
            Assert.Equal(
                new[] { "BrowserIsReady", "InnerCall", "Ping", "StartDataMemoryStream", "WriteToDataMemoryStream" },
                contract.Operations.Select(o => o.Name).OrderBy(n => n, StringComparer.Ordinal));
            // Known types are checked only on InnerCall, which must list exactly 16, including
            // jagged and nested generic types.
            var knownTypes = contract.Operations.Find("InnerCall").KnownTypes;
            Assert.Equal(16, knownTypes.Count);
            Assert.Contains(typeof(double[][]), knownTypes);
            Assert.Contains(typeof(List<List<Dictionary<string, double>>>), knownTypes);
        }

        /// <summary>
        /// The toolkit is not kept, yet callers still see updates after this returns, so its
        /// subscriptions on the document keep it attached.
        /// </summary>
        private static SgRenderTarget Attach(CadDocument document)
        {
            var renderer = NewRenderer();
            new RenderToolkit { RenderTarget = renderer }.SetDocument(document);
            return renderer;
        }

        private static SgRenderTarget NewRenderer()
        {
            return new SgRenderTarget(new BrowserOffScreen(false, 0), null);
        }

        // Places the part a second time under the root and rebuilds the tree.
        private static void AddInstance(CadDocument document, ICadPart part)
        {
            var product = document.GetProduct();
            var instance = product.CreateCadInstance();
            instance.ReferencedEntity = part;
            product.RootAssembly.AddInstance(instance);
            // The rebuild is what creates the occurrence for the new instance.
            product.RebuildOccurrenceTree();
        }

        private static SgRenderTarget TargetOnPort(int port)
        {
            // Calling ExecuteTool with no browser asks for the target cached on the port, with no
            // data connector model set.
            return WithPortAndModel(port, null, () => new RenderTargetFactory().ExecuteTool());
        }

        // Runs a factory call on a port with a data connector model, restoring both after.
        private static SgRenderTarget WithPortAndModel(int port, DataConnectorModel model, Func<SgRenderTarget> call)
        {
            // Both the current port and the factory's model are static, so they are saved before
            // being changed.
            var savedPort = TestBrowserExternalProcessManager.CurrentPort;
            var savedModel = CoreToolkitFactory.Instance.DataConnectorModel;
            try
            {
                TestBrowserExternalProcessManager.CurrentPort = new Port(port);
                CoreToolkitFactory.Instance.DataConnectorModel = model;
                // The call's result is returned from inside try, so the finally block restores the
                // state even if the call throws.
                return call();
            }
            finally
            {
                TestBrowserExternalProcessManager.CurrentPort = savedPort;
                CoreToolkitFactory.Instance.DataConnectorModel = savedModel;
            }
        }

        // An IRenderer that notes the name of each call before handing it on to a target.
        private class CallRecorder : RealProxy
        {
            private readonly IRenderer m_target;
            private readonly List<string> m_calls;

            public CallRecorder(IRenderer target, List<string> calls)
                : base(typeof(IRenderer))
            {
                m_target = target;
                m_calls = calls;
            }

            public override IMessage Invoke(IMessage msg)
            {
                // Calls on the transparent proxy arrive as messages; for an interface proxy each
                // is a method call message.
                var call = (IMethodCallMessage)msg;
                // The name is recorded before the call is handed on, so the list keeps the order
                // in which the toolkit called the renderer.
                m_calls.Add(call.MethodName);
                var result = call.MethodBase.Invoke(m_target, call.Args);
                // The result goes back with no out arguments, which fits IRenderer calls that take
                // none by reference.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
