namespace Selmevex.Core.Framework.Toolkits
{
    /// <summary>
    /// Global drawing switches of a renderer.
    /// </summary>
    public class RenderSettings
    {
        /// <summary>
        /// Draws everything as wireframe.
        /// </summary>
        public bool Wireframe { get; set; }

        /// <summary>
        /// Draws everything transparent.
        /// </summary>
        public bool Transparent { get; set; }
    }
}
