namespace Selmevex.Core.Framework.DynamicObjectModel
{
    /// <summary>
    /// An object of the document that can be shown as an image: a named view or a process step.
    /// </summary>
    public interface IDynamicObject
    {
    }
}
