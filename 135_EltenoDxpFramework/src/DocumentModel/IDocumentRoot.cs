namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Marks the node at the root of a document tree, so that a node can find its document with
	/// <c>GetAncestorInterface</c>.
	/// </summary>
	internal interface IDocumentRoot : IDocumentNode
	{
	}
}
