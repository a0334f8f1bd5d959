using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Configuration.FrozenColumns;
using Elteno.Dxp.Application.Visuals.Configuration.RowHeight;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;


namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Elteno visualization that displays detailed data in a tabular form.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(7, 0)]
	[ToolContext]
	public class TablePlot : TablePlotBase, IColorRuleVisualization, IRuleHost, IColoringHost, ITabularColoringPlot
	{
		/// <summary>
		/// This class defines the names of public properties in TablePlot.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : TablePlotBase.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// Gets the name of the ExportDataEnabled property.
			/// </summary>
			[ApiVersion("2.2.0")]
			public static readonly PropertyName ExportDataEnabled = TablePlotBase.PropertyNames.ExportDataEnabled;
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }
			public static readonly PropertyName Coloring = CreatePropertyName("Coloring");
			public static readonly PropertyName UpdateColoringNames = CreatePropertyName("UpdateColoringNames");
			public static readonly PropertyName RowLimit = CreatePropertyName("RowLimit");
		}

		private readonly ColoringCollection colorings;
		private readonly LegendTextItem rowLimitLegendItem;

		/// <summary>
		/// Constructor
		/// </summary>
		[ProtectedAttribute]
		internal TablePlot() : base()
		{
			// The coloring collection and the row-limit legend item are read-only properties; the
			// serialization constructor must assign the same fields.
			CreateReadOnlyProperty(PrivatePropertyNames.Coloring, new ColoringCollection(), out this.colorings);
			CreateReadOnlyProperty(PrivatePropertyNames.RowLimit, (LegendTextItem)new LegendRowLimitItem(true), out this.rowLimitLegendItem);
			// The legend items are initialized after both properties exist, because the legend
			// items include the coloring and row-limit items.
			InitLegendItems();
		}

		/// <summary>
		/// Gets or sets a value indicating whether exporting of data is enabled.
		/// </summary>
		public bool ExportDataEnabled
		{
			[ApiVersion("2.2.0")]
			get { return ExportDataEnabledInternal; }
			[ApiVersion("2.2.0")]
			set { ExportDataEnabledInternal = value; }
		}

		/// <summary>
		/// Gets the collection of coloring rule sets currently in use in this visualization.
		/// </summary>
		public ColoringCollection Colorings
		{
			[ApiVersion("3.1.0")]
			get { return colorings; }
		}

		internal override ContainmentModel.INode StyleNodeParent
		{
			get { return ContainmentModel.VisualContent; }
		}

		[ApiVersion("3.0.0")]
		public override TableLayout CreateLayout()
		{
			return new TablePlotLayout(this);
		}

		internal override IEnumerable<string> EnumerateClassesCore()
		{
			yield return "table";
			foreach (string klass in base.EnumerateClassesCore())
			{
				yield return klass;
			}
		}

		internal override Trigger GetContextMenuTriggerCore()
		{
			Trigger subTreeTrigger = Trigger.CreateSubTreeTrigger(this, typeof(TableColumnCollection), new PropertyName[] { TableColumnCollection.PropertyNames.HeaderStyles });
			return Trigger.CreateCompositeTrigger(base.GetContextMenuTriggerCore(), subTreeTrigger);
		}

		internal override Trigger GetStyleSheetTrigger()
		{
			Trigger propTrigger = Trigger.CreatePropertyTrigger(this, new PropertyName[] { TablePlotBase.PropertyNames.TableFont, TablePlotBase.PropertyNames.TableHeaderFont });
			return Trigger.CreateCompositeTrigger(propTrigger, base.GetStyleSheetTrigger());
		}

		internal override String GetFontOverrideRules()
		{
			StringBuilder styleSheetString = new StringBuilder();
			TableBase.BuildFontAss(TableHeaderFontInfo.GetValueOrDefault(FontInfo.Null), "visual-content table-cell.column-header", styleSheetString);
			TableBase.BuildFontAss(TableFontInfo.GetValueOrDefault(FontInfo.Null), "visual-content table-cell.value-cell", styleSheetString);
			return styleSheetString.ToString();
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf);
			// A new Guid per configuration gives each plot data view a unique name.
			conf.ViewName = "TablePlot" + Guid.NewGuid().ToString();
			// With Distinct on, a coloring that references a column not shown in the table sets a
			// configuration error, and the remaining checks are skipped on the first such column.
			// The check compares only the unqualified column name.
			if (this.Distinct)
			{
				// Check if the data column referenced in the coloring is selected
				HashSet<String> allTableColumns = new HashSet<string>();
				foreach (TableColumn tc in this.TableColumns)
				{
					allTableColumns.Add(tc.Name);
				}

				foreach (Coloring coloring in this.colorings)
				{
					foreach (ColorRule rule in coloring)
					{
						foreach (QualifiedName qName in rule.GetReferencedColumnNames())
						{
							if (!allTableColumns.Contains(qName.Name))
							{
								conf.Error = Resources.TablePlot_DistinctWithOtherColorColumnError;
								return;
							}
						}
					}
				}
			}
		}

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		internal override IEnumerable<IExpressionColumn> GetAdditionalExpressionColumns(HashSet<QualifiedName> includedColumns)
		{
			// Start with yielding the base column names
			foreach (IExpressionColumn additionColumn in base.GetAdditionalExpressionColumns(includedColumns))
			{
				yield return additionColumn;
			}

			// Without a data table, only the base columns are yielded; the type-check context
			// needs a table reference.
			if (this.Data.DataTableReference == null)
			{
				yield break;
			}

			var tcc = new QualifiedTypeCheckContext(this.Data.DataTableReference, null);

			// Coloring column names
			foreach (Coloring coloring in this.colorings)
			{
				foreach (ColorRule rule in coloring)
				{
					foreach (QualifiedName qName in rule.GetReferencedColumnNames())
					{
						// includedColumns is shared with the caller and updated here, so each
						// qualified name is yielded at most once across the base and this method.
						if (!includedColumns.Contains(qName))
						{
							includedColumns.Add(qName);
							yield return new TablePlotExpressionColumn(qName, tcc);
						}
					}
				}
			}


			// Get columns currently in use
			bool distinct = this.Distinct;
			bool external = this.Data.DataTableReference.IsExternal;
			foreach (TableColumn tc in this.TableColumns)
			{
				DataColumn dataColumn = tc.DataColumn;
				if (dataColumn != null && !includedColumns.Contains(dataColumn.QualifiedName))
				{
					// Only add columns if they have a coloring, are needed for distinct or the data table is external.
					if ((external || colorings.GetColoringForCategory(new CategoryKey(tc.Name)) != null) || distinct)
					{
						includedColumns.Add(dataColumn.QualifiedName);
						yield return new TablePlotExpressionColumn(dataColumn.QualifiedName, tcc);
					}
				}
			}
		}

		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
		{
			base.ConfigureRuleDefinitionTriggers(triggers);
			colorings.ConfigureRuleDefinitionTriggers(triggers);
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			base.ConfigureRuleDefinitions(configurationBuilder);

			Dictionary<Coloring, List<ICategoryKey>> categoryMap = BuildColoringMap();

			// Fake columns for every valid expression column are registered only when at least one
			// coloring applies to a shown column.
			if (categoryMap.Count > 0)
			{
				// Create fake columns for local columns that are used in colorings
				foreach (PlotDataExpressionColumnConfiguration column in configurationBuilder.DataConfiguration.ValidExpressionColumns)
				{
					DataType type = column.DataType;
					configurationBuilder.TypeCheckContext.AddAdditionalFakeColumn(column.ColumnName, type.DefaultProperties, column.Origin);
				}
			}

			foreach (Coloring coloring in categoryMap.Keys)
			{
				IList<ICategoryKey> cats = categoryMap[coloring];
				// The same category list is passed as both category arguments for a coloring that
				// spans several columns.
				RuleDefinitionContextBuilder ctx = RuleDefinitionContextBuilder.CreateForMultipleColumns(coloring.DocumentNodeId, cats, cats, Coloring.ColoringPlaceHolderColumn);
				coloring.ConfigureRuleDefinitions(configurationBuilder, ctx, null, null);
			}
		}

		internal override void GetDefaultLegendItems(IList<LegendItem> items)
		{
			base.GetDefaultLegendItems(items);
			items.Add(this.colorings.LegendItem);
			// The row-limit item goes directly after the filterings item. If that item is absent,
			// IndexOf returns -1 and the row-limit item is inserted at index 0.
			int indexOfMarking = items.IndexOf(this.Data.FilteringsLegendItem); // put right after marking item, before row limit notice
			items.Insert(indexOfMarking + 1, this.rowLimitLegendItem);
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// When a column of the referenced data table is renamed, or the table reference itself
			// changes, HandleRenames updates the coloring column names.
			eventManager.AddInvariantKeeper(HandleRenames, PrivatePropertyNames.UpdateColoringNames, Trigger.CreateMutablePropertyTrigger<DataTable>(Data, VisualizationData.PropertyNames.DataTableReference, table => Trigger.CreateSubTreeTrigger(table, typeof(DataColumn), new PropertyName[] { DataColumn.PropertyNames.Name })));
		}

		internal override Trigger GetDetailsOnDemandTriggerOrNeverTriggerCore()
		{
			return Trigger.NeverTrigger;
		}

		internal protected override bool IsAggregationEnabled()
		{
			return false;
		}

		internal override void AutoConfigureCore()
		{
			base.AutoConfigureCore();
			// Auto-configure drops all colorings before the legend visibility is recomputed, so
			// the removed coloring legend content is not counted.
			Colorings.Clear();
			SetAutoConfigureLegendVisibility();
		}

		internal void SetAutoConfigureLegendVisibility()
		{
			// The legend is hidden when the table preference turns it off, or when no legend item
			// is both visible and has content.
			bool allLegendItemsAreInvisible = !Context.GetService<PreferenceManager>().GetPreference<TablePreferences>().LegendVisible || Legend.Items.All(legendItem => !legendItem.HasContent || !legendItem.Visible);
			this.Legend.Visible = !allLegendItemsAreInvisible;
		}

		protected override object GetService(Type serviceType)
		{
			if (serviceType == typeof(IColorRuleVisualization))
			{
				return this;
			}
			if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost))
			{
				return this;
			}
			if (serviceType == typeof(ITabularColoringPlot))
			{
				return this;
			}
			return base.GetService(serviceType);
		}

		internal override TableLayoutInternal CreateLayoutInternalCore(AsyncRenderingHelper asyncRenderingHelper, TableLayoutOptions layoutOptions = null)
		{
			return CreateLayoutInternal(asyncRenderingHelper, layoutOptions);
		}

		internal TablePlotLayoutInternal CreateLayoutInternal(AsyncRenderingHelper asyncRenderingHelper, TableLayoutOptions layoutOptions = null)
		{
			StyleSheet visualStyleSheet = base.Context.GetService<StyleManager>().StyleSheet.AddOverride(StyleSheet);
			Box contentRoot = Box.CreatePath(ContainmentModel.VisualContent, visualStyleSheet);
			foreach (string className in EnumerateClassesCore())
			{
				contentRoot.AddClass(className);
			}

			// Without supplied options, the default layout options are used with a limit of 10 *
			// 1000, which is 10000.
			layoutOptions = layoutOptions ?? TablePlotLayoutInternal.CreateDefaultLayoutOptions(this, true, true, 10 * 1000);

			return new TablePlotLayoutInternal(this, asyncRenderingHelper, contentRoot, layoutOptions, new TableBoxCache());
		}

		internal override bool InitFrom(Visualization sourceVisualization)
		{
			base.InitFrom(sourceVisualization);
			// Subsets copied from the source visualization are reset, and the method always
			// reports false.
			this.Data.Subsets.Reset();
			return false;
		}

		private Dictionary<Coloring, List<ICategoryKey>> BuildColoringMap()
		{
			Dictionary<Coloring, List<ICategoryKey>> categoryMap = new Dictionary<Coloring, List<ICategoryKey>>();
			if (this.Colorings.Count > 0)
			{
				foreach (TableColumn tc in this.TableColumns)
				{
					CategoryKey categoryKey = new CategoryKey(tc.Name);
					Coloring coloring = this.Colorings.GetColoringForCategory(categoryKey);
					if (coloring != null)
					{
						List<ICategoryKey> ckList;
						if (!categoryMap.TryGetValue(coloring, out ckList))
						{
							ckList = new List<ICategoryKey>();
							categoryMap.Add(coloring, ckList);
						}
						// A table column that appears twice keeps a single category key in the
						// list for its coloring.
						if (!ckList.Contains(categoryKey))
						{
							ckList.Add(categoryKey);
						}
					}
				}
			}
			return categoryMap;
		}

		internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
		{
			foreach (IConfigurableProperty configurableProperty in base.GetConfigurableProperties())
				yield return configurableProperty;
			yield return FrozenColumnsConfiguration.Create(this);
			yield return new RowHeightConfiguration(this);
		}

		/// <summary>
		/// Export data with the tabular visualization's configuration applied. The exported data is written to the provided stream.
		/// </summary>
		/// <param name="typeIdentifier">One of the supported file type identifiers for exporting data from a tabular visualization: "VisualData-CSV.Export" (for Comma Separated Values) or "VisualData-XLSX.Export" (for XLSX using the Open Office XML format).</param>
		/// <param name="stream">A stream. If the stream isn't seekable, the document will be partly written to a temporary files.</param>
		[ApiVersion("2.2.0")]
		public void ExportData(TypeIdentifier typeIdentifier, Stream stream)
		{
			Robustness.ValidateArgumentNotNull("typeIdentifier", typeIdentifier);
			Robustness.ValidateArgumentNotNull("stream", stream);
			((IExportableTabularVisualization)this).ExportDataByTypeIdentifier(typeIdentifier, stream, false, false);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TablePlot"/> class with serialized data. This constructor is called when an object of this class is deserialized. If a derived class implements <see cref="ISerializable"/>, it must provide a constructor with the same signature that calls the base class constructor.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data.</param>
		/// <param name="context">The <see cref="StreamingContext"/>  that contains contextual information about the source or destination.</param>
		[DoNotUseOutsideAssembly]
		[ProtectedAttribute]
		internal TablePlot(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			PersistenceVersionAttribute version = GetPersistedVersion(info, context, typeof(TablePlot));
			// Documents persisted before version 6.0 carry no coloring collection, so an empty one
			// is created instead of reading a missing entry.
			if (version.IsLessThan(6, 0))
			{
				CreateReadOnlyProperty(PrivatePropertyNames.Coloring, new ColoringCollection(), out this.colorings);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Coloring, out this.colorings);
			}

			// Documents persisted before version 7.0 carry no row-limit legend item. The item is
			// created with false here, whereas a new plot passes true, so loaded older documents
			// and new plots start with different row-limit item settings.
			if (version.IsLessThan(7, 0))
			{
				CreateReadOnlyProperty(PrivatePropertyNames.RowLimit, (LegendTextItem)new LegendRowLimitItem(false), out this.rowLimitLegendItem);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RowLimit, out this.rowLimitLegendItem);
			}
		}

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object. To be used by derived classes only. Implementing derived class must provide an implementation of this method complying with the pattern below.
		/// <para>Pattern: 
		/// public override void GetObjectData(SerializationInfo info, StreamingContext context) 
		/// 
		/// { 
		/// base.GetObjectData(info,context);
		/// // Serialize local instance variables here
		/// // ...etc} </para>
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data. </param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The write order here and the read order in the deserializing constructor must stay
			// paired by property name; adding a persisted field needs a new persistence version
			// check there as well.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Coloring, this.colorings);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RowLimit, this.rowLimitLegendItem);
		}

		#region Marking

		internal override IndexSet ExtendMarkingToAllViewRowsThatCorrespondToRowsMarkedInTheBaseDataTable(DataView2WithHierarchies dataView, IndexSet mask)
		{
			// The mask is returned unchanged because rows of this table view are not shared with
			// any other view, so no other rows need extending.
			return mask; // no other views can have distinct rows
		}

		private static MarkingOperation CreateMarkingOperation(TablePlot plot, int startRow, int endRow, DataSelectionOperation operation, Snapshot<TablePlot> snapshot)
		{
			// Compute which rows would be effected by the marking operation
			DataMarkingSelection markingSelection = plot.Data.MarkingReference;
			DataView2 dataView = plot.PlotDataModel.View;
			DataTable table = plot.Data.DataTableReference;

			// Avoid crashing if for instance the visualization is being updated while markings + other UI manipulations are being processed. Then a grid re-render might have been queued. The base data table
			// might also have changed. Also avoid crashing for local data tables while an on going page reload is processing, because
			// the base row index bounds used in this method can exceed the maximum index available on the client for a short while because
			// the marking operation index set is computed against the new base data row base count/index bounds on the server while the local data table has old client side index bounds.
			if (dataView == null || markingSelection == null || startRow < 0 || endRow < 0 || table == null)
			{
				return null;
			}

			// check if out of bounds
			int maxRow = Math.Max(startRow, endRow);
			int count = dataView.GetRowCount();
			// A range reaching past the current view row count is dropped as a whole rather than
			// clipped.
			if (maxRow >= count)
			{
				return null;
			}

			int minRow = Math.Min(startRow, endRow);
			IndexSet selectionSet = new IndexSet(count, false);
			selectionSet.AddIndexes(minRow, maxRow - minRow + 1);
			selectionSet.SetReadOnly();

			// Should we mark or unmark?
			if (operation == DataSelectionOperation.Replace) // toggle if replacing
			{
				operation = dataView.IsAllMarked(selectionSet) ? DataSelectionOperation.Subtract : DataSelectionOperation.Add;
			}

			// Only compute marking in lazy way, if the base data table is internal and there aren't any distinct columns. If that is not the case it is not possible to reason from the
			// base data set on the server to determine the rows to set the marking on.
			if (plot.DataConfiguration.DataTable.IsExternal || plot.DataConfiguration.DistinctColumns.Count > 0)
			{
				// Compute the rows covered by the selection if any of the symbolic filterings are enabled
				Selection symbolicSelection = null;
				string expression = null;
				foreach (PlotDataSelectionConfiguration selectionConfig in plot.DataConfiguration.SelectionConfigurations)
				{
					if (selectionConfig.Interactive)
					{
						IndexSet functionSet = selectionConfig.GetSelectionRows(dataView, selectionSet);
						Selection currentSelection = plot.CreateSymbolicSelection(dataView, functionSet, plot.DataConfiguration, out expression);
						currentSelection = currentSelection != null ? plot.AddFiltering(currentSelection, selectionConfig, out expression) : null;
						// If any interactive filtering cannot produce a symbolic selection, the
						// whole symbolic selection is discarded rather than kept partial.
						if (currentSelection == null)
						{
							symbolicSelection = null;
							break;
						}
						symbolicSelection = symbolicSelection != null ? symbolicSelection.Or(currentSelection) : currentSelection;
					}
				}

				PlotViewIndexSetMarking plotViewIndexSetMarking = plot.ComputePlotViewIndexSetMarking(selectionSet, dataView, operation);
				return new MarkingOperation(table, markingSelection, symbolicSelection, operation, plotViewIndexSetMarking, expression);
			}
			else
			{
				// For internal tables without distinct columns, the selection is computed lazily
				// from the snapshot and the view index set.
				LazyIndexSetSelectionComputer<TablePlot> currentSelectionComputer = new LazyIndexSetSelectionComputer<TablePlot>(snapshot, selectionSet);

				PlotViewIndexSetMarking plotViewIndexSetMarking = plot.ComputePlotViewIndexSetMarking(selectionSet, dataView, operation);

				return new MarkingOperation(table, markingSelection, currentSelectionComputer, operation, plotViewIndexSetMarking, null);
			}
		}

		internal void MarkDataRows(int startRow, int endRow, DataSelectionOperation operation, Snapshot<TablePlot> snapshot)
		{
			MarkingOperation markingOperation = null;
			// The marking operation is built while reading the snapshot or the live plot, and
			// applied afterwards outside that read.
			bool wasOnServer = ReadSnapshotOrLive(snapshot, plot =>
			{
				markingOperation = CreateMarkingOperation((TablePlot)plot, startRow, endRow, operation, snapshot);
			});

			// The using statement disposes the operation whenever it was created, and also accepts
			// null when creation returned nothing.
			using (markingOperation)
			{
				if (markingOperation != null)
				{
					markingOperation.Apply(wasOnServer);
				}
			}
		}
		#endregion

		#region MiscInterfaceImplementations

		internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager)
		{
			return preferenceManager.GetPreference<TablePreferences>();
		}

		/// <summary>
		/// Gets a <see cref="PlaceHolderColumn"/> to use when creating conditional coloring rules.
		/// </summary>
		PlaceHolderColumn IRuleHost.PlaceHolderColumn
		{
			get { return Coloring.ColoringPlaceHolderColumn; }
		}

		/// <summary>
		/// Imports a <see cref="Coloring"/> currently not included in the collection of colorings so that the
		/// colorings are preserved when dropping them on another visualization.
		/// </summary>
		/// <param name="coloring">The coloring to import.</param>
		/// <param name="applyCategoricalAsPalette">A flag that determines whether to apply the coloring as a categorical palette.</param>
		void IColoringHost.ImportColoring(Coloring coloring, bool applyCategoricalAsPalette)
		{
			// A copy is added, so the imported coloring itself is not taken over by this plot.
			var duplicatedColoring = this.Colorings.AddCopy(coloring);

			// Also copy the palette if requested and the coloring has a categorical rule
			if (applyCategoricalAsPalette)
			{
				// The palette is copied only when the source coloring has a categorical rule.
				var categorical = coloring.GetCategoricalColorRule();
				if (categorical != null)
				{
					duplicatedColoring.SetColoring(coloring, true);
				}
			}
		}

		bool ITabularColoringPlot.SupportColorByOther
		{
			get { return false; }
		}

		DataType ITabularColoringPlot.GetExpressionDataType(ICategoryKey category)
		{
			DataType dataType = DataType.Undefined;
			// The category's ToString text is used as the column name; an unknown column or a
			// missing table gives DataType.Undefined.
			if (this.Data.DataTableReference != null && this.Data.DataTableReference.Columns.TryGetValue(category.ToString(), out DataColumn dataColumn))
			{
				dataType = dataColumn.Properties.DataType;
			}

			return dataType;
		}

		bool ITabularColoringPlot.TryGetTypeForCategory(CategoryKey category, out ColorRuleType type)
		{
			return Coloring.TryConvertDataTypeToColorRuleCategory(((IColoringHost)this).GetTypeForCategory(category), out type);
		}

		/// <summary>
		/// Null-resets a coloring, overriding the perserve coloring setting in the preferences.
		/// </summary>
		/// <param name="rules">The rule collection to reset.</param>
		/// <param name="enforce">If true, force the override</param>
		void IColoringHost.ResetColoring(Coloring rules, bool enforce)
		{
			// A null coloring or enforce set to false leaves the coloring unchanged.
			if (rules == null || !enforce)
			{
				return;
			}

			var preferenceManager = Context.GetService<PreferenceManager>();
			var colorSchemePreferences = preferenceManager.GetPreference<ColorSchemePreferences>();
			rules.Transactions.ExecuteTransaction(() =>
			{
				var defaultColoring = false;
				// String and Undefined rule types get a categorical default scheme; every type
				// except None and Multiple gets a gradient. If no default scheme applies, the
				// coloring is cleared and given the host default and empty colors.
				if (rules.RuleType == ColorRuleType.String || rules.RuleType == ColorRuleType.None)
				{
					// Categorical
					defaultColoring = Coloring.SetDefaultScheme(rules, RuleMode.Categorical, colorSchemePreferences);
				}
				else if (rules.RuleType != ColorRuleType.None && rules.RuleType != ColorRuleType.Multiple)
				{
					// Gradient
					defaultColoring = Coloring.SetDefaultScheme(rules, RuleMode.Gradient, colorSchemePreferences);
				}

				if (!defaultColoring)
				{
					rules.Clear();
					rules.DefaultColor = ((IColoringHost)this).DefaultColor;
					rules.EmptyColor = ((IColoringHost)this).DefaultEmptyColor;
					rules.EvaluatePerTrellis = false;
				}

				// Per-column evaluation is set in every case, since this plot supports per-column
				// rules but not per-trellis rules.
				rules.EvaluatePerColumn = true;
			});
		}

		void IColoringHost.ResetColoring()
		{
			this.Colorings.Clear();
		}

		List<Pair<Coloring, RuleResultKey>> IColoringHost.GetColoringsAndKeys()
		{
			// Categories come from every table column, including distinct ones; no colorings gives
			// an empty list.
			if (this.Colorings.Count > 0)
			{
				// Get all columns (including distinct table columns)
				Set<CategoryKey> categories = new Set<CategoryKey>();
				foreach (TableColumn tc in this.TableColumns)
				{
					categories.Add(new CategoryKey(tc.Name));
				}

				ColoringCollection colorings = this.Colorings;

				// Get a collection of colorings and keys
				return Coloring.GenerateColoringKeyPairs(categories, colorings);
			}
			else
			{
				return new List<Pair<Coloring, RuleResultKey>>();
			}
		}

		void IColoringHost.ResetBackgroundColoring(Coloring rules, RuleMode ruleMode)
		{
			var preferenceManager = rules.Context.GetService<PreferenceManager>();
			var colorSchemePreferences = preferenceManager.GetPreference<ColorSchemePreferences>();
			var defaultColoring = false;
			// The background rules are removed before the default scheme is applied, so only the
			// new gradient or categorical rule remains.
			rules.Transactions.ExecuteTransaction(() =>
			{
				// Ensure we have a gradient/categorical rule and nothing else.
				rules.RemoveAllBackgroundRules();
				defaultColoring = Coloring.SetDefaultScheme(rules, ruleMode, colorSchemePreferences);
			});

			// Do a normal reset
			if (!defaultColoring)
			{
				rules.ResetBackgroundColoring(this, ruleMode);
			}
		}

		void IColoringHost.SetDefaultGradient(Coloring rules, IntervalMode intervalMode)
		{
			rules.AddDefaultContinuousColorRule().IntervalMode = intervalMode;
		}

		DataType IColoringHost.GetTypeForCategory(ICategoryKey category)
		{
			return ((ITabularColoringPlot)this).GetExpressionDataType(category);
		}

		private void HandleRenames()
		{
			// Get and handle renamed columns
			if (this.Data.DataTableReference != null && TransactionContext.TryGetInfo(this.Data.DataTableReference, "RenamedColumns", out Dictionary<string, string> renamedColumns))
			{
				this.Colorings.HandleRenames(renamedColumns);
			}
		}

		/// <summary>
		/// The default color
		/// </summary>
		Color IColoringHost.DefaultColor
		{
			get { return ColorPalette.DefaultColor; }
		}

		/// <summary>
		/// The default empty color
		/// </summary>
		Color IColoringHost.DefaultEmptyColor
		{
			get { return Color.White; }
		}

		IDataFormatter IColoringHost.GetFormatterForColoring(Coloring coloring)
		{
			IDataFormatter formatter = null;
			DataType type = null;
			IList<DataType> castTypes = null;
			bool firstColumn = true;

			// The formatter is kept only if every column using this coloring shares it; failing
			// that, a common data type, then the first type all columns cast to without loss of
			// range. For example, an int column and a real column share no type, so the first
			// common lossless cast is used. Null is returned when none of these exist or no column
			// uses the coloring.
			Set<CategoryKey> categories = Colorings.GetCategoriesForColoringAsSet(coloring);
			if (categories.Count > 0)
			{
				foreach (TableColumn column in TableColumns)
				{
					if (categories.Contains(new CategoryKey(column.Name)))
					{
						if (firstColumn)
						{
							// A table column without a data column contributes no formatter.
							formatter = column.DataColumn?.Properties.Formatter;
							type = column.DataType;
							castTypes = column.DataType.CastsWithoutLossOfRange;
							firstColumn = false;
						}
						else
						{
							formatter = formatter != null && formatter.Equals(column.DataColumn?.Properties.Formatter) ? formatter : null;
							type = type != null && type.Equals(column.DataType) ? type : null;

							// Find out type
							IList<DataType> commonCasts = new List<DataType>();
							IList<DataType> columnCasts = column.DataType.CastsWithoutLossOfRange;
							// castTypes is narrowed to the types that are in both lists, keeping
							// the order of the earlier list; that order decides which formatter
							// comes from castTypes[0].
							foreach (DataType dataType in castTypes)
							{
								if (columnCasts.Contains(dataType))
								{
									commonCasts.Add(dataType);
								}
							}

							castTypes = commonCasts;
						}
					}
				}
			}

			if (formatter != null)
			{
				return formatter;
			}

			if (type != null)
			{
				return type.Formatter;
			}

			if (castTypes != null && castTypes.Count > 0)
			{
				return castTypes[0].Formatter;
			}

			return null;
		}

		/// <summary>
		/// Indicates that coloring per column is supported.
		/// </summary>
		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn
		{
			get { return true; }
		}

		/// <summary>
		/// Indicates that coloring per trellis is not applicable.
		/// </summary>
		bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis
		{
			get { return false; }
		}

		/// <summary>
		/// Indicates that set color on text is supported.
		/// </summary>
		bool IColorRuleVisualization.SupportsSetColorOnText
		{
			get { return true; }
		}

		/// <summary>
		/// Indicates that coloring with multiple color scales is supported.
		/// </summary>
		bool IColorRuleVisualization.SupportsMultipleColorScales
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the colorings currently in use by this Visualization
		/// </summary>
		/// <returns></returns>
		IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
		{
			return this.Colorings;
		}
		#endregion
	}
}
