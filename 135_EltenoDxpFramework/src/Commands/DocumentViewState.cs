/*
 * Immutable pair of a document view's id and its view key id, written when view state is captured
 * and resolved by key id on restore.
 */
namespace Elteno.Dxp.Framework.Commands
{
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssemblyAttribute]
	internal class DocumentViewState
	{
		private readonly int id;
		private readonly int documentViewKeyId;

		public DocumentViewState(int id, int documentViewKeyId)
		{
			this.id = id;
			this.documentViewKeyId = documentViewKeyId;
		}

		public int Id
		{
			get { return this.id; }
		}

		public int DocumentViewKeyId
		{
			get { return this.documentViewKeyId; }
		}
	}
}
