using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
	/// <summary>
	/// State of a document view key.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DocumentViewKeyState
	{
		/// <summary>
		/// Plain id pair holding the same numbers a key persists, without references to other keys.
		/// </summary>
		private readonly int id;
		private readonly int parentId;

		/// <summary>
		/// Initializes a new instance of the DocumentViewKeyState class.
		/// </summary>
		/// <param name="id">Id of the document view key.</param>
		/// <param name="parentId">Id of the parent document view key.</param> 
		public DocumentViewKeyState(int id, int parentId)
		{
			this.id = id;
			// Nothing here checks the parent id; whether -1 marks a root is left to the code that
			// fills it.
			this.parentId = parentId;
		}
		
		/// <summary>
		/// Gets the id of the document view key.
		/// </summary>
		public int Id
		{
			get
			{
				return this.id;
			}
		}

		/// <summary>
		/// Gets the id of the parent of the document view key.
		/// </summary>
		public int ParentId
		{
			get
			{
				return this.parentId;
			}
		}
	}
}
