using Elteno.Dxp.Framework.DocumentModel;
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals.Labels
{
	/// <summary>
	/// A collection of MovedLabels
	/// </summary>
	[Serializable]
	[Elteno.Dxp.Framework.Persistence.NotPersisted]
	internal class MovedLabelCollection : DocumentNodeListBase<MovedLabel>
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public MovedLabelCollection()
		{
		}

		///<summary>
		/// The base constructor used for de-serialization.
		/// </summary>
		protected MovedLabelCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Internal method for adding an item to the collection without exposing the collection for modification.
		/// An existing item for the same labelled item is replaced.
		/// </summary>
		internal void Add(MovedLabel movedLabel)
		{
			// Removing the old entry and adding the new one run in one transaction, so both take
			// effect together.
			Transactions.ExecuteTransaction(delegate ()
			{
				for (int i = 0; i < this.Count; ++i)
				{
					// Only the first match is removed; the collection is expected to hold at most
					// one entry per labelled item, which this method keeps.
					if (this[i].LabelledItemIdentifier.Equals(movedLabel.LabelledItemIdentifier))
					{
						base.InternalRemoveAt(i);
						break;
					}
				}
				base.InternalAdd(movedLabel);
			});
		}

		/// <summary>
		/// Internal method for removing all items from the collection without exposing the collection for modification.
		/// </summary>
		internal void Clear()
		{
			// Runs without a wrapping transaction, unlike Add.
			base.InternalClear();
		}

		/// <summary>
		/// Implementation of the serialization.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Since Clone cannot clone collections by default they have to implement PropertyNames for serialization.
		/// Basically this enables reflection when cloning the collection.
		/// </summary>
		public abstract class PropertyNames : DocumentNodeListBase<MovedLabel>.PropertyNames
		{
			protected PropertyNames() { }
		}
	}
}
