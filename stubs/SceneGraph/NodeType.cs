// Stand-in for the scene graph library of the browser-hosted renderer, which is not rebuilt here:
// only the node type enum that IMessageService's alias names.
namespace SceneGraph.Core
{
    /// <summary>
    /// The kind of a scene graph node.
    /// </summary>
    public enum NodeType
    {
        Root
    }
}
