using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.ActionLinks
{
	/// <summary>
	/// A DocumentNodeList of Actions for an ActionLink
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal sealed class ActionCollection : DocumentNodeListBase<DocumentOperation>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ActionCollection"/> class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ActionCollection()
		{
		}


		/// <summary>
		/// Adds an action to the end of the collection.
		/// </summary>
		/// <param name="action">The action to add.</param>
		/// <exception cref="ArgumentNullException"><paramref name="action"/> is <see langword="null"/>.</exception>
		public void Add(DocumentOperation action)
		{
			// Null entries are refused here because ActionLink.IsBroken reads action.IsBroken on
			// every item and would fail on a null.
			Robustness.ValidateArgumentNotNull("action", action);
			this.InternalAdd(action);
		}


		/// <summary>
		/// Inserts a Action into the collection at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which a value should be inserted.</param>
		/// <param name="action">The Action to insert.</param>
		/// <exception cref="ArgumentNullException"><paramref name="action"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is less than zero, or greater than <see cref="DocumentNodeListBase{T}.Count"/>.</exception>
		public void Insert(int index, DocumentOperation action)
		{
			Robustness.ValidateArgumentNotNull("action", action);
			// The index range check is left to InternalInsert; the exception documented above
			// comes from there.
			this.InternalInsert(index, action);
		}


		/// <summary>
		/// Removes the first occurrence of a specific object from the collection.
		/// </summary>
		/// <param name="action">The action to remove.</param>
		/// <exception cref="ArgumentNullException"><paramref name="action"/> is null.</exception>
		public void Remove(DocumentOperation action)
		{
			Robustness.ValidateArgumentNotNull("action", action);
			// Removes only the first matching occurrence; an action that is not in the collection
			// raises no exception here.
			this.InternalRemove(action);
		}


		/// <summary>
		/// Removes a Action at a given index from the collection.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is less than zero, or greater than <see cref="DocumentNodeListBase{T}.Count"/> -1.</exception>
		public void RemoveAt(int index)
		{
			this.InternalRemoveAt(index);
		}


		#region DocumentNode overrides

		/// <summary>
		/// Deserializes this <see cref="ActionCollection"/> instance.
		/// </summary>
		/// <param name="info">A <see cref="SerializationInfo"/> object containing the serialization information.</param>
		/// <param name="context">A <see cref="StreamingContext"/> object containing the serialization context.</param>
		private ActionCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}


		/// <summary>
		/// Sets <see cref="SerializationInfo"/> with information about this instance.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination <see cref="StreamingContext"/> for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Adds no fields of its own; the items are persisted by the base list.
			base.GetObjectData(info, context);
		}

		#endregion
	}
}
