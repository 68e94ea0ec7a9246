// Stand-in for SgRenderTarget of the browser-hosted scene-graph renderer (SceneGraphRenderer), which is
// not rebuilt here. It draws nothing: it keeps what it is told so that a caller can read it back, picks
// the first visible part occurrence of its scene and captures its background colour.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Proxies;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.ToolKits;
using Selmevex.Core.Framework.Utility.Math;

namespace SceneGraphRenderer
{
    /// <summary>
    /// Renderer hosted in a browser; this stand-in records its state instead of drawing.
    /// </summary>
    public class SgRenderTarget : IRenderer
    {
        private const int DefaultWidth = 800;
        private const int DefaultHeight = 600;

        private readonly HashSet<int> m_visibleOccurrenceIds = new HashSet<int>();
        private readonly Dictionary<int, Matrix4x4> m_placements = new Dictionary<int, Matrix4x4>();
        private readonly Dictionary<int, Matrix4x4> m_coordinateSystems = new Dictionary<int, Matrix4x4>();
        private readonly Dictionary<int, Matrix4x4> m_animationPlacements = new Dictionary<int, Matrix4x4>();
        private readonly Dictionary<int, Matrix4x4> m_animationCoordinateSystems = new Dictionary<int, Matrix4x4>();
        private readonly List<SgSceneUpdate> m_sceneUpdates = new List<SgSceneUpdate>();
        private readonly List<SgHighlight> m_highlights = new List<SgHighlight>();
        private readonly bool[] m_clippingPlaneEnabled = new bool[6];
        private List<Plane3d> m_clippingPlanes = new List<Plane3d>();
        private RenderSettings m_renderSettings = new RenderSettings();
        private bool m_includeBodyOccurrencesWhenApplyingShow = true;
        private SgImageCaptureState m_savedImageCaptureState;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SgRenderTarget(IBrowserRenderer browser, ITestBrowserExternalProcessRenderTargetFactory factory)
        {
            Browser = browser;
            Factory = factory;
            Width = DefaultWidth;
            Height = DefaultHeight;
            BackgroundTopColor = Color.White;
            BackgroundBottomColor = Color.White;
            RenderMode = RenderMode.Shaded;
        }

        #region Read-back

        /// <summary>The browser that hosts the renderer.</summary>
        public IBrowserRenderer Browser { get; private set; }

        /// <summary>The factory that built this target.</summary>
        public ITestBrowserExternalProcessRenderTargetFactory Factory { get; }

        /// <summary>Gets the current CAD transformer recipe; null when none is attached.</summary>
        public Func<ICadScriptDocument> RetrieveRecipe { get; set; }

        /// <summary>The document the scene was built from; null when there is no scene.</summary>
        public ICadDocument SceneDocument { get; private set; }

        /// <summary>The ids of the visible occurrences.</summary>
        public IReadOnlyCollection<int> VisibleOccurrenceIds
        {
            get { return m_visibleOccurrenceIds; }
        }

        /// <summary>Placements by occurrence id.</summary>
        public IReadOnlyDictionary<int, Matrix4x4> Placements
        {
            get { return m_placements; }
        }

        /// <summary>Coordinate systems by occurrence id.</summary>
        public IReadOnlyDictionary<int, Matrix4x4> CoordinateSystems
        {
            get { return m_coordinateSystems; }
        }

        /// <summary>Animation placements by occurrence id.</summary>
        public IReadOnlyDictionary<int, Matrix4x4> AnimationPlacements
        {
            get { return m_animationPlacements; }
        }

        /// <summary>Animation coordinate systems by occurrence id.</summary>
        public IReadOnlyDictionary<int, Matrix4x4> AnimationCoordinateSystems
        {
            get { return m_animationCoordinateSystems; }
        }

        /// <summary>The camera last set.</summary>
        public ICameraSettings CameraSettings { get; private set; }

        /// <summary>The camera projection.</summary>
        public EViewProjectionMode ProjectionMode { get; private set; }

        /// <summary>The render mode.</summary>
        public RenderMode RenderMode { get; private set; }

        /// <summary>The render settings last set.</summary>
        public RenderSettings RenderSettings
        {
            get { return m_renderSettings; }
        }

        /// <summary>The clipping planes.</summary>
        public IReadOnlyList<Plane3d> ClippingPlanes
        {
            get { return m_clippingPlanes; }
        }

        /// <summary>The clipping box info; null when cleared.</summary>
        public ClippingPlaneInfo BoxClippingPlaneInfo { get; private set; }

        /// <summary>The image width.</summary>
        public int Width { get; private set; }

        /// <summary>The image height.</summary>
        public int Height { get; private set; }

        /// <summary>The top colour of the background gradient.</summary>
        public Color BackgroundTopColor { get; private set; }

        /// <summary>The bottom colour of the background gradient.</summary>
        public Color BackgroundBottomColor { get; private set; }

        /// <summary>All UpdateScene calls, oldest first.</summary>
        public IReadOnlyList<SgSceneUpdate> SceneUpdates
        {
            get { return m_sceneUpdates; }
        }

        /// <summary>The last UpdateScene call; null when none.</summary>
        public SgSceneUpdate LastSceneUpdate
        {
            get { return m_sceneUpdates.LastOrDefault(); }
        }

        /// <summary>All HighlightObject calls, oldest first.</summary>
        public IReadOnlyList<SgHighlight> Highlights
        {
            get { return m_highlights; }
        }

        /// <summary>The camera drag in progress; null when no button is down.</summary>
        public SgCameraDrag ActiveCameraDrag { get; private set; }

        /// <summary>The last drag a mouse up ended.</summary>
        public SgCameraDrag LastCameraDrag { get; private set; }

        /// <summary>The window position of the last pick.</summary>
        public Point LastPickPosition { get; private set; }

        /// <summary>The image size of the last image capture preparation or update.</summary>
        public SgImageCaptureSettings ImageCaptureSettings { get; private set; }

        /// <summary>Whether the saved state was put back since the last preparation.</summary>
        public bool ImageCaptureStateRestored { get; private set; }

        #endregion

        /// <summary>
        /// Moves the target to another browser, e.g. when a test's browser process was replaced.
        /// </summary>
        public void SetBrowser(IBrowserRenderer browser)
        {
            Browser = browser;
        }

        #region Scene

        public void BuildScene(ICadDocument document)
        {
            ClearScene();
            SceneDocument = document;
            m_visibleOccurrenceIds.UnionWith(SceneOccurrences().Select(o => o.Id));
        }

        public void ClearScene()
        {
            SceneDocument = null;
            m_visibleOccurrenceIds.Clear();
            m_placements.Clear();
            m_coordinateSystems.Clear();
            m_animationPlacements.Clear();
            m_animationCoordinateSystems.Clear();
        }

        public void UpdateScene(int? ownerId, List<int> entityIds, ICadDocument document, EUpdateSceneMode mode)
        {
            m_sceneUpdates.Add(new SgSceneUpdate(ownerId, entityIds, document, mode));
            if (entityIds != null && mode == EUpdateSceneMode.AddOccurrences)
            {
                m_visibleOccurrenceIds.UnionWith(entityIds);
            }
            else if (entityIds != null && mode == EUpdateSceneMode.RemoveOccurrences)
            {
                m_visibleOccurrenceIds.ExceptWith(entityIds);
                ResetPlacementMultiple(true, entityIds, true);
            }
        }

        public void HighlightObject(int id, EHighlightMode mode, EHighlightStyle style, ICadProduct product)
        {
            m_highlights.Add(new SgHighlight(id, mode));
        }

        /// <summary>
        /// Keeps the position, and returns the first visible part occurrence of the scene, with the pid of
        /// its part's first face (-1 without faces); an empty pick when there is none.
        /// </summary>
        public PickInfo PickObject(EPickMode pickMode, int x, int y)
        {
            LastPickPosition = new Point(x, y);
            var result = new PickInfo();
            if (pickMode == EPickMode.ePickMode_none)
            {
                return result;
            }

            var hit = SceneOccurrences().OfType<ICadPartOccurrence>()
                .FirstOrDefault(o => m_visibleOccurrenceIds.Contains(o.Id) && !o.IsDeleted);
            if (hit != null)
            {
                var mesh = hit.ReferencedPart.GetMesh();
                result.Type = PickType.Part;
                result.ObjectId = hit.Id;
                result.OwnerId = hit.ReferencedPart.Id;
                result.Pid = mesh != null && mesh.FaceCount > 0 ? mesh.GetFace(0).FacePid : -1;
            }

            return result;
        }

        #endregion

        #region Mouse

        public void SGMouseButtonDownPan(int x, int y)
        {
            ActiveCameraDrag = new SgCameraDrag(ERenderManipulatorMode.Pan, new Point(x, y));
        }

        public void SGMouseButtonDownRotate(int x, int y)
        {
            ActiveCameraDrag = new SgCameraDrag(ERenderManipulatorMode.Rotate, new Point(x, y));
        }

        public void SGMouseButtonDownZoom(int x, int y)
        {
            ActiveCameraDrag = new SgCameraDrag(ERenderManipulatorMode.Zoom, new Point(x, y));
        }

        public void SGMouseButtonDownMarquee(int x, int y)
        {
            ActiveCameraDrag = new SgCameraDrag(ERenderManipulatorMode.Marquee, new Point(x, y));
        }

        public void SGMouseMove(int x, int y)
        {
            if (ActiveCameraDrag != null)
            {
                ActiveCameraDrag.Last = new Point(x, y);
            }
        }

        public void SGMouseButtonUp(int x, int y)
        {
            if (ActiveCameraDrag != null)
            {
                ActiveCameraDrag.Last = new Point(x, y);
                LastCameraDrag = ActiveCameraDrag;
                ActiveCameraDrag = null;
            }
        }

        #endregion

        #region Image capture

        public void PrepareSceneGraphStateForImageCapture(bool restoreDefaultColors, int width, int height,
            ERenderMode screenMode, Color backgroundColor, Color crossSectionCapColor, RenderMode renderMode,
            bool pmiInFront, ReducedPointFont pointFont, bool removeUndesiredIllustrationLines)
        {
            m_savedImageCaptureState = new SgImageCaptureState
            {
                Width = Width,
                Height = Height,
                BackgroundTopColor = BackgroundTopColor,
                BackgroundBottomColor = BackgroundBottomColor,
                RenderMode = RenderMode
            };
            ImageCaptureStateRestored = false;
            UpdateSceneGraphStateForImageCapture(restoreDefaultColors, width, height, screenMode, backgroundColor,
                crossSectionCapColor, renderMode, pmiInFront, pointFont, removeUndesiredIllustrationLines);
        }

        public void UpdateSceneGraphStateForImageCapture(bool restoreDefaultColors, int width, int height,
            ERenderMode screenMode, Color backgroundColor, Color crossSectionCapColor, RenderMode renderMode,
            bool pmiInFront, ReducedPointFont pointFont, bool removeUndesiredIllustrationLines)
        {
            ImageCaptureSettings = new SgImageCaptureSettings { Width = width, Height = height };
            Width = width;
            Height = height;
            BackgroundTopColor = backgroundColor;
            BackgroundBottomColor = backgroundColor;
            // NotSet asks for no particular mode: the mode the scene has (e.g. a view's) stays.
            if (renderMode != RenderMode.NotSet)
            {
                RenderMode = renderMode;
            }
        }

        public void RestoreSceneGraphStateAfterImageCapture()
        {
            var saved = m_savedImageCaptureState;
            if (saved != null)
            {
                Width = saved.Width;
                Height = saved.Height;
                BackgroundTopColor = saved.BackgroundTopColor;
                BackgroundBottomColor = saved.BackgroundBottomColor;
                RenderMode = saved.RenderMode;
                ImageCaptureStateRestored = true;
            }
        }

        /// <summary>
        /// This stand-in has no levels of detail: nothing to do.
        /// </summary>
        public void SetForceRenderDetails(bool force)
        {
        }

        /// <summary>
        /// Nothing is pending in this stand-in.
        /// </summary>
        public void SyncRendererForTest()
        {
        }

        /// <summary>
        /// Returns a new bitmap of the current size filled with the top background colour.
        /// </summary>
        public Bitmap CaptureImage()
        {
            var bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(BackgroundTopColor);
            }
            return bitmap;
        }

        #endregion

        #region Settings and camera

        /// <summary>
        /// Returns a copy of the current settings.
        /// </summary>
        public RenderSettings GetRenderSettings()
        {
            return new RenderSettings
            {
                Wireframe = m_renderSettings.Wireframe,
                Transparent = m_renderSettings.Transparent
            };
        }

        public void SetRenderSettings(RenderSettings settings)
        {
            m_renderSettings = settings ?? new RenderSettings();
        }

        public void SetRenderMode(RenderMode renderMode)
        {
            RenderMode = renderMode;
        }

        public void SetCameraProjectionMode(EViewProjectionMode mode)
        {
            ProjectionMode = mode;
        }

        public void SetCameraWithSettings(ICameraSettings settings)
        {
            CameraSettings = settings;
        }

        public void Resize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public void SetBackgroundGradientTopColor(Color color)
        {
            BackgroundTopColor = color;
        }

        public void SetBackgroundGradientBottomColor(Color color)
        {
            BackgroundBottomColor = color;
        }

        /// <summary>
        /// This stand-in draws only on capture: nothing to do.
        /// </summary>
        public void Dirty()
        {
        }

        #endregion

        #region Visibility

        public void SetObjectVisibility(int id, EHideShowMode mode, bool redraw)
        {
            SetObjectVisibility(new List<int> { id }, mode, redraw);
        }

        /// <summary>
        /// Hides or shows the occurrences; descendants follow the occurrence tree of the scene's product.
        /// </summary>
        public void SetObjectVisibility(List<int> ids, EHideShowMode mode, bool redraw)
        {
            var children = ChildrenByParentId();
            foreach (var id in ids)
            {
                if (mode == EHideShowMode.apply_hide_and_descendents)
                {
                    m_visibleOccurrenceIds.Remove(id);
                    m_visibleOccurrenceIds.ExceptWith(Descendants(id, children).Select(o => o.Id));
                }
                else if (mode == EHideShowMode.apply_show_and_descendents)
                {
                    m_visibleOccurrenceIds.Add(id);
                    m_visibleOccurrenceIds.UnionWith(Descendants(id, children).Select(o => o.Id));
                }
                else
                {
                    m_visibleOccurrenceIds.Add(id);
                    if (m_includeBodyOccurrencesWhenApplyingShow && children.TryGetValue(id, out var direct))
                    {
                        m_visibleOccurrenceIds.UnionWith(direct.OfType<ICadBodyOccurrence>().Select(o => ((ICadOccurrence)o).Id));
                    }
                }
            }
        }

        public void HideThenShowObjects(List<int> hideIds, List<int> showIds, bool redraw, EHideShowMode showMode)
        {
            SetObjectVisibility(hideIds, EHideShowMode.apply_hide_and_descendents, false);
            SetObjectVisibility(showIds, showMode, redraw);
        }

        public void IncludeBodyOccurrencesWithPartOccurrencesWhenApplyingShow(bool include)
        {
            m_includeBodyOccurrencesWhenApplyingShow = include;
        }

        #endregion

        #region Placements

        public void ResetPlacementMultiple(bool resetPlacements, List<int> occurrenceIds, bool resetCoordinateSystems)
        {
            foreach (var id in occurrenceIds)
            {
                if (resetPlacements)
                {
                    m_placements.Remove(id);
                    m_animationPlacements.Remove(id);
                }

                if (resetCoordinateSystems)
                {
                    m_coordinateSystems.Remove(id);
                    m_animationCoordinateSystems.Remove(id);
                }
            }
        }

        public void SetPlacements(List<int> occurrenceIds, List<Matrix4x4> placements)
        {
            SetMatrices(m_placements, occurrenceIds, placements);
        }

        public void SetCoordinateSystems(List<int> occurrenceIds, List<Matrix4x4> coordinateSystems)
        {
            SetMatrices(m_coordinateSystems, occurrenceIds, coordinateSystems);
        }

        public void SetAnimationPlacements(List<int> occurrenceIds, List<Matrix4x4> placements)
        {
            SetMatrices(m_animationPlacements, occurrenceIds, placements);
        }

        public void SetAnimationCoordinateSystems(List<int> occurrenceIds, List<Matrix4x4> coordinateSystems)
        {
            SetMatrices(m_animationCoordinateSystems, occurrenceIds, coordinateSystems);
        }

        #endregion

        #region Clipping

        public void SetClippingPlanes(List<Plane3d> planes)
        {
            m_clippingPlanes = new List<Plane3d>(planes);
        }

        public void SetBoxClippingPlaneInfo(ClippingPlaneInfo info)
        {
            BoxClippingPlaneInfo = info;
        }

        /// <summary>
        /// Drops the box info and disables every box plane.
        /// </summary>
        public void ClearBoxClippingPlaneInfo()
        {
            BoxClippingPlaneInfo = null;
            Array.Clear(m_clippingPlaneEnabled, 0, m_clippingPlaneEnabled.Length);
        }

        public bool ClippingPlaneIsEnabled(int planeIndex)
        {
            return m_clippingPlaneEnabled[planeIndex];
        }

        public void SetClippingPlaneEnabled(int planeIndex, bool enabled)
        {
            m_clippingPlaneEnabled[planeIndex] = enabled;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The occurrences of the scene's product; none without a scene.
        /// </summary>
        private IEnumerable<ICadOccurrence> SceneOccurrences()
        {
            return SceneDocument?.GetProduct()?.Occurrences ?? Enumerable.Empty<ICadOccurrence>();
        }

        private Dictionary<int, List<ICadOccurrence>> ChildrenByParentId()
        {
            return SceneOccurrences().Where(o => o.Parent != null)
                .GroupBy(o => o.Parent.Id)
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        private static IEnumerable<ICadOccurrence> Descendants(int id, Dictionary<int, List<ICadOccurrence>> children)
        {
            var pending = new Stack<int>();
            pending.Push(id);
            while (pending.Count > 0)
            {
                if (children.TryGetValue(pending.Pop(), out var direct))
                {
                    foreach (var child in direct)
                    {
                        yield return child;
                        pending.Push(child.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the matrix of each occurrence, index by index; a null matrix drops the entry.
        /// </summary>
        private void SetMatrices(Dictionary<int, Matrix4x4> target, List<int> occurrenceIds, List<Matrix4x4> matrices)
        {
            for (int i = 0; i < occurrenceIds.Count; i++)
            {
                if (matrices[i] != null)
                {
                    target[occurrenceIds[i]] = matrices[i];
                }
                else
                {
                    target.Remove(occurrenceIds[i]);
                }
            }
        }

        #endregion
    }
}
