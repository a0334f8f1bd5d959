using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// A set class. Contains each element only once. 
	/// Contained elements are not garbage collected,
	/// until the set is cleared.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[ApiExtendable]
	[PersistenceVersion(2, 0)]
	[ActionModsApi("2.0",
		ActionModsApproval.NotApproved,
		ActionModCapability.Functional,
		"Extension APIs are not applicable to scripting.",
		false)]
	public class DocumentNodeSet<T> : DocumentNode, IEnumerable<T>, ICollection<T>
	{
		/// <summary>
		/// This class contains the list of names that correspond to the public properties in this class.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Contains the Name of the Items property.
			/// </summary>
			[ApiVersion("2.0")]
			[ActionModsApi("2.0",
				ActionModsApproval.Approved,
				ActionModCapability.Functional,
				"Elteno.Dxp.Framework.DocumentModel.DocumentNode.PropertyNames",
				false)]
			public static readonly PropertyName Items = CreatePropertyName(nameof(Items));
		}

		/// <summary>
		/// Duplicates are kept out by the undoable set. Contents stay reachable from undo history
		/// until the set is cleared.
		/// </summary>
		private readonly UndoableSet<T> items;

		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentNodeSet{T}"/> class
		/// that is empty and has the default initial capacity.
		/// </summary>
		[ApiVersion("2.0")]
		public DocumentNodeSet()
		{
			CreateProperty(PropertyNames.Items, out items);
		}
		
		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="info"> Serialization info. </param>
		/// <param name="context"> Serialization context. </param>
		[ApiVersion("2.0")]
		protected DocumentNodeSet(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info"> The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data. </param>
		/// <param name="context"> The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization. </param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, items);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns> A System.Collections.Generic.IEnumerator(T) that can be used to iterate through the collection. </returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0",
			ActionModsApproval.NotApproved,
			ActionModCapability.Functional,
			"Extension APIs are not applicable to scripting.",
			false)]
		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		[ApiVersion("2.0")]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region ICollection<T> Members

		/// <summary>
		/// Adds the specified item to this instance.
		/// </summary>
		/// <param name="item">The object to add to this instance.</param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0",
			ActionModsApproval.NotApproved,
			ActionModCapability.Functional,
			"Extension APIs are not applicable to scripting.",
			false)]
		public void Add(T item)
		{
			// Adding is an undoable change; adding an item already present does not add a second
			// copy.
			items.Add(item);
		}

		/// <summary>
		/// Removes all items from this collection.
		/// </summary>
		/// <remarks>
		///	<para> Doing this will clear the undo history for this collection as well. </para>
		/// </remarks>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0",
			ActionModsApproval.NotApproved,
			ActionModCapability.Functional,
			"Extension APIs are not applicable to scripting.",
			false)]
		public void Clear()
		{
			// Clearing also drops undo history for this set.
			items.Clear();
		}

		/// <summary>
		/// Determines whether this instance contains the specified item.
		/// </summary>
		/// <param name="item"> The object to locate in this collction. </param>
		/// <returns> True if item is an element of this collection, false otherwise. </returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0",
			ActionModsApproval.NotApproved,
			ActionModCapability.Functional,
			"Extension APIs are not applicable to scripting.",
			false)]
		public bool Contains(T item)
		{
			return items.Contains(item);
		}

		/// <summary>
		/// Copies the elements of this collection to an array, starting at a particular index.
		/// </summary>
		/// <param name="array"> The array to copy items to. </param>
		/// <param name="arrayIndex"> The index of the array where copying begins. </param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0",
			ActionModsApproval.NotApproved,
			ActionModCapability.Functional,
			"Extension APIs are not applicable to scripting.",
			false)]
		public void CopyTo(T[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Gets the number of items contained in this collection.
		/// </summary>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0",
			ActionModsApproval.NotApproved,
			ActionModCapability.Functional,
			"Extension APIs are not applicable to scripting.",
			false)]
		public int Count
		{
			get { return items.Count; }
		}

		/// <summary>
		/// Gets a value indicating whether this collection is read-only.
		/// </summary>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0",
			ActionModsApproval.NotApproved,
			ActionModCapability.Functional,
			"Extension APIs are not applicable to scripting.",
			false)]
		public bool IsReadOnly
		{
			// Forwards to the underlying set instead of returning a constant, so a read-only set
			// reports it.
			get { return items.IsReadOnly; }
		}

		/// <summary>
		/// Removes the first occurrence of the specified object from this collection.
		/// </summary>
		/// <param name="item"> The object to remove from this collection. </param>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0",
			ActionModsApproval.NotApproved,
			ActionModCapability.Functional,
			"Extension APIs are not applicable to scripting.",
			false)]
		public bool Remove(T item)
		{
			return items.Remove(item);
		}

		#endregion
	}
}
