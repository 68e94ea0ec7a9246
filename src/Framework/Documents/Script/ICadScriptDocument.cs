namespace Selmevex.Core.Framework.Documents.Script
{
    /// <summary>
    /// A document holding a script, e.g. the recipe that transforms a CAD model.
    /// </summary>
    public interface ICadScriptDocument : IDocument
    {
        /// <summary>The script text.</summary>
        string ScriptText { get; }
    }

    /// <summary>
    /// A script document holding its text.
    /// </summary>
    public class CadScriptDocument : ICadScriptDocument
    {
        /// <summary>Creates a script document.</summary>
        public CadScriptDocument(string scriptText)
        {
            ScriptText = scriptText;
        }

        public string ScriptText { get; }
    }
}
