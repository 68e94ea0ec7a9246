namespace Selmevex.Core.Framework.Documents.Proxies
{
    /// <summary>
    /// An occurrence of an assembly.
    /// </summary>
    public interface ICadAssemblyOccurrence : ICadOccurrence
    {
        /// <summary>The assembly.</summary>
        ICadAssembly ReferencedAssembly { get; }
    }

    /// <summary>
    /// An occurrence of an assembly; the root occurrence is one.
    /// </summary>
    public class CadAssemblyOccurrence : CadOccurrence, ICadAssemblyOccurrence
    {
        internal CadAssemblyOccurrence(CadProduct product, int id, ICadInstance instance, ICadOccurrence parent)
            : base(product, id, instance, parent)
        {
        }

        public ICadAssembly ReferencedAssembly
        {
            get { return Instance.ReferencedAssembly; }
        }
    }
}
