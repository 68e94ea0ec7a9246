namespace Selmevex.Core.Framework.Factory
{
    /// <summary>
    /// Process-wide holder of the shared toolkits.
    /// </summary>
    public class CoreToolkitFactory
    {
        /// <summary>
        /// The one factory of the process.
        /// </summary>
        public static CoreToolkitFactory Instance { get; } = new CoreToolkitFactory();

        /// <summary>
        /// The shared render toolkit; null until one is cached.
        /// </summary>
        public object RenderToolkit { get; set; }

        /// <summary>
        /// The data connector model; null when none is connected.
        /// </summary>
        public DataConnectorModel DataConnectorModel { get; set; }
    }

    /// <summary>
    /// The model of the connected data source.
    /// </summary>
    public class DataConnectorModel
    {
        /// <summary>
        /// The CAD transformer recipe (a script document); null when none is loaded.
        /// </summary>
        public object CadTransformerRecipe { get; set; }
    }
}
