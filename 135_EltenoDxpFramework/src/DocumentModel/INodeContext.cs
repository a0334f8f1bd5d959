using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Represents a context for determining node service querying and node relationships.
    /// </summary>
    /// <remarks>
    /// This interface is used to specify where, in a document, we search for a specific service.
    /// </remarks>
    [ApiVersion("2.0")]
    public interface INodeContext
    {
        /// <summary>
        /// Tests if the context resides in a specified node type.
        /// </summary>
        [ApiVersion("2.0")]
        bool IsDescendantOf(DocumentNode node);

        /// <summary>
        /// Gets a service for a specific type.
        /// </summary>
        [ApiVersion("2.0")]
        T GetService<T>() where T : class;

        /// <summary>
        /// Finds and returns a node in the ancestor that has a specified type.
        /// </summary>
        [ApiVersion("2.0")]
        T GetAncestor<T>() where T : DocumentNode;
    }
}
