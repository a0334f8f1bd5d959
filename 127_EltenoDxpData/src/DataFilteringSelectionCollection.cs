using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a collection of data filtering selections.
	/// </summary>
	[Serializable]
	[ApiVersion(ApiVersions.V20)]
	[PersistenceVersion(3, 10)]
	public sealed class DataFilteringSelectionCollection : DocumentNode, IEnumerable<DataFilteringSelection>
	{
		private readonly UndoableCrossReferenceProperty<DataFilteringSelection> defaultFiltering;
		private readonly UndoableKeyedZombieCollection<string, DataFilteringSelection, RemovedDataSelection> selections;

		[DoNotUseOutsideAssembly]
		internal DataFilteringSelectionCollection()
		{
			// Items are keyed by each selection's Name property; removed items are kept as
			// RemovedDataSelection entries so an undo can restore them.
			CreateProperty(PropertyNames.Items, DataSelection.PropertyNames.Name, RemovedDataSelection.Create, out selections);
			// Every new collection starts with one selection under the localized filtered-rows
			// name, so the at-least-one rule holds from the start.
			var filteredRows = new DataFilteringSelection(Properties.Resources.FilteredRowsName);
			selections.Add(filteredRows);
			// The default reference is created after the selection is added, so it points at an
			// item already in the collection.
			CreateProperty(PropertyNames.DefaultFilteringReference, out defaultFiltering, filteredRows);
		}

		private DataFilteringSelectionCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Items are read before the default reference, in the same order as the constructor
			// and GetObjectData.
			DeserializeProperty(info, context, PropertyNames.Items, DataSelection.PropertyNames.Name, RemovedDataSelection.Create, out selections);
			DeserializeProperty(info, context, PropertyNames.DefaultFilteringReference, out defaultFiltering);
		}

		/// <summary>
		/// Gets the number of data filtering selections in the collection.
		/// </summary>
		public int Count { [ApiVersion(ApiVersions.V20)] get { return selections.Count; } }

		/// <summary>
		/// Gets a reference to the current default data filtering selections.
		/// </summary>
		public DataFilteringSelection DefaultFilteringReference
		{
			[ApiVersion(ApiVersions.V20)]
			get
			{
				// The default reference can be left empty, for instance after its target selection
				// was removed; the first remaining selection then stands in, and the collection is
				// expected never to be empty.
				if (defaultFiltering.Value == null)
				{
					foreach (var selection in this)
					{
						return selection;
					}
					throw ExceptionHelper.InvalidOperation("Invalid state, there should always be a filtering selection.");
				}
				return defaultFiltering.Value;
			}
		}

		/// <summary>
		/// Gets the <see cref="DataFilteringSelection"/> with the specified name.
		/// </summary>
		/// <exception cref="ArgumentException">Thrown if <paramref name="name"/> does not exist in the collection of data selections.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
		public DataFilteringSelection this[string name]
		{
			[ApiVersion(ApiVersions.V20)]
			get
			{
				// Rejects an empty name as well as null, so neither reaches the key lookup.
				Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
				if (!selections.ContainsKey(name))
				{
					throw ExceptionHelper.Argument("No filtering selection with the name '{0}' exists.", name);
				}
				return selections[name];
			}
		}

		/// <summary>
		/// Adds a new filtering selection with the specified name.
		/// </summary>
		/// <param name="name">The name of the new filtering selection.</param>
		/// <returns>The added filtering selection.</returns>
		/// <exception cref="ArgumentException">A non-unique name is specified.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
		[ApiVersion(ApiVersions.V20)]
		public DataFilteringSelection Add(string name)
		{
			// Name validation and the uniqueness check are left to the selection and the keyed
			// collection; a duplicate name throws ArgumentException.
			var filtering = new DataFilteringSelection(name);
			selections.Add(filtering);
			return filtering;
		}

		/// <summary>
		/// Determines whether the collection contains a filtering selection with the specified name.
		/// </summary>
		/// <param name="name">The name to check for.</param>
		/// <returns><see langword="true"/> if a selection with the specified name is found in the collection; otherwise <see langword="false"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
		[ApiVersion(ApiVersions.V20)]
		public bool Contains(string name)
		{
			// Unlike the indexer, the name is not validated here before the lookup.
			return selections.ContainsKey(name);
		}

		/// <summary>
		/// Removes the specified filtering selection.
		/// </summary>
		/// <param name="dataSelection">The data filtering selection to remove.</param>
		/// <exception cref="ArgumentException">A foreign data selection is specified, or the specified data selection is the last data selection in the data table.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="dataSelection"/> is <see langword="null"/>.</exception>
		[ApiVersion(ApiVersions.V20)]
		public void Remove(DataFilteringSelection dataSelection)
		{
			Robustness.ValidateArgumentNotNull("dataSelection", dataSelection);
			DataFilteringSelection selection;
			// A name that is not in the collection is ignored silently instead of raising an
			// error.
			if (!TryGetValue(dataSelection.Name, out selection))
				return;
			// The name lookup alone cannot tell a selection of this collection from an equally
			// named one held elsewhere, so identity is compared before removing.
			if (dataSelection != selection)
				throw ExceptionHelper.Argument("Foreign data selection.");
			// Checked only after the selection is known to belong here, so removing a selection
			// that is absent never throws, even when one selection is left.
			if (Count == 1)
				throw ExceptionHelper.Argument("Cannot remove the last data selection.");

			selections.Remove(dataSelection.Name);
		}

		/// <summary>
		/// Tries to get the <see cref="DataFilteringSelection"/> object stored in the collection with the specified name.
		/// </summary>
		/// <param name="name">The name of the selection.</param>
		/// <param name="dataSelection">
		/// When this method returns, contains the <see cref="DataFilteringSelection"/>
		/// object stored in the collection with the specified name, or <see langword="null"/> if no selection with the specified name is found.
		/// </param>
		/// <returns>
		/// <see langword="true"/> if an <see cref="DataFilteringSelection"/> object is
		/// stored in the collection with the specified name; otherwise <see langword="false"/>.
		/// </returns>
		[ApiVersion(ApiVersions.V20)]
		public bool TryGetValue(string name, out DataFilteringSelection dataSelection)
		{
			return selections.TryGetValue(name, out dataSelection);
		}

		[ApiVersion(ApiVersions.V20)]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		[ApiVersion(ApiVersions.V20)]
		public IEnumerator<DataFilteringSelection> GetEnumerator()
		{
			// Enumerates in the keyed collection's own order; the default getter's fallback relies
			// on this order.
			return selections.GetEnumerator();
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, selections);
			// Written after the items, matching the read order in the deserialization constructor.
			SerializeProperty(info, context, defaultFiltering);
		}

		/// <summary>
		/// A list of property name declarations for the <see cref="DataFilteringSelectionCollection"/> class.
		/// </summary>
		[ApiVersion(ApiVersions.V20)]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			[DoNotUseOutsideAssembly]
			internal PropertyNames() { }

			/// <summary>
			/// Defines the name corresponding to the <see cref="DataFilteringSelectionCollection.DefaultFilteringReference"/> property.
			/// </summary>
			[ApiVersion(ApiVersions.V20)]
			public static readonly PropertyName DefaultFilteringReference = CreatePropertyName("DefaultFiltering");

			/// <summary>
			/// Defines the name corresponding to the items in the collection.
			/// </summary>
			[ApiVersion(ApiVersions.V20)]
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}
	}
}
