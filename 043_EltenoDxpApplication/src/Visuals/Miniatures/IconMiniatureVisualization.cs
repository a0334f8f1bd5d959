/*
 * Shows one icon per table cell, whose shape and color come from the rules of an icon axis over a
 * numeric expression. The constructor creates the icon axis, the size, the alignment and the
 * details, and registers an "Icon" detail item that reads the axis rules. The serialization
 * constructor and GetObjectData read and write those same four properties. ComputeCells walks the
 * plot data view row by row with cursors built from one DataRowCursorBuilder and gives an IconCell
 * for each hierarchy leaf. CreateSimpleCells and the nested CellProducer both use that map, and
 * PopulateTableCellCore shows placeholder text until the producer's job has finished.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration.IconAlignment;
using Elteno.Dxp.Application.Visuals.Configuration.IconSize;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using SfStringAlignment = Elteno.Dxp.Drawing.Enums.SfStringAlignment;
using Elteno.Dxp.Drawing.SystemDrawing;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
	/// <summary>
	/// Represents an icon miniature visualization.
	/// </summary>
	[Serializable]
	[ApiVersion("4.0.0")]
	[PersistenceVersion(60, 0)]
	public sealed class IconMiniatureVisualization : MiniatureVisualization, IColorRuleVisualization
	{
		/// <summary>
		/// Defines the property names used by addon description.
		/// </summary>
		[ApiVersion("4.0.0")]
		public new abstract class PropertyNames : MiniatureVisualization.PropertyNames
		{
			/// <summary>
			/// Protected constructor.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The Alignment property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName Alignment = CreatePropertyName("Alignment");

			/// <summary>
			/// The IconSize property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName IconSize = CreatePropertyName("IconSize");
		}

		/// <summary>
		/// Names used only to persist the axis and the details; unlike PropertyNames they are not
		/// part of the public property set.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			public static readonly PropertyName Details = CreatePropertyName("Details");
			public static readonly PropertyName IconAxis = CreatePropertyName("IconAxis");
		}

		/// <summary>
		/// In GetObjectData this field is written through
		/// PersistenceCompatibilitySystemEnumCopyAttribute.SerializeProperty, not the plain
		/// SerializeProperty used for iconSize.
		/// </summary>
		[PersistenceCompatibilitySystemEnumCopy(60, 0)]
		private readonly UndoableProperty<SfStringAlignment> alignment;

		private readonly IconMiniatureVisualizationDetails details;
		private readonly IconAxis iconAxis;

		/// <summary>
		/// Percent of the smaller rendered image dimension; the default is 80 and the public setter
		/// accepts only 0 to 100.
		/// </summary>
		private readonly UndoableProperty<float> iconSize;

		/// <summary>
		/// The icon axis must exist before the last line runs, because the IconRuleDetailItem is
		/// built from IconAxis.Rules.
		/// </summary>
		private IconMiniatureVisualization() : base()
		{
			CreateReadOnlyProperty(PrivatePropertyNames.IconAxis, new IconAxis("Icon"), out iconAxis);
			CreateProperty(PropertyNames.IconSize, out iconSize, 80);
			CreateProperty(PropertyNames.Alignment, out alignment, SfStringAlignment.Center);

			CreateReadOnlyProperty(PrivatePropertyNames.Details, new IconMiniatureVisualizationDetails(), out details);

			AddDetails(details);
			details.Items.AddNamedItem(new IconRuleDetailItem("Icon", IconAxis.Rules));
		}

		/// <summary>
		/// Property names here must match those written by GetObjectData, or deserialization will
		/// not find the stored values.
		/// </summary>
		private IconMiniatureVisualization(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.IconAxis, out iconAxis);
			DeserializeProperty(info, context, PropertyNames.IconSize, out iconSize);
			DeserializeProperty(info, context, PropertyNames.Alignment, out alignment);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);
		}

		/// <summary>
		/// Gets or sets the alignment of the marker within the cell.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use TextAlignment instead.")]
		public StringAlignment Alignment
		{
			[ApiVersion("4.0.0")]
			get
			{
				// Alignment and TextAlignment are both converting views over AlignmentInternal, so
				// setting one changes what the other returns.
				return SystemDrawingEnumConverter.ToStringAlignment(AlignmentInternal);
			}
			[ApiVersion("4.0.0")]
			set
			{
				AlignmentInternal = SystemDrawingEnumConverter.ToSfStringAlignment(value);
			}
		}

		/// <summary>
		/// Gets or sets the alignment of the text within the cell.
		/// </summary>
		public TextAlign TextAlignment
		{
			[ApiVersion("12.5.0")]
			get
			{
				return Elteno.Dxp.Framework.Styles.DrawingStyleExtensions.ToTextAlign(AlignmentInternal);
			}
			[ApiVersion("12.5.0")]
			set
			{
				AlignmentInternal = Elteno.Dxp.Framework.Styles.DrawingStyleExtensions.ToStringAlignment(value);
			}
		}
		/// <summary>
		/// The single stored alignment, which GetAlignment also returns for cell layout; it is held
		/// in an undoable property.
		/// </summary>
		internal SfStringAlignment AlignmentInternal
		{
			get
			{
				return this.alignment.Value;
			}
			set
			{
				this.alignment.Value = value;
			}
		}

		/// <summary>
		/// Gets object containing miniature visualization configuration, providing a named detail items for first level hierarchy.
		/// </summary>
		public IconMiniatureVisualizationDetails Details
		{
			[ApiVersion("4.0.0")]
			get { return this.details; }
		}

		/// <summary>
		/// Gets the <see cref="IconAxis"/> object of the visualization.
		/// </summary>
		public IconAxis IconAxis
		{
			[ApiVersion("4.0.0")]
			get { return this.iconAxis; }
		}

		/// <summary>
		/// Gets or sets the size of the icon as percent of the visualization rendered size.
		/// </summary>
		public float IconSize
		{
			[ApiVersion("4.0.0")]
			get
			{
				return this.iconSize.Value;
			}
			[ApiVersion("4.0.0")]
			set
			{
				// Rejects values outside 0 to 100 before the stored value changes.
				Robustness.ValidateArgumentRange("value", 0, 100, value);
				this.iconSize.Value = value;
			}
		}

		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn => false;

		bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis => false;

		internal override MiniatureVisualizationType MiniatureVisualizationType
		{
			get { return MiniatureVisualizationType.Icon; }
		}

		/// <summary>
		/// Yields an empty sequence; icon colors come from IconAxis.Rules in ComputeCells, not from
		/// color schemes.
		/// </summary>
		IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
		{
			yield break;
		}

		/// <summary>
		/// Base properties come first, followed by the icon size and alignment configurations.
		/// </summary>
		internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
		{
			foreach (var configurableProperty in base.GetConfigurableProperties())
			{
				yield return configurableProperty;
			}

			yield return new IconSizeConfiguration(this);
			yield return new IconAlignmentConfiguration(this);
		}

		bool IColorRuleVisualization.SupportsSetColorOnText => false;

		bool IColorRuleVisualization.SupportsMultipleColorScales => false;

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		internal override int GetDefaultGrapicalTableColumnSize()
		{
			return 50;
		}
				
		/// <summary>
		/// Picks the first numeric column in table column order, or null if there is none, and
		/// hands it to the shared axis auto-configuration.
		/// </summary>
		internal override void AutoConfigureCore()
		{
			base.AutoConfigureCore();

			DataTable dataTable = Data.DataTableReference;
			if (dataTable != null)
			{
				DataColumn dataColumn = null;
				foreach (DataColumn candidateColumn in dataTable.Columns)
				{
					if(candidateColumn.Properties.DataType.IsNumeric)
					{
						dataColumn = candidateColumn;
						break;
					}
				}

				AutoConfigureAggregatingAxis(IconAxis, dataColumn, dataTable, new HashSet<DataColumn>());

				// Adds a default rule only when auto-configuration left the axis with no rules: a
				// top-1 rule with a fixed opaque color and a five-pointed star.
				if(IconAxis.Rules.Count == 0)
				{
					var color = Color.FromArgb(255, 245, 204, 10);
					var shape = new MarkerShape(MarkerType.StarFive);
					IconAxis.Rules.AddTopNRule(ConditionValue.CreateLiteral(1), color, shape);
				}
			}
		}
				
		/// <summary>
		/// The dimension is named "Y", the same name InitFrom asks a source visualization for, so
		/// icon miniatures can be initialized from one another.
		/// </summary>
		internal override DimensionDescription GetDimension()
		{
			return new DimensionDescription("Y", IconAxis);
		}

		internal override DimensionDescriptionCollection GetDimensions()
		{
			DimensionDescriptionCollection dimensions = new DimensionDescriptionCollection(Title);
			dimensions.AddDimension(GetDimension());
			return dimensions;
		}

		/// <summary>
		/// Rules are cleared along with the axis data references, because rules refer to the
		/// expression being removed.
		/// </summary>
		internal override void ClearDataReferencesCore()
		{
			base.ClearDataReferencesCore();
			IconAxis.ClearDataReferences();
			IconAxis.Rules.Clear();
		}

		/// <summary>
		/// Returns false only when the source has no dimensions; if it has no continuous "Y"
		/// dimension, the icon axis is left as the base initialization set it and true is still
		/// returned.
		/// </summary>
		internal override bool InitFrom(Visualization sourceVisualization)
		{
			base.InitFrom(sourceVisualization);

			DimensionDescriptionCollection dimensions = sourceVisualization.GetDimensions();
			if (dimensions.Count == 0)
			{
				return false;
			}

			DimensionDescription dimension = dimensions.GetContinuousDimension("Y", new List<DimensionDescription>());
			if (dimension != null)
			{
				InitAxisFromDimension(IconAxis, dimension, true, new List<DimensionDescription>());
			}
			return true;
		}

		internal override string GetExpression()
		{
			return IconAxis.Expression;
		}

		internal override IList<IDataAxis> GetAxes()
		{
			IList<IDataAxis> result = base.GetAxes();
			result.Add(IconAxis.DataConfiguration);
			return result;
		}

		/// <summary>
		/// A fresh Guid is used on every call, so each configuration gets a distinct view name.
		/// </summary>
		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf);
			conf.ViewName = $"Icon{Guid.NewGuid()}";
		}

		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
		{
			base.ConfigureRuleDefinitionTriggers(triggers);
			IconAxis.ConfigureRuleDefinitionTriggers(triggers);
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			base.ConfigureRuleDefinitions(configurationBuilder);
			IconAxis.ConfigureRuleDefinitions(configurationBuilder);
		}

		internal override MiniatureVisualizationCellProducer CreateCellProducer(Action modelChangedCallback, Action<bool> jobCompletedCallback, bool isStatic)
		{
			return new CellProducer(this, modelChangedCallback, jobCompletedCallback, isStatic);
		}

		internal override SfStringAlignment GetAlignment()
		{
			return AlignmentInternal;
		}

		internal override MiniatureVisualizationDetails GetDetails()
		{
			return details;
		}

		internal override int GetSubColumnCountCore()
		{
			return 1;
		}

		internal override int GetSubColumnWidth(int gridColumnWidth, int subColumnIndex)
		{
			return gridColumnWidth;
		}

		/// <summary>
		/// Always yields exactly one pair. With no computed cells it yields an empty pending cell;
		/// otherwise it uses the first entry in the dictionary's enumeration order.
		/// </summary>
		internal override IEnumerable<CellValuePair> CreateSimpleCells(MiniatureVisualizationRenderingContext renderContext, Box box)
		{
			var pendingCell = new PendingCell();

			var cells = ComputeCells(renderContext);

			if (cells.Count == 0)
			{
				yield return new CellValuePair(pendingCell, null);
				yield break;
			}

			var cell = cells.First().Value;

			pendingCell.ImageSize = cell.Size;
			pendingCell.RenderBundle = cell.GetRenderBundle(this, box);
			pendingCell.ActionEnabled = Actions.SingleClickAction.Enabled;
			pendingCell.HorizontalAlignment = GetAlignment();
			pendingCell.Tooltip = cell.ToolTipValue;
			yield return new CellValuePair(pendingCell, null);
		}

		/// <summary>
		/// A cell is looked up only when the producer has a current map and its job has finished.
		/// If no map exists, jobCompleted stays false and the cell shows a centered "...".
		/// </summary>
		internal override MiniatureVisualizationCell PopulateTableCellCore(TableCell tableCell, MiniatureVisualizationCellProducer cellProducer, int subColumnIndex)
		{
			var cp = ((CellProducer)cellProducer);
			MiniatureVisualizationCellMap<IconMiniatureVisualization, IconCell> cellMap;
			IconCell result = null;
			bool jobCompleted = false;
			if(cp.TryGetCurrentCellMap(out cellMap) && cellMap.IsJobFinished(out jobCompleted))
			{
				cellMap.TryGetCell(tableCell.HierarchyNodeIndex, out result);
			}

			if (result != null)
			{
				// Attaching the producer lets the table cell draw the icon from the producer's
				// cell map.
				tableCell.SetMiniatureVisualizationCellProducer(cellProducer);
			}
			else
			{
				if(jobCompleted)
				{
					tableCell.SetText(String.Empty);
				}
				else
				{
					tableCell.SetText("...");
					tableCell.SetHorizontalAlignment(SfStringAlignment.Center);
				}
			}

			return result;
		}

		internal override bool SupportsSortingCore()
		{
			return true;
		}

		/// <summary>
		/// Replaces the icon expression with an auto-aggregated one built from the dragged column.
		/// </summary>
		internal override void ApplyDataColumn(DataColumn dataColumn)
		{
			IconAxis.PlotExpression = CreateAutoAggregatedExpressionFromDraggedColumn(dataColumn, IconAxis);
		}

		/// <summary>
		/// Writes the same four properties that the serialization constructor reads back by name.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.IconAxis, iconAxis);
			SerializeProperty(info, context, iconSize);
			PersistenceCompatibilitySystemEnumCopyAttribute.SerializeProperty(info, context, this, alignment);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, details);
		}

		/// <summary>
		/// Lets callers asking for IColorRuleVisualization reach the explicit interface members
		/// above.
		/// </summary>
		protected override object GetService(Type serviceType)
		{
			if (serviceType == typeof(IColorRuleVisualization))
			{
				return this;
			}

			return base.GetService(serviceType);
		}

		/// <summary>
		/// Returns an empty map on any view problem, so callers treat "no cells" and "cannot
		/// compute" the same way.
		/// </summary>
		private Dictionary<HierarchyNodeIndex, IconCell> ComputeCells(MiniatureVisualizationRenderingContext context)
		{
			var result = new Dictionary<HierarchyNodeIndex, IconCell>();
			DataView2WithHierarchies view = PlotDataModel.View;
			if (view == null || PlotDataModel.HasErrors)
			{
				return result;
			}

			var evaluationErrors = new List<ViewHandleError>();
			view.GetViewEvaluationErrors(evaluationErrors);
			if(evaluationErrors.Any())
			{
				return result;
			}

			// Counted only once the view has passed the error checks above.
			CorePerformanceCounters.Visualization.IncreaseIconVisualizationRenderCount();

			// The icon size is a percent of the smaller image side, raised to at least 9, capped
			// at that side, then made even. For a 120x60 image at IconSize 80: 60*0.8=48, which
			// stays 48. At IconSize 5: 3 becomes 9, then 8. For a 7-pixel side: 9 is capped to 7,
			// then 6.
			Size imageSize = context.GetImageSize();
			int minDim = Math.Min(imageSize.Width, imageSize.Height);
			int iconSize = (int) Math.Round(minDim * (IconSize / 100f));
			if (iconSize < 9) 
			{
				iconSize = 9;
			}
			if(iconSize > minDim)
			{
				iconSize = minDim;
			}
			if ((iconSize & 1) == 1) 
			{
				iconSize--;
			}

			// When there are no rules, the rule index column is not read at all, and every cell
			// gets an empty color and the default shape.
			bool shouldColor = IconAxis.Rules.Count > 0;
			
			ContinuousRowMapper continuousRowMapper = IconAxis.GetContinuousAxis().RowMapper;
			DataRowCursorBuilder builder = new DataRowCursorBuilder(view);
			ExpressionCursorBuilder<double> continuousCursorBuilder;
			// Without a numeric cursor for the icon expression, no values can be read, so no cells
			// are produced.
			if(!continuousRowMapper.TryCreateTransformedNumericCursor(out continuousCursorBuilder))
			{
				return result;
			}
			ExpressionCursor<double> continuousCursor = builder.Create(continuousCursorBuilder);

			ExpressionCursor<bool> markingCursor = builder.Create<bool>(view.GetColumn(PlotDataModel.MarkingColumnName));
			// Tracks which row-axis hierarchy leaf each data row belongs to; it is the key of the
			// result map.
			HierarchyNodeIndex.Cursor leafIndexCursor = new HierarchyNodeIndex.Cursor(builder, view, RowAxis.Name, RowAxis.PlotExpression.AxisExpressions.Count, 0);
			ExpressionCursor<int> ruleIdCursor = shouldColor ? builder.Create<int>(view.GetColumn(PlotDataModelNames.GetRuleIndexColumnName("Icon"))) : null;
			DetailsCursor detailsCursor = new DetailsCursor(this, builder);

			// Inside an HtmlTextArea, the last IconCell argument is the icon size instead of the
			// smaller image side.
			bool wrappedByHtmlTextArea = Context.GetAncestor<HtmlTextArea>() != null;
			// A snapshot of the rules, indexed by the rule ids read from the view.
			var iconRules = new List<IconRule>(IconAxis.Rules);
			// Every cursor must be created from the builder before Build, so that it advances with
			// this row cursor.
			using(DataRowCursor2 dataRowCursor = builder.Build())
			{
				while (dataRowCursor.MoveNext())
				{
					// Rows without a valid numeric value produce no cell, so their leaves stay
					// absent from the map.
					if(!continuousCursor.IsCurrentValueValid)
					{
						continue;
					}

					var leafIndex = leafIndexCursor.CurrentLeaf;
					double continuousValue = continuousCursor.IsCurrentValueValid ? continuousCursor.CurrentValue : double.NaN;
					int ruleId = shouldColor ? ruleIdCursor.CurrentValue : 0;
					bool isMarked = markingCursor.CurrentValue;

					var shape = default(MarkerShape);
					var color = System.Drawing.Color.Empty;
					// Rule ids start at 1, and 0 means no rule matched: id 2 selects iconRules[1].
					if(ruleId > 0)
					{
						int ruleIndex = ruleId - 1;
						var rule = iconRules[ruleIndex];
						color = rule.Color;
						shape = rule.Shape;
					}
					var str = detailsCursor.GetCurrentTooltip();
					// Dictionary.Add throws if two rows give the same leaf index, so each leaf is
					// expected to appear at most once in the view.
					result.Add(leafIndex, new IconCell(continuousValue, shape, Framework.Styles.ColorInfo.FromColor(color), iconSize, str, isMarked, wrappedByHtmlTextArea ? iconSize : minDim));
				}
			}

			return result;
		}

		/// <summary>
		/// Computes cells through the model's ComputeCells and supplies the sort comparison for the
		/// icon column.
		/// </summary>
		private class CellProducer : MiniatureVisualizationCellProducer<IconMiniatureVisualization, IconCell>
		{
			public CellProducer(IconMiniatureVisualization model, Action modelChangedCallback, Action<bool> jobCompletedCallback, bool isStatic)
				: base(model, modelChangedCallback, jobCompletedCallback, isStatic)
			{
			}

			protected override Dictionary<HierarchyNodeIndex, IconCell> ComputeCellsCore(IconMiniatureVisualization model, MiniatureVisualizationRenderingContext context)
			{
				return model.ComputeCells(context);
			}

			/// <summary>
			/// Leaves without a cell sort after all others, and cells with a NaN value sort after
			/// real numbers. Only the numeric comparison is flipped for descending, so both groups
			/// stay at the end in either direction. For example, 3 vs 5 gives -1 ascending and 1
			/// descending, while a missing vs NaN pair gives 1.
			/// </summary>
			protected override Comparison<HierarchyNodeIndex> GetComparisonCore(MiniatureVisualizationCellMap<IconMiniatureVisualization, IconCell> cellMap, TablePlotColumnSortMode sortMode)
			{
				return (leafIndexA, leafIndexB) =>
				{
					IconCell cellA;
					if (!cellMap.TryGetCell(leafIndexA, out cellA))
					{
						return cellMap.TryGetCell(leafIndexB, out _) ? 1 : 0;
					}

					if (!cellMap.TryGetCell(leafIndexB, out var cellB))
					{
						return -1;
					}

					if (Double.IsNaN(cellA.NumericValue))
					{
						return Double.IsNaN(cellB.NumericValue) ? 0 : 1;
					}

					if (Double.IsNaN(cellB.NumericValue))
					{
						return -1;
					}

					int result = cellA.NumericValue.CompareTo(cellB.NumericValue);
					return sortMode == TablePlotColumnSortMode.Ascending ? result : -result;
				};
			}
		}
	}

	/// <summary>
	/// The detail container for the icon miniature; the visualization's constructor adds its single
	/// "Icon" item.
	/// </summary>
	[Serializable]
	[ApiVersion("4.0.0")]
	[PersistenceVersion(9, 0)]
	public sealed class IconMiniatureVisualizationDetails : MiniatureVisualizationDetails
	{
		/// <summary>
		/// Defines the property names used by <see cref="IconMiniatureVisualizationDetails"/>.
		/// </summary>
		[ApiVersion("4.0.0")]
		public new abstract class PropertyNames : MiniatureVisualizationDetails.PropertyNames
		{
			/// <summary>
			/// Protected constructor.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		[DoNotUseOutsideAssembly]
		internal IconMiniatureVisualizationDetails()
		{
		}

		private IconMiniatureVisualizationDetails(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Gets the Icon detail item.
		/// </summary>
		public NamedDetailItem Icon
		{
			// Returns null if no item named "Icon" exists or it is not a NamedDetailItem.
			[ApiVersion("4.0.0")]
			get { return GetDetailItem("Icon") as NamedDetailItem; }
		}
	}
}
