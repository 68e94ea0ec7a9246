using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.CustomEventArgs;
using Selmevex.Core.Framework.Utility.Extensions;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using SceneGraphRenderer;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// This class provides access to the Render Target, and delegation functions to
    /// perform the various render functions. It also maintains information such as the
    /// currently loaded geometry.
    /// </summary>
    public class RenderToolkit : IRenderToolkit
    {
        /// <summary>
        /// Only the occurrence add/remove handlers check this flag; HandleDocumentModified updates
        /// the scene regardless.
        /// </summary>
        private bool bDontRespondToDocUpdateNotifications;

        private IDocument m_currentDocument;
        private IRenderer m_renderTarget;

        /// <summary>
        /// Constructor
        /// </summary>
        public RenderToolkit()
        {
            bDontRespondToDocUpdateNotifications = false;
        }

        /// <summary>
        /// Gets or sets whether we should respond to notifications.
        /// </summary>
        public bool IgnoreDocumentUpdateNotifications
        {
            set
            {
                bDontRespondToDocUpdateNotifications = value;
            }
        }

        /// <summary>
        /// Gets the current CAD document associated with the currently built scene.
        /// </summary>
        public IDocument GetDocument()
        {
            return m_currentDocument;
        }

        /// <summary>
        /// Gets or sets the renderer that is used to render the scene
        /// </summary>
        public IRenderer RenderTarget
        {
            get
            {
                return m_renderTarget;
            }

            set
            {
                m_renderTarget = value;
            }
        }

        /// <summary>
        /// Sets the current document and builds a scene behind the scenes.
        /// </summary>
        /// <param name="inDocument">The CAD document to build a scene from.</param>
        /// <param name="inSharedScene">Whether the scene is configured to be shared.</param>
        public void SetDocument(IDocument inDocument, bool inSharedScene)
        {
            // In shared mode no event handlers are attached and the previous scene is not cleared;
            // the caller must call SetDocument again to refresh it.
            if (inSharedScene)
            {
                // A shared scene only gets built if needed.
                // The current document stored internally is
                // not set, since the associated scene may
                // not be up to date with the given document.
                m_currentDocument = null;

                // Check that we have a valid document.
                if (inDocument == null)
                {
                    // Then we are simply disconnecting from the current scene, done with the 
                    // render - turntable loop
                    return;
                }

                // Non-CAD documents or a missing renderer leave m_currentDocument null, so
                // GetDocument reports no scene.
                var cadDocument = inDocument as ICadDocument;
                if (cadDocument != null && RenderTarget != null)
                {
                    RenderTarget.BuildScene(cadDocument);
                }
                else
                {
                    return;
                }

                // Hold onto a local copy of the current EBA as it is assumed that if
                // a shared scene is being used, the caller expects a subsequent call
                // to SetDocument() to load update the scene based on the new document.
                m_currentDocument = inDocument;
            }
            else
            {
                // If the graph is not configured to be shared, then the
                // standard set document is carried out.
                SetDocument(inDocument);
            }
        }

        /// <summary>
        /// Sets the current document and builds a scene behind the scenes.
        /// </summary>
        /// <param name="inDocument">The CAD document to build a scene from.</param>
        /// <returns>
        /// true if the document was successfully set, false otherwise.
        /// </returns>
        public bool SetDocument(IDocument inDocument)
        {
            // Remove the previous document.
            var remove = RemoveCurrentDocument();

            // Check that we have a valid document.
            if (inDocument == null)
            {
                // Then we are simply disconnecting from the current scene, done with the 
                // render - turntable loop
                return remove;
            }

            // RemoveCurrentDocument always returns true, so this branch is taken whenever a
            // renderer is set; the log only fires when RenderTarget is null.
            if (remove && RenderTarget != null)
            {
                // Then use this to build a new scene
                ICadDocument doc = inDocument as ICadDocument;
                if (doc != null)
                {
                    RenderTarget.BuildScene(doc);
                    // Handlers are attached only after the scene is built, so no update reaches
                    // the renderer for a scene that does not exist yet.
                    doc.DocumentModified += HandleDocumentModified;      // For updates
                    doc.GetProduct().OccurrenceAdded += OnOccurrenceAddedHandler;
                    doc.GetProduct().OccurrenceRemoved += OnOccurrenceRemovedHandler;

                    m_currentDocument = inDocument;
                    return true;
                }
            }
            else
            {
                LoggingDocument.Instance.Log(LoggingLevel.Debug, "error", "RenderToolkit scene is null.");
            }
            
            return false;
        }

        /// <summary>
        /// Remove the current document.
        /// </summary>
        /// <returns>
        /// True if it was removed.
        /// </returns>
        private bool RemoveCurrentDocument()
        {
            // Handlers are detached from the old document before clearing, so its later edits no
            // longer reach the new scene.
            if (GetDocument() is ICadDocument currentDocument)
            {
                currentDocument.DocumentModified -= HandleDocumentModified;      // For updates
                currentDocument.GetProduct().OccurrenceAdded -= OnOccurrenceAddedHandler;
                currentDocument.GetProduct().OccurrenceRemoved -= OnOccurrenceRemovedHandler;
            }

            // SetDocument calls this before checking RenderTarget, so a null renderer is skipped
            // here and SetDocument logs it.
            RenderTarget?.ClearScene();

            m_currentDocument = null;

            return true;
        }

        private void HandleDocumentModified(object refObject, DocUpdateArgs eventArgs)
        {
            if (eventArgs != null)
            {
                // Document update 
                // convert Docupdate enumeration to enum recognized by SceneGraphRenderer
                if (eventArgs.UpdateType == DocUpdateType.SetOccurrenceEvaluatedProducts)
                {
                    // skip updating the scene for any modifications to evaluated products (as we don't do anything with them yet)
                    return;
                }
                // Update types missing from this map, including occurrence additions, fall back to
                // LoadGeom, which reloads geometry for the given ids.
                var sgMode = new Dictionary<DocUpdateType, EUpdateSceneMode>()
                {
                    {DocUpdateType.RemoveOccurrences, EUpdateSceneMode.RemoveOccurrences},
                    {DocUpdateType.SetOccurrencePlacementData, EUpdateSceneMode.SetOccurrencePlacementData},
                    {DocUpdateType.SetOccurrenceVisibilityData, EUpdateSceneMode.SetOccurrenceVisibilityData},
                    {DocUpdateType.NotifyAllViewDependentDataChanged, EUpdateSceneMode.NotifyAllViewDependentDataChanged},
                    {DocUpdateType.NotifyAllViewIndependentDataChanged, EUpdateSceneMode.NotifyAllViewIndependentDataChanged}
                };
                
                var smode = sgMode.AtOrFallback(eventArgs.UpdateType, EUpdateSceneMode.LoadGeom);
                RenderTarget.UpdateScene(eventArgs.OwnerId, eventArgs.EntityIds, (ICadDocument) GetDocument(), smode);
            }
        }

        private void OnOccurrenceAddedHandler(object sender, EntityIdEventArgs args)
        {
            if (bDontRespondToDocUpdateNotifications)
            {
                return;
            }

            // A single-item list because the renderer's update API takes a collection of
            // occurrence ids.
            var occurrences = new List<int> { args.EntityId } ;
            RenderTarget.UpdateScene(null, occurrences, sender as ICadDocument, EUpdateSceneMode.AddOccurrences);
        }

        private void OnOccurrenceRemovedHandler(object sender, RemoveOccurrenceEventArgs args)
        {
            if (bDontRespondToDocUpdateNotifications)
            {
                return;
            }
            //deselect first
            RenderTarget.HighlightObject(args.EntityId, EHighlightMode.DeselectParentAndAllChildren, EHighlightStyle.Selection, ((ICadDocument)sender).GetProduct());
            // The occurrence is deselected before removal so no selection highlight is left
            // pointing at a removed object.
            var occurrences = new List<int> { args.EntityId };
            RenderTarget.UpdateScene(null, occurrences, sender as ICadDocument, EUpdateSceneMode.RemoveOccurrences);
        }

        /// <summary>
        /// Gets the cached render toolkit, creating and caching a new one if none exists.
        /// </summary>
        public static IRenderToolkit GetCachedCopy()
        {
            // Do not use CoreToolkitFactory CreateInstance method so we don’t trigger events that create a infinit loop
            var cachedCopy = (IRenderToolkit)CoreToolkitFactory.Instance.RenderToolkit;
            // The new toolkit is stored back directly so later calls return the same instance.
            if (cachedCopy == null)
            {
                cachedCopy = new RenderToolkit();
                CoreToolkitFactory.Instance.RenderToolkit = cachedCopy;
            }
            return cachedCopy;
        }
    }
}
