namespace Selmevex.Core.Framework.Toolkits
{
    /// <summary>
    /// Gives access to the renderer that draws the current document.
    /// </summary>
    public interface IRenderToolkit
    {
        /// <summary>
        /// The renderer that draws the scene.
        /// </summary>
        IRenderer RenderTarget { get; set; }
    }
}
