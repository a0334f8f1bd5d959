/*
 * Exposes a DataSelectionProvider as a partial selection of a data table, passing Selection, live
 * validity and modified filter columns straight through to the provider. Both constructors set up
 * the provider reference first and then call InitRuntimeProperties. That call relays changes of
 * the provider's Selection property as changes of this node's Selection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a partial selection for an external data source.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[DoNotUseOutsideAssembly]
	sealed class PartialExternalSelection : PartialSelection
	{
		/// <summary>
		/// Held as an undoable cross reference, not owned by this node; every forwarding member
		/// reads its current Value.
		/// </summary>
		readonly UndoableCrossReferenceProperty<DataSelectionProvider> selectionProvider;

		public abstract new class PropertyNames : PartialSelection.PropertyNames
		{
			protected PropertyNames()
			{
			}

			internal static readonly PropertyName SelectionProvider = DocumentNode.PropertyNames.CreatePropertyName("SelectionProvider");
		}

		public PartialExternalSelection(DataTable dataTable, DataSelectionProvider provider)
			: base(dataTable, DataSelectionOperation.Intersect)
		{
			// The operation is fixed to Intersect for every instance of this type, whatever the
			// provider selects.
			CreateProperty(PropertyNames.SelectionProvider, out this.selectionProvider, provider);
			InitRuntimeProperties();
		}

		private PartialExternalSelection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.SelectionProvider, out this.selectionProvider);
			// Must run after the property is restored, because the relay trigger reads the
			// SelectionProvider property.
			InitRuntimeProperties();
		}

		public override Selection Selection
		{
			get { return this.selectionProvider.Value.GetQuery(); }
		}

		public override bool TryGetSelectionValidInLive(out Selection selection)
		{
			return this.selectionProvider.Value.TryGetQueryValidInLive(out selection);
		}

		public IList<DataColumn> CurrentModifiedFilterColumns
		{
			get
			{
				return this.selectionProvider.Value.CurrentModifiedFilterColumns;
			}
		}

		[DoNotUseOutsideAssembly]
		internal DataSelectionProvider SelectionProvider
		{
			get { return this.selectionProvider.Value; }
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, this.selectionProvider);
		}

		static readonly StatelessDependencyDeclarer SelectionTrigger = new StatelessDependencyDeclarer(SelectionTrigger_);

		/// <summary>
		/// Fires when this node's SelectionProvider reference changes or when the referenced
		/// provider's Selection property changes.
		/// </summary>
		static Trigger SelectionTrigger_(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger<DataSelectionProvider>(
				node, PartialExternalSelection.PropertyNames.SelectionProvider,
				DataSelectionProvider.PropertyNames.Selection);
		}

		void InitRuntimeProperties()
		{
			// Turns those trigger firings into changes of this node's Selection property, so
			// listeners need not watch the provider themselves.
			CreateEventRelay(PartialSelection.PropertyNames.Selection, SelectionTrigger);
		}
	}
}
