namespace Elteno.Dxp.Application.Bookmarks
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Bookmark component argument
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[DoNotUseOutsideAssembly]
	internal abstract class ApplyBookmarkComponentArgument : DocumentNode
	{
		/// <summary>
		/// Initializes an instance of the ApplyBookmarkComponentArgument class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ApplyBookmarkComponentArgument()
		{
		}

		#region Serialization

		/// <summary>
		/// Serialization constructor for the ApplyBookmarkComponentArgument class.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		internal ApplyBookmarkComponentArgument(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Gets object data used during serialization and deserialization.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Declares no state of its own; subclasses add their data after this base call.
			base.GetObjectData(info, context);
		}

		#endregion // Serialization
	}
}
