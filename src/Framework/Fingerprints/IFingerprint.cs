namespace Selmevex.Core.Framework.Fingerprints
{
    /// <summary>
    /// Names entities of a document in a way that survives rebuilding it; equal fingerprints name
    /// the same entities.
    /// </summary>
    public interface IFingerprint
    {
    }
}
