using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// A copy of a document node subtree, kept in serialized form. References that left the
	/// subtree are holes carrying the document node id of the referee.
	/// </summary>
	/// <typeparam name="T">The type of the root node of the copied subtree.</typeparam>
	[DoNotUseOutsideAssembly]
	internal sealed class DocumentNodeCopy<T> where T : DocumentNode
	{
		private readonly SerializedFragment<T> fragment;

		/// <summary>
		/// Creates a copy from the serialized fragment of the subtree.
		/// </summary>
		internal DocumentNodeCopy(SerializedFragment<T> fragment)
		{
			this.fragment = fragment;
		}

		/// <summary>
		/// Gets the serialized fragment of the subtree.
		/// </summary>
		internal SerializedFragment<T> Fragment
		{
			get { return this.fragment; }
		}
	}
}
