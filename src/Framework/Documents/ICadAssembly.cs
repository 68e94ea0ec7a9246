using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An assembly: instances of parts and assemblies.
    /// </summary>
    public interface ICadAssembly : ICadComponent
    {
        /// <summary>The instances in the assembly.</summary>
        IReadOnlyList<ICadInstance> Instances { get; }

        /// <summary>Adds an instance (the occurrences follow on RebuildOccurrenceTree).</summary>
        void AddInstance(ICadInstance instance);

        /// <summary>Removes an instance (the occurrences follow on RebuildOccurrenceTree).</summary>
        bool RemoveInstance(ICadInstance instance);

        /// <summary>Makes a new supplemental geometry under a parent entity (null: the assembly).</summary>
        ICadSupplementalGeometry CreateCadGeometry(ICadEntity parent, SupplementalGeometryType type);
    }
}
