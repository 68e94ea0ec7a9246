using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Toolkits;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Extensions;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// Generates images of a model view s.t. the camera matches that of the intended view.
    /// This class is intended to be recreated anytime a new camera angle is needed; it is
    /// not intended to be generic in any way, nor does it set cameras to arbitrary values.
    /// </summary>
    public class ViewImageGenerator : IViewImageGenerator, IDisposable
    {
        /// <summary>Underlying render toolkit command.</summary>
        readonly RenderImageGeneratorTool m_renderImageGeneratorTool;

        private readonly ICadDocument m_cadDocument;

        /// <summary>
        /// Produces an image of a model from a specific view.
        /// </summary>
        /// <param name="restoreToDefaultColors">If true, the target colors will be restored to their defaults when this object finishes its constructor.</param>
        /// <param name="width">width of the image (a string), in pixels</param>
        /// <param name="height">height of the image (a string), in pixels</param>
        /// <param name="backgroundColor">a string with an RGB color as a hex number, e.g. "#90EE90" for green</param>
        /// <param name="crossSectionCapColor">The cross section cap color.</param>
        /// <param name="removeUndesiredIllustrationLines">Whether or not to remove undesired illustration lines from the image.</param>
        /// <param name="cadDocument">The document with which the view and scene are associated.</param>
        public ViewImageGenerator(bool restoreToDefaultColors, string width, string height,
            string backgroundColor, Color crossSectionCapColor, bool removeUndesiredIllustrationLines, ICadDocument cadDocument)
            :this(restoreToDefaultColors, width, height, backgroundColor, crossSectionCapColor, RenderMode.NotSet, false, 
                 ReducedPointFont.DefaultFont, removeUndesiredIllustrationLines, cadDocument)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewImageGenerator"/> class.
        /// </summary>
        /// <param name="restoreToDefaultColors">if set to <c>true</c> [restore colors to defaults].</param>
        /// <param name="width">The image width.</param>
        /// <param name="height">The image height.</param>
        /// <param name="backgroundColor">The background color.</param>
        /// <param name="crossSectionCapColor">The cross section color.</param>
        /// <param name="renderMode">The render mode to use. NotSet results in the default render mode</param>
        /// <param name="pmiInFront">whether or not PMI should show up in front of the model</param>
        /// <param name="pointFont">The reduced point font to use for rendering points.</param>
        /// <param name="removeUndesiredIllustrationLines">if set to <c>true</c> [remove undesired illustration lines].</param>
        /// <param name="cadDocument">The document of the view and scene.</param>
        public ViewImageGenerator(bool restoreToDefaultColors, string width, string height,
            string backgroundColor, Color crossSectionCapColor, RenderMode renderMode, bool pmiInFront,
            ReducedPointFont pointFont,bool removeUndesiredIllustrationLines, ICadDocument cadDocument)
            : this(restoreToDefaultColors, ParseInt(width), ParseInt(height), ParseColor(backgroundColor),
                crossSectionCapColor, renderMode, pmiInFront, pointFont, removeUndesiredIllustrationLines, cadDocument)
        {
        }

        /// <summary>
        /// Produces an image of a model from a specific view.
        /// </summary>
        /// <param name="restoreToDefaultColors">If true, the target colors will be restored to their defaults when this object finishes its constructor.</param>
        /// <param name="width">width of the image, in pixels</param>
        /// <param name="height">height of the image, in pixels</param>
        /// <param name="backgroundColor">the background drawing style color</param>
        /// <param name="crossSectionCapColor">The cross section cap color.</param>
        /// <param name="removeUndesiredIllustrationLines">Whether or not to remove undesired illustration lines from the image.</param>
        /// <param name="cadDocument">The document with which the view and scene are associated.</param>
        public ViewImageGenerator(bool restoreToDefaultColors, int width, int height, System.Drawing.Color backgroundColor, Color crossSectionCapColor,
            bool removeUndesiredIllustrationLines, ICadDocument cadDocument)
            : this(restoreToDefaultColors, width, height, backgroundColor, crossSectionCapColor, RenderMode.NotSet, false, 
                ReducedPointFont.DefaultFont, removeUndesiredIllustrationLines, cadDocument)
        {
        }

        /// <summary>
        /// Produces an image of a model from a specific view.
        /// </summary>
        /// <param name="restoreToDefaultColors">If true, the target colors will be restored to their defaults when this object finishes its constructor.</param>
        /// <param name="width">width of the image, in pixels</param>
        /// <param name="height">height of the image, in pixels</param>
        /// <param name="backgroundColor">the background drawing style color</param>
        /// <param name="crossSectionCapColor">The cross section cap color.</param>
        /// <param name="renderMode">The render mode to use. NotSet results in the default render mode</param>
        /// <param name="pmiInFront">whether or not PMI should show up in front of the model</param>
        /// <param name="pointFont">The reduced point font to use for rendering points.</param>
        /// <param name="removeUndesiredIllustrationLines">Whether or not to remove undesired illustration lines from the image.</param>
        /// <param name="cadDocument">The document with which the view and scene are associated.</param>
        public ViewImageGenerator(bool restoreToDefaultColors, int width, int height, System.Drawing.Color backgroundColor,
            Color crossSectionCapColor, RenderMode renderMode, bool pmiInFront,
            ReducedPointFont pointFont, bool removeUndesiredIllustrationLines, ICadDocument cadDocument)
        {
            // Each generator owns its own RenderToolkit; it is not the cached shared toolkit.
            m_cadDocument = cadDocument;
            var toolkit = new RenderToolkit();

            m_renderImageGeneratorTool = new RenderImageGeneratorTool(restoreToDefaultColors, width, height,
                ERenderMode.Render, toolkit, backgroundColor, crossSectionCapColor, renderMode, pmiInFront, pointFont, removeUndesiredIllustrationLines );
            // The document is set in shared mode after the tool is built, so the scene is built
            // for the original document without attaching update handlers.
            toolkit.SetDocument(cadDocument.OriginalCadDocument, true);
        }

        /// <summary>
        /// Parses a web color into a System.Drawing.Color
        /// </summary>
        /// <param name="backgroundColor">color string encoded as hex RGB value</param>
        /// <returns>A Color encapsulating the given string</returns>
        public static Color ParseColor(string backgroundColor)
        {
            // #RRGGBB
            return Color.FromArgb(Convert.ToInt32(backgroundColor.Substring(1, 2), 16),
                Convert.ToInt32(backgroundColor.Substring(3, 2), 16),
                Convert.ToInt32(backgroundColor.Substring(5, 2), 16));
        }

        /// <summary>
        /// Parses an integer.
        /// </summary>
        /// <param name="width">The int encoded as a string</param>
        /// <returns>The integer wrapped by the given string</returns>
        public static int ParseInt(string width)
        {
            // Invariant culture so digit parsing does not depend on the machine's regional
            // settings.
            return int.Parse(width, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Generates an image with the given generator, if one is cached for the given render parameters.
        /// </summary>
        /// <param name="imageGenerators">The dictionary of generators to check against.</param>
        /// <param name="currentEntity">The entity to generate an image for.</param>
        /// <param name="width">The width of the image desired. Default is current width.</param>
        /// <param name="height">The height of the image desired. Default is current height. </param>
        /// <param name="backgroundRed">The red component of the background color.</param>
        /// <param name="backgroundGreen">The green component of the background color.</param>
        /// <param name="backgroundBlue">The blue component of the background color.</param>
        /// <param name="crossSectionCapColor">Color of the cross section cap.</param>
        /// <param name="renderMode">The render mode to use. NotSet results in the default render mode</param>
        /// <param name="pmiInFront">whether or not PMI should show up in front of the model</param>
        /// <param name="pointFont">The reduced point font to use for rendering points.</param>
        /// <param name="removeUndesiredIllustrationLines">Whether or not to remove undesired illustration lines from the image.</param>
        /// <param name="cadDocument">The document with which the view and scene are associated.</param>
        public static Bitmap GenerateImage(Dictionary<ImageGeneratorSpecification, IViewImageGenerator> imageGenerators, IDynamicObject currentEntity, int width, int height, int backgroundRed, int backgroundGreen, int backgroundBlue,
            Color crossSectionCapColor, RenderMode renderMode, bool pmiInFront, ReducedPointFont pointFont, bool removeUndesiredIllustrationLines, ICadDocument cadDocument)
        {
            // The cross-section color, point font, illustration-line flag and document are not
            // part of the key, so a cached generator keeps the values it was first built with.
            var key = new ImageGeneratorSpecification(width, height, backgroundRed, backgroundGreen, backgroundBlue, renderMode, pmiInFront);
            var viewImageGenerator = imageGenerators.GetOrAdd(key,
                () => new ViewImageGenerator(true, key.Width, key.Height, Color.FromArgb(key.BackgroundRed, key.BackgroundGreen, key.BackgroundBlue),
                    crossSectionCapColor, key.RenderMode, key.PmiInFront, pointFont, removeUndesiredIllustrationLines, cadDocument));

            if (currentEntity is INamedView view)
            {
                return viewImageGenerator.GenerateImage(view);
            }

            if (currentEntity is ProcessStepRecord activity)
            {
                return viewImageGenerator.GenerateImageForProcessStep(activity.OccurrenceIdsInBuildout, activity.AdditionalSceneInfo);
            }

            // Entities that are neither named views nor process steps yield no image.
            return null;
        }

        public void Resize(int width, int height)
        {
            m_renderImageGeneratorTool.Resize(width, height);
        }

        public System.Action FrameWritten { get; set; }

        /// <summary>
        /// Gets or sets the background color of the generated images.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                return m_renderImageGeneratorTool.BackgroundColor;
            }

            set
            {
                m_renderImageGeneratorTool.BackgroundColor = value;
            }
        }

        /// <summary>
        /// Returns an image of the current view.
        /// </summary>
        public Bitmap GenerateImage()
        {
            return m_renderImageGeneratorTool.ExecuteTool(null, null);
        }

        /// <summary>
        /// Returns an image of the indicated INamedView.
        /// <param name="view">The view.</param>
        /// </summary>
        public Bitmap GenerateImage(INamedView view)
        {
            return GenerateImage(view, true);
        }

        /// <summary>
        /// Returns an image of the indicated INamedView.
        /// <param name="view">The view.</param>
        /// <param name="transform">Specifies that the view should be transformed, pass false to suppress the transform.</param>
        /// </summary>
        private Bitmap GenerateImage(INamedView view, bool transform)
        {
            // The view is looked up again by id in the original document, so the caller's view
            // object only supplies the id.
            var productView = GetNamedView(view, transform, out var document);
            return m_renderImageGeneratorTool.ExecuteTool(productView, document);
        }

        /// <summary>
        /// Get a view in the original cad document (so after the initial migration transform) by using the view id
        /// and adjust it using the revision transform if requested.
        /// </summary>
        /// <param name="view">The view we want to find by its view id.</param>
        /// <param name="transform">If true, this view will be adjusted to the current revision using the current transform.</param>
        /// <param name="document">
        ///     [Out] The original document in which the view is looked up.
        /// </param>
        /// <returns>The view or a view that has been updated.</returns>
        private INamedView GetNamedView(INamedView view, bool transform, out ICadDocument document)
        {
            document = m_cadDocument.OriginalCadDocument;
            var product = document.GetProduct();
            
            // Falls back to animation frames when no saved view has this id.
            view = product.GetViewById(view.ViewId) ?? product.GetOriginalAnimationFrameById(view.ViewId);
            // Views without an owner component are treated as owned by the root component used for
            // export.
            var ownerId = view.OwnerComponent?.Id ?? product.RootComponentForExport.Id;
            var ownerComponent = product.ComponentById(ownerId);

            if (!transform)
            {
                return view;
            }
            
            // Only the first occurrence of the owner component is used for the transform; with
            // none, null is passed.
            return view.TransformWithRespectToOwnerOccurrence(ownerComponent.Occurrences.FirstOrDefault(), product);
        }

        /// <summary>
        /// Returns an image of the indicated view.
        /// <param name="view">The view.</param>
        /// <param name="transform">Specifies that the view should be transformed, pass false to suppress the transform.</param>
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource GenerateImageAsBitmapSource(INamedView view, bool transform)
        {
            return CreateBitmapSourceFromBitmap(GenerateImage(view, transform));
        }

        /// <summary>
        /// Returns the image for the frame.
        /// </summary>
        /// <param name="occurrenceIdsInBuildout">The occurrence ids that will be drawn.</param>
        /// <param name="additionalSceneInfo">The evaluated additional SceneData</param>
        public Bitmap GenerateImageForProcessStep(IEnumerable<int> occurrenceIdsInBuildout, ProcessStepEvaluatedAdditionalSceneInfo additionalSceneInfo)
        {
            var document = m_cadDocument.OriginalCadDocument;
            var product = document.GetProduct();
            return m_renderImageGeneratorTool.GenerateImageForProcessStep(occurrenceIdsInBuildout, additionalSceneInfo, product);
        }

        /// <summary>
        /// Create the BitmapSource from the bitmap.
        /// </summary>
        /// <param name="bitmap">The bitmap we want to convert to a bitmap source.</param>
        /// <returns>The bitmap converted to a bitmap source.</returns>
        private static BitmapSource CreateBitmapSourceFromBitmap(Bitmap bitmap)
        {
            // The input bitmap is disposed once converted; callers must not use it afterwards.
            using (bitmap)
            {
                // The bitmap must not be null; GenerateImage may return null only for some
                // callers, so this path throws in that case.
                var hBitmap = bitmap.GetHbitmap();
                try
                {
                    return Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap,
                        IntPtr.Zero,
                        System.Windows.Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    // The bitmap source holds its own copy of the pixels, so the GDI handle is freed.
                    DeleteObject(hBitmap);
                }
            }
        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Returns a JPEG image of the given view as a byte array.
        /// </summary>
        public byte[] GenerateJpgImage(INamedView view)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (Bitmap bitmap = GenerateImage(view))
                {
                    if (bitmap == null)
                    {
                        return null;
                    }
                    
                    // Quality 75 on the 0-100 JPEG scale trades size for fidelity.
                    EncoderParameters myEncoderParameters = new EncoderParameters();
                    //source: https://learn.microsoft.com/en-us/dotnet/api/system.drawing.imaging.encoderparameters.param?view=netframework-4.7.2#examples
                    myEncoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 75L);
                    bitmap.Save(ms, GetEncoder("image/jpeg"), myEncoderParameters);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Generates the images for animation sequence.
        /// </summary>
        /// <param name="evaluatedAnimationSequence">The evaluated animation sequence.</param>
        /// <param name="framesPerSecond">The frames per second.</param>
        /// <param name="stream">The bitmap stream that will be used to write the frames to.</param>
        public void GenerateImagesForAnimationSequence(IEvaluatedAnimationSequence evaluatedAnimationSequence, int framesPerSecond, IViewBitmapStream stream)
        {
            var animationTarget = new AnimationTarget(this, stream);
            // Interval is the frame period, e.g. 25 frames per second gives 0.04 s;
            // framesPerSecond must not be zero.
            var timer = new NonRealtimeAnimationTimer(1.0 / framesPerSecond);
            var engine = new AnimationEngine(animationTarget, timer)
            {
                GetCurrentPlayDurationSeconds = timer.GetCurrentPlayDurationSeconds
            };
            
            engine.Play(evaluatedAnimationSequence);

            // The timer is ticked by hand so frames are rendered as fast as possible, not in real
            // time; the loop ends when playback disables the timer.
            while (timer.Enabled)
            {
                timer.FireTickEvent();
            }
        }

        /// <summary>
        /// Gets the codec info for the given mime type.
        /// </summary>
        /// <param name="mimeType">The mime type.</param>
        private ImageCodecInfo GetEncoder(string mimeType)
        {
            // First throws if no encoder matches the mime type.
            return ImageCodecInfo.GetImageEncoders().Where(codec => codec.MimeType == mimeType).First();
        }

        /// <summary>
        /// Clean up resources.
        /// </summary>
        public void Dispose()
        {
            m_renderImageGeneratorTool?.Dispose();
        }

        private class AnimationTarget : IAnimationTarget
        {
            private readonly ViewImageGenerator m_owner;
            private readonly IViewBitmapStream m_stream;
            private AnimationSequenceId m_sequenceId;

            public AnimationTarget(ViewImageGenerator owner, IViewBitmapStream stream)
            {
                m_owner = owner;
                m_stream = stream;
            }

            public void StartAnimation(IEvaluatedAnimationSequence sequence)
            {
                m_sequenceId = sequence.Id;

                var product = m_owner.m_cadDocument.OriginalCadDocument.GetProduct();
                var frames = product.GetAnimation(m_sequenceId);
                // The opening frame is drawn with its untransformed view, so the first written
                // image matches the stored frame exactly.
                var startImageBitmap = m_owner.GenerateImage(frames[0].OriginalView, false);// generate image using the original matrix
                m_stream.Write(startImageBitmap);
                startImageBitmap.Dispose();
            }

            public void StopAnimation(bool successful)
            {
            }

            public void UpdateAnimation(IEvaluatedAnimationFrame startFrame, double time, IEvaluatedAnimationFrame endFrame, bool seekRequired)
            {
                var product = m_owner.m_cadDocument.OriginalCadDocument.GetProduct();
                // Frames are looked up again in the original document so their data matches the
                // scene this generator renders.
                startFrame = product.GetAnimationFrameById(m_sequenceId, startFrame.OriginalView.ViewId);

                if (endFrame != null)
                {
                    endFrame = product.GetAnimationFrameById(m_sequenceId, endFrame.OriginalView.ViewId);
                }

                // Visibility, placement targets and clipping are only reset on a seek; otherwise
                // the state from earlier frames carries over.
                if (seekRequired)
                {
                    m_owner.m_renderImageGeneratorTool.HideEntities(startFrame.EntitiesToHide);
                    m_owner.m_renderImageGeneratorTool.ShowEntities(startFrame.EntitiesToShow);
                    foreach (var occurrenceByMatrix in startFrame.PlacementData ?? Enumerable.Empty<AnimationPlacementItem>())
                    {
                        m_owner.m_renderImageGeneratorTool.SetCoordinateSystem(occurrenceByMatrix.Occurrence.Id, occurrenceByMatrix.PlacementTo.CoordinateSystem);
                    }
                    m_owner.m_renderImageGeneratorTool.SetClippingPlanes(startFrame.ClippingPlanes);
                }


                var originalCamera = startFrame.CameraSettings;
                var endCamera = endFrame?.CameraSettings;
                // Interpolation factor is elapsed time over the frame duration, e.g. 0.5 s into a
                // 2 s frame gives 0.25; a zero-length frame jumps straight to the end state.
                var scale = startFrame.Time == 0d ? 1d : time / startFrame.Time;

                if (startFrame.PlacementData != null)
                {
                    foreach (var item in startFrame.PlacementData)
                    {
                        var matrix = Matrix4x4.LerpMatrix(item.PlacementFrom.Placement, item.PlacementTo.Placement, scale);
                        m_owner.m_renderImageGeneratorTool.SetPlacement(item.Occurrence.Id, matrix);
                    }
                }
                
                // Without an end frame the camera is held at the start frame's settings instead of
                // interpolated.
                if (originalCamera != null && endCamera != null)
                {
                    m_owner.m_renderImageGeneratorTool.SetCamera(CameraSettings.LerpCameraSettings(originalCamera, endCamera, scale));
                }
                else if (originalCamera != null)
                {
                    m_owner.m_renderImageGeneratorTool.SetCamera(originalCamera);
                }

                // Every update writes exactly one image, so the number of frames follows the timer
                // ticks.
                m_stream.Write(m_owner.m_renderImageGeneratorTool.RedrawAndCaptureImage());
                m_owner.FrameWritten?.Invoke();
            }
        }
    }



    /// <summary>
    /// User actions performed on the render window
    /// </summary>
    public enum EUserAction
    {
        /// <summary>No user action.</summary>
        None,
        /// <summary>Mouse button is being released.</summary>
        MouseUp,
        /// <summary>Mouse button is being pressed.</summary>
        MouseDown,
        /// <summary>Mouse is being moved.</summary>
        MouseMotion,
        /// <summary>Key is being released.</summary>
        KeyUp,
        /// <summary>Key is being pressed.</summary>
        KeyDown
    };
}
