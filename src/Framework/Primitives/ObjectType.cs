namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// What kind of object a set of primitives draws.
    /// </summary>
    public enum ObjectType
    {
        /// <summary>A filled face.</summary>
        Face
    }
}
