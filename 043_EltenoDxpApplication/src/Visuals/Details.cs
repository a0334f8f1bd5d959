/*
 * Holds a document node's detail items and display mode as undoable properties, and serializes and
 * restores both. Both constructors set up a relay that raises DataConfiguration when the item
 * collection changes or any ExpressionColumn below this node changes its data configuration.
 * ConfigurePlotDataTriggers registers the same two triggers with a caller-supplied list. The other
 * members walk the items in collection order: they flatten detail generators, look up a named
 * item, gather expression columns, and prune expression items or axis items whose axis is null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Used in a <see cref="VisualElement"/> to display extra data for every row defined in the visuals.
	/// </summary>
	[PersistenceVersion(2, 0)]
	[ApiVersion("2.0")]
	[Serializable]
	public class Details : DocumentNode
	{
		/// <summary>
		/// The field is never reassigned, but the collection it holds is changed in place by the
		/// Clear methods.
		/// </summary>
		private readonly DetailItemCollection items;
		private readonly UndoableProperty<DetailsDisplayMode> displayMode;

		/// <summary>
		/// This property names class contains all property names valid for the <see cref="Details"/> node.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			[ApiVersion("2.0")]
			public static readonly PropertyName DisplayMode = CreatePropertyName("DisplayMode");

			internal static readonly PropertyName DataConfiguration = CreatePropertyName("DataConfiguration");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal Details()
		{
			CreateReadOnlyProperty<DetailItemCollection>(PrivatePropertyNames.Items, new DetailItemCollection(), out items);
			// New nodes start in ColumnNames display mode.
			CreateProperty(PropertyNames.DisplayMode, out displayMode, DetailsDisplayMode.ColumnNames);
			// Both constructors call this, so the relay exists whether the node is new or
			// deserialized.
			InitRuntimeProperties();
		}

		private void InitRuntimeProperties()
		{
			// The trigger pair matches ConfigurePlotDataTriggers, so a change to either one is
			// seen in both places.
			CreateEventRelay(PropertyNames.DataConfiguration, delegate
			{
				return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(Items, DetailItemCollection.PropertyNames.Items), Trigger.CreateSubTreeTrigger(this, typeof(ExpressionColumn), ExpressionColumn.PropertyNames.DataConfiguration));
			});
		}

		/// <summary>
		/// The items to display.
		/// </summary>
		public DetailItemCollection Items
		{
			[ApiVersion("2.0")]
			get
			{
				return items;
			}
		}

		/// <summary>
		/// Defines how details are displayed when on-demand details form is displayed.
		/// </summary>
		public DetailsDisplayMode DisplayMode
		{
			[ApiVersion("2.0")]
			get
			{
				return displayMode.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				displayMode.Value = value;
			}
		}

		/// <summary>
		/// This is an iterator, so nothing runs until a caller enumerates it. Each item's
		/// generators come out in turn, following item order.
		/// </summary>
		internal IEnumerable<DetailsRetriever> GetDetailGenerators(DataRowCursorBuilder cursorBuilder)
		{
			foreach (DetailItem detailItem in (IEnumerable<DetailItem>)items)
			{
				IEnumerable<DetailsRetriever> detailGenerators = detailItem.GetDetailGenerators(cursorBuilder);
				foreach (DetailsRetriever item in detailGenerators)
				{
					yield return item;
				}
			}
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal DetailItem GetDetailItem(string name)
		{
			// Items that are not NamedDetailItem are skipped. The first name match wins. The
			// result is null when nothing matches, or when the collection is empty.
			foreach (DetailItem item in (IEnumerable<DetailItem>)items)
			{
				NamedDetailItem namedDetailItem = item as NamedDetailItem;
				if (namedDetailItem != null && namedDetailItem.Name == name)
				{
					return item;
				}
			}
			return null;
		}

		internal virtual void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			// These are the same two triggers used by the DataConfiguration relay.
			triggers.Add(Trigger.CreatePropertyTrigger(Items, DetailItemCollection.PropertyNames.Items));
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(ExpressionColumn), ExpressionColumn.PropertyNames.DataConfiguration));
		}

		internal void AddExpressionColumns(IList<IExpressionColumn> columns)
		{
			foreach (DetailItem detailItem in (IEnumerable<DetailItem>)items)
			{
				if (detailItem is ExpressionDetailItem)
				{
					// Each ExpressionDetailItem adds the DataConfiguration of the ExpressionColumn
					// that its context returns. Other item types add nothing.
					ExpressionColumn service = detailItem.Context.GetService<ExpressionColumn>();
					columns.Add(service.DataConfiguration);
				}
			}
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal void ClearDataReferences()
		{
			// Walks backwards, so a removal never shifts an index that is still to be visited. For
			// example, with expression items at 1 and 2, index 2 goes first and then index 1 is
			// still correct.
			for (int i = items.Count - 1; i >= 0; i--)
			{
				if (items[i] is ExpressionDetailItem)
				{
					// Passes false as the second argument, while ClearInvalidAxisItems passes
					// true.
					items.RemoveAt(i, false);
				}
			}
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal void ClearInvalidAxisItems()
		{
			for (int i = items.Count - 1; i >= 0; i--)
			{
				AxisDetailItem axisDetailItem = items[i] as AxisDetailItem;
				if (axisDetailItem != null && axisDetailItem.Axis == null)
				{
					items.RemoveAt(i, true);
				}
			}
		}

		/// <summary>
		/// Returns a service object by type.
		/// </summary>
		/// <param name="serviceType">A service type.</param>
		/// <returns>An object that implements the requested type.</returns>
		protected override object GetService(Type serviceType)
		{
			// A request for Details returns this node. Any other type goes to the base lookup.
			if (serviceType == typeof(Details))
			{
				return this;
			}
			return base.GetService(serviceType);
		}

		internal Details(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Reads the same property names that GetObjectData writes.
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Items, out items);
			DeserializeProperty(info, context, PropertyNames.DisplayMode, out displayMode);
			InitRuntimeProperties();
		}

		/// <summary>
		/// Is called when the object is serialized.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Items, items);
			SerializeProperty(info, context, displayMode);
		}
	}
}
