using System.Linq;

namespace Selmevex.Core.Framework.Fingerprints
{
    /// <summary>
    /// Names occurrences by a path: [-999, instanceId] the occurrences of an instance,
    /// [-666, componentId] the occurrences of a component, anything else one occurrence by ids
    /// from the root (the first id standing for the root assembly). Equal paths are equal.
    /// </summary>
    public class TemporaryOccurrencesFingerprint : IFingerprint
    {
        /// <summary>Marks a path naming the occurrences of an instance.</summary>
        public const int InstanceMarker = -999;

        /// <summary>Marks a path naming the occurrences of a component.</summary>
        public const int ComponentMarker = -666;

        /// <summary>Creates a fingerprint for a path.</summary>
        public TemporaryOccurrencesFingerprint(CadDocBreadCrumbPath breadCrumbPath)
        {
            BreadCrumbPath = breadCrumbPath;
        }

        /// <summary>The path.</summary>
        public CadDocBreadCrumbPath BreadCrumbPath { get; }

        public override bool Equals(object obj)
        {
            var other = obj as TemporaryOccurrencesFingerprint;
            if (other == null)
            {
                return false;
            }
            if (BreadCrumbPath == null || other.BreadCrumbPath == null)
            {
                return BreadCrumbPath == null && other.BreadCrumbPath == null;
            }
            return BreadCrumbPath.Path.SequenceEqual(other.BreadCrumbPath.Path);
        }

        public override int GetHashCode()
        {
            var hash = 17;
            if (BreadCrumbPath != null)
            {
                foreach (var id in BreadCrumbPath.Path)
                {
                    hash = unchecked(hash * 31 + id);
                }
            }
            return hash;
        }
    }
}
