namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// This is a delegate for a function for initializing a query.
    /// The delegated function should return the initial value of the PropertyValueManager.
    /// </summary>
    /// <param name="documentNode">The documentNode that is to be searched.</param>
    /// <param name="triggeredByUser">Indicate if it is a user triggered refresh.</param>
    /// <param name="streamingPropertySink">The interface that the query uses to set it's value(s).</param>
    internal delegate StreamingQueryInitializationResult<T> InitializeStreamingQueryDelegate<T, in TNode>(TNode documentNode, bool triggeredByUser, StreamingPropertySink<T> streamingPropertySink) where TNode : DocumentNode;
}
