namespace Selmevex.Core.Framework.Documents.Proxies
{
    /// <summary>
    /// An occurrence of a body under a part occurrence.
    /// </summary>
    public interface ICadBodyOccurrence : ICadOccurrence
    {
        /// <summary>The body.</summary>
        ICadEntity ReferencedEntity { get; }
    }

    /// <summary>
    /// An occurrence of a body; it has no instance and takes its parent's transform.
    /// </summary>
    public class CadBodyOccurrence : CadOccurrence, ICadBodyOccurrence
    {
        internal CadBodyOccurrence(CadProduct product, int id, ICadOccurrence parent, ICadBody body)
            : base(product, id, null, parent)
        {
            ReferencedEntity = body;
        }

        public ICadEntity ReferencedEntity { get; }
    }
}
