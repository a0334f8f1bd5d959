/*
 * Defines the treemap's detail items and its hierarchy and size axes as serializable document
 * nodes. TreemapDetails looks up its Size, Color and Hierarchy items by name from the base detail
 * store. TreemapHierarchyAxis keeps a zoom path, a category key with one part per hierarchy level.
 * It resolves that path by walking from the hierarchy roots down through the children, one key
 * part at a time. When the axis expression changes, an invariant keeper clears the path if it no
 * longer resolves. TreemapSizeAxis owns a nested continuous axis that shares its
 * numeric-and-time-span configuration, and it builds a numeric cursor over its bound column.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	[Serializable]
	[PersistenceVersion(5, 0)]
	[ApiVersion("3.0.0")]
	public sealed class TreemapDetails : Details
	{
		public NamedDetailItem Size
		{
			[ApiVersion("3.0.0")]
			get
			{
				// The as cast yields null when the item under this name is missing or is not a
				// NamedDetailItem, so callers must handle null.
				return GetDetailItem("Size") as NamedDetailItem;
			}
		}

		public NamedDetailItem Color
		{
			[ApiVersion("3.0.0")]
			get
			{
				return GetDetailItem("Color") as NamedDetailItem;
			}
		}

		public NamedDetailItem Hierarchy
		{
			[ApiVersion("3.0.0")]
			get
			{
				return GetDetailItem("Hierarchy") as NamedDetailItem;
			}
		}

		[DoNotUseOutsideAssembly]
		internal TreemapDetails()
		{
		}

		private TreemapDetails(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
	[Serializable]
	[PersistenceVersion(5, 0)]
	[ApiVersion("3.0.0")]
	public sealed class TreemapHierarchyAxis : CategoricalAxisBase
	{
		[ApiVersion("3.0.0")]
		public abstract class PropertyNames : Axis.PropertyNames
		{
			[ApiVersion("3.0.0")]
			public static readonly PropertyName ZoomPath = DocumentNode.PropertyNames.CreatePropertyName("ZoomPath");

			protected PropertyNames()
			{
			}
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName LegendItem = DocumentNode.PropertyNames.CreatePropertyName("LegendItem");

			protected PrivatePropertyNames()
			{
			}
		}

		private readonly LegendTreemapHierarchyItem legendItem;

		private readonly Elteno.Dxp.Framework.DocumentModel.UndoableProperty<CategoryKey> zoomPath;

		public LegendTreemapHierarchyItem LegendItem
		{
			[ApiVersion("3.0.0")]
			get
			{
				return legendItem;
			}
		}

		public CategoryKey ZoomPath
		{
			[ApiVersion("3.0.0")]
			get
			{
				// Brings ZoomPath up to date through the invariant mechanism before reading it, so
				// the keeper registered in DeclareInternalEventHandlers can clear a path made
				// stale by an expression change.
				EnsureInvariantHolds(PropertyNames.ZoomPath);
				return zoomPath.Value;
			}
			[ApiVersion("3.0.0")]
			set
			{
				// Null is rejected; the unzoomed state is an empty key, not null.
				Robustness.ValidateArgumentNotNull("ZoomPath", value);
				zoomPath.Value = value;
			}
		}

		[DoNotUseOutsideAssembly]
		internal TreemapHierarchyAxis(string name)
			: base(name)
		{
			CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendTreemapHierarchyItem(true), out legendItem);
			// The default is an empty key, which GetZoomedNode reads as not zoomed and answers
			// with -1.
			CreateProperty(PropertyNames.ZoomPath, out zoomPath, new CategoryKey(new object[0]));
		}

		/// <summary>
		/// Returns null when there is no plot data model, no view, or no index column under this
		/// axis name, so callers must handle null.
		/// </summary>
		internal ExpressionCursor<int> CreateLeafIndexCursor(DataRowCursorBuilder cursorBuilder)
		{
			PlotDataModel plotDataModel = base.Context.GetService<PlotDataModel>();
			if (plotDataModel != null && plotDataModel.View != null && plotDataModel.View.TryGetColumn(Elteno.Dxp.Data.Visuals.PlotDataModelNames.GetAxisIndexColumnName(base.Name), out var column))
			{
				return cursorBuilder.Create<int>(column);
			}
			return null;
		}

		/// <summary>
		/// Returns -1 for an empty path, a missing row mapper or hierarchy, or a path that does not
		/// resolve; otherwise returns the index of the deepest node the path names.
		/// </summary>
		internal int GetZoomedNode()
		{
			CategoryKey value = zoomPath.Value;
			if (value.IsEmpty)
			{
				return -1;
			}
			Elteno.Dxp.Data.Visuals.CategoryMapper rowMapper = Categorical.RowMapper;
			if (rowMapper == null)
			{
				return -1;
			}
			Elteno.Dxp.Data.CxxDataHierarchy hierarchy = rowMapper.Hierarchy;
			if (hierarchy == null)
			{
				return -1;
			}
			return GetNodeIndex(hierarchy, value);
		}

		[DoNotUseOutsideAssembly]
		internal static int GetNodeIndex(Elteno.Dxp.Data.CxxDataHierarchy hierarchy, CategoryKey key)
		{
			Robustness.ValidateArgumentNotNull("hierarchy", hierarchy);
			Robustness.ValidateArgumentNotNull("key", key);
			List<object> list = new List<object>();
			IEnumerable<object> parts = key.Parts;
			foreach (object obj in parts)
			{
				list.Add(obj);
			}
			// A key with more parts than the hierarchy has levels cannot name a node; for example,
			// three parts against two levels gives -1.
			if (list.Count > hierarchy.LevelCount)
			{
				return -1;
			}
			// The walk starts at the root nodes, and each matched part narrows indexSet to that
			// node's children.
			Elteno.Dxp.Data.IndexSet indexSet = hierarchy.Roots;
			int nodeIndex = -1;
			foreach (object item in list)
			{
				bool partFound = false;
				// The node keys are enumerated in step with indexSet, so the i-th key belongs to
				// the i-th node. For example, with the key ["Europe","France"], the first pass
				// matches the root keyed "Europe" and moves to its children, and the second pass
				// matches "France" there and returns that node's index.
				using (IEnumerator<object> nodeKeys = hierarchy.GetNodeKeys(indexSet).GetEnumerator())
				{
					foreach (int node in indexSet)
					{
						nodeKeys.MoveNext();
						// object.Equals compares by value, so boxed keys of equal value match.
						if (Equals(nodeKeys.Current, item))
						{
							partFound = true;
							indexSet = hierarchy.GetChildren(node);
							nodeIndex = node;
							break;
						}
					}
				}
				// Any unmatched part ends the search with -1, even when earlier parts matched.
				if (!partFound)
				{
					return -1;
				}
			}
			// For an empty key the loop never runs, so -1 is returned.
			return nodeIndex;
		}

		internal override bool OnConfigureAxis(Visualization plot, PlotHeuristics heuristics)
		{
			// Sets AllowAutoBin before the base configuration runs, so the base step sees it.
			heuristics.SetProperty("AllowAutoBin", true);
			return base.OnConfigureAxis(plot, heuristics);
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// Registers UpdateZoomPath as the keeper of ZoomPath, triggered whenever this axis's
			// Expression property changes.
			eventManager.AddInvariantKeeper(UpdateZoomPath, PropertyNames.ZoomPath, Trigger.CreatePropertyTrigger(this, PropertyNames.Expression));
		}

		private void UpdateZoomPath()
		{
			// The lookup runs inside this suppression scope, and the using block releases the
			// scope even if the lookup throws.
			using (new DataViewEvaluationOnApplicationThreadSuppression())
			{
				// A path that still resolves is kept; only a path that no longer resolves is
				// cleared.
				if (GetZoomedNode() < 0)
				{
					ZoomPath = CategoryKey.Empty;
				}
			}
		}

		private TreemapHierarchyAxis(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// These property names must match the ones written in GetObjectData, or the stored
			// values are not found on load.
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out legendItem);
			DeserializeProperty(info, context, PropertyNames.ZoomPath, out zoomPath);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, legendItem);
			SerializeProperty(info, context, zoomPath);
		}
	}
	[Serializable]
	[PersistenceVersion(5, 0)]
	[ApiVersion("3.0.0")]
	public sealed class TreemapSizeAxis : Axis
	{
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName ContinuousAxis = DocumentNode.PropertyNames.CreatePropertyName("ContinuousAxis");

			public static readonly PropertyName LegendItem = DocumentNode.PropertyNames.CreatePropertyName("LegendItem");

			protected PrivatePropertyNames()
			{
			}
		}

		[Serializable]
		[PersistenceVersion(5, 0)]
		[DoNotUseOutsideAssembly]
		internal sealed class TreemapSizeAxisContinuous : ContinuousAxis
		{
			[Protected]
			internal TreemapSizeAxisContinuous(AxisConfiguration configuration)
				: base(configuration)
			{
			}

			private TreemapSizeAxisContinuous(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}
		}

		private readonly TreemapSizeAxisContinuous continuousAxis;

		private readonly LegendTreemapSizeItem legendItem;

		public LegendTreemapSizeItem LegendItem
		{
			[ApiVersion("3.0.0")]
			get
			{
				return legendItem;
			}
		}

		[DoNotUseOutsideAssembly]
		internal TreemapSizeAxisContinuous Continuous => continuousAxis;

		[DoNotUseOutsideAssembly]
		internal TreemapSizeAxis(string name)
			: this(name, AxisConfiguration.NumericAndTimeSpanSingleAxis())
		{
		}

		private TreemapSizeAxis(string name, AxisConfiguration configuration)
			: base(name, configuration)
		{
			// The nested continuous axis receives the same configuration instance as this axis, so
			// changes to one are seen by both.
			CreateReadOnlyProperty(PrivatePropertyNames.ContinuousAxis, new TreemapSizeAxisContinuous(configuration), out continuousAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendTreemapSizeItem(true), out legendItem);
		}

		private TreemapSizeAxis(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, out continuousAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out legendItem);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, continuousAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, legendItem);
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			// Time span support is switched on after the base compatibility step, whatever that
			// step set.
			base.Configuration.SupportsTimeSpan = true;
		}

		/// <summary>
		/// Returns null when no column is bound; otherwise returns a numeric cursor over the bound
		/// column.
		/// </summary>
		internal ExpressionCursor<double> CreateSizeCursor(DataRowCursorBuilder cursorBuilder)
		{
			Elteno.Dxp.Data.IDataColumn column = base.Column;
			if (column == null)
			{
				return null;
			}
			return cursorBuilder.CreateNumeric(column);
		}

		/// <summary>
		/// The size axis has no categorical side; GetContinuousAxis returns the nested continuous
		/// axis instead.
		/// </summary>
		internal override ICategoricalAxis GetCategoricalAxis()
		{
			return null;
		}

		internal override IContinuousAxis GetContinuousAxis()
		{
			return continuousAxis;
		}
	}
}
