/*
 * Shared disposed state for document nodes: it adds only the DocumentNode node type, and Create
 * always returns the one private instance.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class DisposedDocumentNodeState : DisposedNodeState
	{
		private static readonly DisposedDocumentNodeState Singleton = new DisposedDocumentNodeState();

		private DisposedDocumentNodeState()
		{
		}

		public override Type NodeType => typeof(DocumentNode);

		public static DisposedDocumentNodeState Create()
		{
			return Singleton;
		}
	}
}
