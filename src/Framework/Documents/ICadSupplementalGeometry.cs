namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The kinds of supplemental geometry.
    /// </summary>
    public enum SupplementalGeometryType
    {
        /// <summary>Filled polygons, e.g. section caps.</summary>
        Polygon
    }

    /// <summary>
    /// Display geometry that is not a part, e.g. a section cap.
    /// </summary>
    public interface ICadSupplementalGeometry : ICadEntity
    {
        /// <summary>The internal name.</summary>
        string Name { get; set; }

        /// <summary>The name shown to users.</summary>
        string PublishedName { get; set; }

        /// <summary>The action id.</summary>
        int ActionId { get; set; }

        /// <summary>The id of the part occurrence a section cap belongs to.</summary>
        int SectionCapPartOccurrenceId { get; set; }

        /// <summary>The geometry to draw.</summary>
        Primitives.Primitives VisualRepresentation { get; set; }
    }

    /// <summary>
    /// Supplemental geometry. Create it with ICadAssembly.CreateCadGeometry.
    /// </summary>
    public class CadSupplementalGeometry : ICadSupplementalGeometry
    {
        internal CadSupplementalGeometry(int id)
        {
            Id = id;
        }

        public int Id { get; }

        public string Name { get; set; } = string.Empty;

        public string PublishedName { get; set; } = string.Empty;

        public int ActionId { get; set; }

        public int SectionCapPartOccurrenceId { get; set; }

        public Primitives.Primitives VisualRepresentation { get; set; }
    }
}
