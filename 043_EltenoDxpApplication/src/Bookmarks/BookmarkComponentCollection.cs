namespace Elteno.Dxp.Application.Bookmarks
{
	using System;
	using System.Runtime.Serialization;

	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	#region BookmarkComponentCollection class

	/// <summary>
	/// The collection of children classes for a bookmark node.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal sealed class BookmarkComponentCollection : DocumentNodeListBase<BookmarkComponent>
	{
		#region Constructor

		/// <summary>
		/// Components are added by the framework list after construction; the list starts empty.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal BookmarkComponentCollection()
		{
		}

		#endregion // Constructor

		#region PropertyNames class

		/// <summary>
		/// The class that defines the property names for a document node list.
		/// </summary>
		public abstract new class PropertyNames : DocumentNodeListBase<BookmarkComponent>.PropertyNames
		{
			/// <summary>
			/// Initializes an instance of the PropertyNames class.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		#endregion // PropertyNames class

		#region Serialization

		/// <summary>
		/// Serialization constructor for the BookmarkComponentCollection class.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		internal BookmarkComponentCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Gets object data used during serialization and deserialization.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// All list contents are serialized by DocumentNodeListBase; this type adds no state.
			base.GetObjectData(info, context);
		}

		#endregion // Serialization
	}

	#endregion // BookmarkComponentCollection class
}
