namespace Elteno.Dxp.Framework.Persistence.Xml
{
    using Internal;
    using Elteno.Dxp.Framework.DocumentModel;

    /// <summary>
    /// Common Xml deserialization interface for extension/reference lookup. This interface is used to do a second pass
    /// on nodes provided and look for extensions/references inside the node.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IContext
    {
        /// <summary>
        /// This method is used by the serializer to notify the caller of serializers were an extension was found.
        /// </summary>
        /// <param name="extension">The Elteno.Dxp.Framework.DocumentModel.DocumentNode that is found to be an extension inside another
        /// node.</param>
        /// <param name="extensionInfo">Extra objects that are needed to archive the serialization of the Elteno.Dxp.Framework.DocumentModel.DocumentNode
        /// that is found to be an extension inside another node.</param>
        void AddExtension(DocumentNode extension, ExtensionInfo extensionInfo);

        /// <summary>
        /// This method is used by the serializer to notify the caller of serializers were a Elteno.Dxp.Framework.DocumentModel.DocumentNode was
        /// found that shouldn't be treated as an extension.
        /// </summary>
        /// <param name="node">The Elteno.Dxp.Framework.DocumentModel.DocumentNode that is found to be inside another node.</param>
        void AddNonExtension(DocumentNode node);

        /// <summary>
        /// This method is used to add a Elteno.Dxp.Framework.DocumentModel.DocumentNode that is the reference of another node that might be 
        /// an extension. Elteno.Dxp.Framework.DocumentModel.DocumentNode:s added here might be moved to 
        /// Elteno.Dxp.Framework.DocumentModel.Context.FindExtension()
        /// </summary>
        /// <param name="referencedNode">The Elteno.Dxp.Framework.DocumentModel.DocumentNode that might be promoted to an extension. 
        /// Also see Elteno.Dxp.Framework.DocumentModel.DocumentNode:s added here might be moved to 
        /// Elteno.Dxp.Framework.DocumentModel.Context.FindExtension()</param>
        /// <param name="referenceInfo">Information about the reference. The 
        /// Elteno.Dxp.Framework.Persistence.Xml.ReferenceInfo.Referencee node is the node the reference was found in.</param>
        void AddReference(DocumentNode referencedNode, ReferenceInfo referenceInfo);

        /// <summary>
        /// Checks if any information is saved in this context. A context with no information and saved when it has been
        /// populated will result in the serializer throwing an exception.
        /// </summary>
        void CheckClosed();
    }
}
