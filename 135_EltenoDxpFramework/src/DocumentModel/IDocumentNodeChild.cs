namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Marks what a document node state holds as a child of its node: the undoable properties,
	/// collections and sub-nodes, and the not persisted relays and routers of the node.
	/// </summary>
	internal interface IDocumentNodeChild
	{
	}
}
