// ViewImageGenerator imports System.Windows.Interop, which has its own RenderMode; an alias outranks
// namespace imports, so this one name means the enum below in every file.
global using RenderMode = Selmevex.Core.Framework.Toolkits.RenderMode;

namespace Selmevex.Core.Framework.Toolkits
{
    /// <summary>
    /// Where a renderer draws to.
    /// </summary>
    public enum ERenderMode
    {
        /// <summary>Draws the scene into an image.</summary>
        Render
    }

    /// <summary>
    /// How the model is drawn.
    /// </summary>
    public enum RenderMode
    {
        /// <summary>No mode given; the renderer's default applies.</summary>
        NotSet,
        /// <summary>Shaded surfaces.</summary>
        Shaded,
        /// <summary>Edges only.</summary>
        Wireframe
    }

    /// <summary>
    /// The font that points are drawn with in reduced images.
    /// </summary>
    public enum ReducedPointFont
    {
        /// <summary>The renderer's default font.</summary>
        DefaultFont
    }
}
