namespace Selmevex.Core.Framework.Documents.Script
{
    /// <summary>
    /// A document holding a script, e.g. the recipe that transforms a CAD model.
    /// </summary>
    public interface ICadScriptDocument : IDocument
    {
    }

    /// <summary>
    /// A script document.
    /// </summary>
    public class CadScriptDocument : ICadScriptDocument
    {
    }
}
