using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a collection of filterings that can be used with a <see cref="Visualization"/>. <BR />
	/// The names of the filtering schemes are unique and case-insensitive within the collection.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 10)]
	[ApiVersion("2.0")]
	public sealed class VisualizationFilteringCollection : DocumentNode, IEnumerable<DataSelection>
	{
		#region Fields

		private readonly UndoableList<VisualizationFilteringReference> items;

		#endregion

		#region Constructors

		internal VisualizationFilteringCollection()
		{
			this.CreateProperty(PropertyNames.Items, out this.items);
		}

		#endregion

		#region Methods

		/// <inheritdoc/>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// Runs once per hierarchy change even when several references in the subtree change
			// together.
			eventManager.AddEventHandler(
				InternalEventExecutionMode.ExecuteInCurrentView,
				FilteringReferenceChanged,
				Trigger.CreateSubTreeTrigger(this, typeof(VisualizationFilteringReference), VisualizationFilteringReference.PropertyNames.Reference));
		}

		/// <summary>
		/// Drops an entry as soon as its cross reference becomes null, which keeps the indexer and
		/// enumerator from yielding null selections.
		/// </summary>
		private void FilteringReferenceChanged(DocumentNode node, PropertyName propertyName)
		{
			var vfr = node as VisualizationFilteringReference;

			// Remove invalid references
			if (vfr != null && vfr.Reference == null)
			{
				this.items.Remove(vfr);
			}
		}

		/// <summary>
		/// The count of the filterings.
		/// </summary>
		[ApiVersion("2.0")]
		public int Count
		{
			get { return this.items.Count; }
		}

		/// <summary>
		/// Gets a <see cref="DataSelection"/> from the position in the collection by index.
		/// </summary>
		/// <param name="index">The index of the <see cref="DataSelection"/>.</param>
		[ApiVersion("2.0")]
		public DataSelection this[int index]
		{
			get { return this.items[index].Reference; }
		}

		/// <summary>
		/// Determines whether the collection contains a <see cref="DataSelection"/>.
		/// </summary>
		/// <param name="dataSelection">The <see cref="DataSelection"/> to look for.</param>
		/// <returns>true if the collection contains the <see cref="DataSelection"/>; otherwise, false.</returns>
		[ApiVersion("2.0")]
		public bool Contains(DataSelection dataSelection)
		{
			return IndexOf(dataSelection) >= 0;
		}

		/// <summary>
		/// Returns the index of the <see cref="DataSelection"/>.
		/// </summary>
		/// <param name="dataSelection">The <see cref="DataSelection"/> to locate.</param>
		/// <returns>The index of the <see cref="DataSelection"/> if found; otherwise, -1.</returns>
		[ApiVersion("2.0")]
		public int IndexOf(DataSelection dataSelection)
		{
			var index = 0;
			foreach (var vfr in this.items)
			{
				// Matches by reference equality, so two distinct selection objects are never
				// treated as duplicates.
				if (vfr.Reference == dataSelection)
				{
					return index;
				}
				index++;
			}
			return -1;
		}

		/// <summary>
		/// Adds a <see cref="DataSelection"/>.
		/// </summary>
		/// <param name="dataSelection">The <see cref="DataSelection"/> to add.</param>
		[ApiVersion("2.0")]
		public void Add(DataSelection dataSelection)
		{
			// Keeps the uniqueness rule: adding a selection already present does nothing.
			if (!this.Contains(dataSelection))
			{
				this.items.Add(new VisualizationFilteringReference(dataSelection));
			}
		}

		internal override void ResolveCompatibility(
			CompatibilityItemCollection compatibilityItems,
			CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			// Documents loaded from older data may hold the same selection twice; duplicates are
			// removed after compatibility fixes run.
			RemoveDuplicates();
		}

		private void RemoveDuplicates()
		{
			// Detect duplicates by using a hashtable
			var set = new HashSet<DataSelection>();

			// Walks backwards so RemoveAt does not shift the entries still to be visited; the last
			// copy is removed and the first kept, so [A, B, A] becomes [A, B].
			for (var i = this.Count - 1; i >= 0; i--)
			{
				if (set.Contains(this.items[i].Reference))
				{
					this.RemoveAt(i);
				}
				else
				{
					set.Add(this.items[i].Reference);
				}
			}
		}

		/// <summary>
		/// Removes a <see cref="DataSelection"/>.
		/// </summary>
		/// <param name="dataSelection">The <see cref="DataSelection"/> to remove.</param>
		/// <returns>true if the there was a <see cref="DataSelection"/> to remove; otherwise, false.</returns>
		[ApiVersion("2.0")]
		public bool Remove(DataSelection dataSelection)
		{
			int index = IndexOf(dataSelection);

			if (index < 0)
			{
				return false;
			}

			RemoveAt(index);

			return true;
		}

		/// <summary>
		/// Removes a <see cref="DataSelection"/>.
		/// </summary>
		/// <param name="index">The index of the <see cref="DataSelection"/> to remove.</param>
		[ApiVersion("2.0")]
		public void RemoveAt(int index)
		{
			this.items.RemoveAt(index);
		}

		/// <summary>
		/// Replaces the collections with new content.
		/// </summary>
		/// <param name="dataSelections">The replacements.</param>
		[ApiVersion("2.0")]
		public void ReplaceAll(IEnumerable<DataSelection> dataSelections)
		{
			var didChange = false;
			var newDataSelections = new List<DataSelection>(dataSelections);
			// Skips any write when the new sequence equals the current one item by item, so no
			// undo step or change event is produced for a no-op.
			if (newDataSelections.Count != this.items.Count)
			{
				didChange = true;
			}
			else
			{
				for (var i = 0; i < this.items.Count; i++)
				{
					if (this.items[i].Reference != newDataSelections[i])
					{
						didChange = true;
						break;
					}
				}
			}

			if (didChange)
			{
				// Keeps the first occurrence of each selection in input order, so [A, B, A] is
				// stored as [A, B].
				var newDataSelectionsSet = new HashSet<DataSelection>(); // Remove duplicates
				var referencesToAdd = new List<VisualizationFilteringReference>();
				foreach (var ds in newDataSelections)
				{
					if (!newDataSelectionsSet.Contains(ds))
					{
						referencesToAdd.Add(new VisualizationFilteringReference(ds));
						newDataSelectionsSet.Add(ds);
					}
				}

				// Replaces the whole list in one call rather than item by item.
				this.items.ReplaceAll(referencesToAdd);
			}
		}

		internal IEnumerable<DataMarkingSelection> Markings
		{
			get
			{
				// Filters the selections down to marking selections, skipping plain filterings.
				foreach (DataSelection dataSelection in this)
				{
					var markingSelection = dataSelection as DataMarkingSelection;
					if (markingSelection != null)
					{
						yield return markingSelection;
					}
				}
			}
		}

		private VisualizationFilteringCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.DeserializeProperty(info, context, PropertyNames.Items, out this.items);
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.items);
		}

		/// <inheritdoc/>
		#region IEnumerable<DataSelection> Members

		[ApiVersion("2.0")]
		public IEnumerator<DataSelection> GetEnumerator()
		{
			foreach (var vfr in this.items)
			{
				yield return vfr.Reference;
			}
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		#endregion

		#region Classes

		/// <summary>
		/// The names of the properties for a <see cref="VisualizationFilteringCollection"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames()
			{
			}
			#region Properties

			/// <summary>
			/// The name of the items property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");

			#endregion
		}

		/// <summary>
		/// Wraps one selection as a child node so the list can hold a cross reference that becomes
		/// null when the selection goes away.
		/// </summary>
		[Serializable]
		[PersistenceVersion(2, 10)]
		[DoNotUseOutsideAssembly]
		internal class VisualizationFilteringReference : DocumentNode
		{
			#region Fields

			private readonly UndoableCrossReferenceProperty<DataSelection> reference;

			#endregion

			#region Constructors

			internal VisualizationFilteringReference(DataSelection item)
			{
				this.CreateProperty(PropertyNames.Reference, out this.reference, item);
				// Must also run after deserialization, because event relays are runtime state and
				// are not persisted.
				this.InitRuntimeState();
			}

			#endregion

			#region Methods

			private void InitRuntimeState()
			{
				// Creation and property changes of references will result in a "visualization data property changed"-event for this property name.
				this.CreateEventRelay(
					PropertyNames.Selection,
					node => Trigger.CreateMutablePropertyTrigger<DataSelection>(node, PropertyNames.Reference, DataSelection.PropertyNames.Selection));
			}

			#endregion

			#region Properties

			internal DataSelection Reference
			{
				get { return this.reference.Value; }
				set { this.reference.Value = value; }
			}

			#endregion

			#region SerializationMembers

			protected VisualizationFilteringReference(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				this.DeserializeProperty(info, context, PropertyNames.Reference, out this.reference);
				this.InitRuntimeState();
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				this.SerializeProperty(info, context, this.reference);
			}

			#endregion

			/// <summary>
			/// The names of the properties for a <see cref="VisualizationFilteringReference"/>.
			/// </summary>
			public abstract class PropertyNames : DocumentNode.PropertyNames
			{
				protected PropertyNames()
				{
				}
				#region Properties

				/// <summary>
				/// The name of the reference property.
				/// </summary>
				internal static readonly PropertyName Reference = CreatePropertyName("Reference");

				/// <summary>
				/// For property change relays.
				/// </summary>
				internal static readonly PropertyName Selection = CreatePropertyName("Selection");
				#endregion
			}
		}

		#endregion
	}
}
