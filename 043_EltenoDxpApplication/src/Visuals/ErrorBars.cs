using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Application.Compatibility;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Describes the presentation of error bars.
	/// </summary>
	[Serializable]
	[PersistenceVersion(12, 0)]
	[ApiVersion("3.0.0")]
	public sealed class ErrorBars : DocumentNode
	{
		/// <summary>
		/// Error bars can only be placed on number, time and TimeSpan axes.
		/// </summary>
		internal static bool IsSupportedAxisDataType(DataType dataType)
		{
			return dataType.IsNumeric || dataType.IsTime || dataType==DataType.TimeSpan;
		}

		readonly UndoableDictionary<CategoryKey,bool> enabled;
		readonly UndoableDictionary<CategoryKey,string> upperExpression;
		readonly UndoableDictionary<CategoryKey, string> lowerExpression;

		readonly QualifiedNameMapper qualifiedNameMapper;

		readonly UndoableProperty<bool> useMarkerColor;
		readonly UndoableProperty<System.Drawing.Color> fixedColor;
		readonly UndoableProperty<bool> showEndCaps;
		readonly UndoableProperty<bool> includeInAxisRange;

		readonly ErrorAxis upperErrorAxis;
		readonly ErrorAxis lowerErrorAxis;

		readonly UndoableCrossReferenceProperty<LegendErrorBarsItem> legendItemReference;

		[NonSerialized]
		readonly IndexedBool indexedEnabled;
		[NonSerialized]
		readonly IndexedExpression indexedUpperExpression;
		[NonSerialized]
		readonly IndexedExpression indexedLowerExpression;


		internal ErrorBars(Elteno.Dxp.Application.Visuals.Components.ErrorBarConfiguration configuration) : base()
		{
			CreateProperty(PropertyNames.Enabled,out enabled);

			CreateProperty(PropertyNames.UpperExpression,out upperExpression);
			CreateProperty(PropertyNames.LowerExpression,out lowerExpression);
			CreateReadOnlyProperty(PrivatePropertyNames.NameMapper,new QualifiedNameMapper(), out qualifiedNameMapper);

			CreateProperty(PropertyNames.UseMarkerColor,out useMarkerColor,configuration.UseMarkerColor);
			// The default fixed colour is a mid grey: 127 on each channel.
			CreateProperty(PropertyNames.FixedColor,out fixedColor, System.Drawing.Color.FromArgb(127,127,127));
			CreateProperty(PropertyNames.ShowEndCaps,out showEndCaps,true);
			CreateProperty(PropertyNames.IncludeInAxisRange,out includeInAxisRange,true);

			CreateProperty(PrivatePropertyNames.LegendItemReference,out legendItemReference,null);

			CreateReadOnlyProperty(PrivatePropertyNames.UpperErrorAxis,new ErrorAxis(true),out upperErrorAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.LowerErrorAxis,new ErrorAxis(false),out lowerErrorAxis);

			// RootValue presumably writes the CategoryKey.Empty entry of the wrapped dictionary,
			// so these defaults make new error bars start disabled with empty expressions.
			indexedEnabled = new IndexedBool(enabled);
			indexedEnabled.RootValue = false;

			indexedUpperExpression = new IndexedExpression(upperExpression);
			indexedUpperExpression.RootValue="";
			indexedLowerExpression = new IndexedExpression(lowerExpression);
			indexedLowerExpression.RootValue="";
		}


		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// Runs after events, so a column rename recorded in the mapper is applied to the
			// expression strings in the same change.
			eventManager.AddEventHandler(
				InternalEventExecutionMode.ExecuteInCurrentView,
				(a,b)=>UpdateExpressions(),
				Trigger.CreateCompositeTrigger(
					Trigger.CreateSubTreeTrigger(
						qualifiedNameMapper,
						typeof(MapperReference),
						MapperReference.PropertyNames.Name)));

			// The data-table trigger is registered only when a VisualizationData service exists.
			// Without it the mapper is not rebuilt on table or expression changes.
			VisualizationData data=Context.GetService<VisualizationData>();

			if(data!=null)
			{
				eventManager.AddEventHandler(
					InternalEventExecutionMode.ExecuteInCurrentView,
					(a,b)=>UpdateNameMapper(),
					Trigger.CreateCompositeTrigger(
						Trigger.CreatePropertyTrigger(data,VisualizationData.PropertyNames.DataTableReference),
						Trigger.CreatePropertyTrigger(this,ErrorBars.PropertyNames.LowerExpression,ErrorBars.PropertyNames.UpperExpression)));

			}
		}


		/// <summary>
		/// Rewrites each stored expression after a mapped column name changes, so expressions
		/// follow renamed columns. Invalid expressions are left untouched. Only the keys already
		/// present are rewritten; none are added.
		/// </summary>
		void UpdateExpressions()
		{
			InternalTransaction(delegate{
				DataTable table=Context.GetService<VisualizationData>().DataTableReference;

				if(table!=null)
				{
					string tableName=table.Name;
					foreach(CategoryKey key in lowerExpression.Keys)
					{
						// Parsing happens per category, so one unparsable category does not block
						// remapping of the others.
						ColumnExpressionParsed parsedExpression=ColumnExpressionParsed.Create(lowerExpression[key],this);

						if(parsedExpression.IsValid)
						{
							parsedExpression=parsedExpression.ReMapPossiblyUnqualifiedNames(qualifiedNameMapper,tableName);
							lowerExpression[key]=parsedExpression.PrettyPrint(PrettyPrintContext.DefaultWithComments);
						}
					}
					foreach(CategoryKey key in upperExpression.Keys)
					{
						ColumnExpressionParsed parsedExpression=ColumnExpressionParsed.Create(upperExpression[key],this);

						if(parsedExpression.IsValid)
						{
							parsedExpression=parsedExpression.ReMapPossiblyUnqualifiedNames(qualifiedNameMapper,tableName);
							upperExpression[key]=parsedExpression.PrettyPrint(PrettyPrintContext.DefaultWithComments);
						}
					}
				}
			});
		}


		/// <summary>
		/// Rebuilds the mapper from scratch from every lower and upper expression, qualified with
		/// the plot table name. Clearing first drops references to columns no expression uses any
		/// more.
		/// </summary>
		void UpdateNameMapper()
		{
			InternalTransaction(delegate{
				qualifiedNameMapper.Clear();
				DataTable table = Context.GetService<VisualizationData>().DataTableReference;
				DataManager manager = Context.GetService<DataManager>();

				// With no data table the mapper is left cleared, so no column references are
				// tracked.
				if(table!=null)
				{
					foreach(string tag in lowerExpression.Values)
					{
						ColumnExpressionParsed parsedExpression=ColumnExpressionParsed.Create(tag,this);

						if(parsedExpression.IsValid) {
							ColumnExpressionParsed qualifiedParsedExpression=parsedExpression.QualifyNames(table.Name);

							qualifiedNameMapper.Add(qualifiedParsedExpression,manager.Tables,table.Name);
						}
					}
					foreach(string tag in upperExpression.Values)
					{
						ColumnExpressionParsed parsedExpression=ColumnExpressionParsed.Create(tag,this);

						if(parsedExpression.IsValid) {
							ColumnExpressionParsed qualifiedParsedExpression=parsedExpression.QualifyNames(table.Name);

							qualifiedNameMapper.Add(qualifiedParsedExpression,manager.Tables,table.Name);
						}
					}
				}
			});
		}


		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			// Present only for documents saved before version 12.0; in that case the legacy
			// expressions replace the placeholder root entries.
			KeyValuePair<CategoryKey, Pre55AxisExpression>[] upper = (KeyValuePair<CategoryKey, Pre55AxisExpression>[])compatibilityItems.Get(this, "Pre12.0UpperExpression");

			if (upper != null)
			{
				foreach (KeyValuePair<CategoryKey, Pre55AxisExpression> rule in upper)
				{
					// A missing legacy expression or handle becomes a null entry for that category
					// instead of failing the upgrade.
					string input = (rule.Value != null && rule.Value.Handle != null) ? rule.Value.Handle.InputString : null;
					
					upperExpression[rule.Key] = input;
				}

				// Unlike the upper array this one is not null-checked; the lower items are assumed
				// to exist whenever the upper ones do, since both are stored together in the
				// pre-12.0 constructor.
				foreach (KeyValuePair<CategoryKey,Pre55AxisExpression> rule in (KeyValuePair<CategoryKey, Pre55AxisExpression>[])compatibilityItems.Get(this, "Pre12.0LowerExpression"))
				{
					string input = (rule.Value != null && rule.Value.Handle != null) ? rule.Value.Handle.InputString : null;

					lowerExpression[rule.Key] = input;
				}
			}

			// Legacy mappers are converted only when the plot has a data table; without one the
			// new mapper stays empty until UpdateNameMapper runs.
			NameMapper mapper = compatibilityItems.Get(this, "Pre12.0NameMapper") as NameMapper;

			if (mapper != null)
			{
				DataTable plotTable = Context.GetAncestor<Visualization>().Data.DataTableReference;
				if (plotTable != null)
				qualifiedNameMapper.InitializeFromNameMapper(mapper, plotTable);
			}

			// Guarantees a root entry under CategoryKey.Empty so the indexed wrappers always have
			// a fallback value, even when a legacy document had no categories.
			if (upperExpression.Count == 0)
				upperExpression.Add(CategoryKey.Empty, string.Empty);

			if (lowerExpression.Count == 0)
				lowerExpression.Add(CategoryKey.Empty, string.Empty);
			
			// A mapper that could not be rebuilt from the legacy data is regenerated from the
			// current expressions, so renames keep being tracked after loading.
			if (qualifiedNameMapper.IsBroken)
				UpdateNameMapper();
		}


		internal ErrorBars(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			PersistenceVersionAttribute version = GetPersistedVersion(info, context, typeof(ErrorBars));

			DeserializeProperty(info, context, PropertyNames.Enabled, out enabled);

			// Before version 12.0 the expressions were stored as parsed legacy objects. They are
			// parked as compatibility items and turned into strings later in ResolveCompatibility,
			// once the document context (data table, ancestors) is available.
			if (version.IsLessThan(12, 0))
			{
				object pre55UpperExp = info.GetValue("UpperExpression", typeof(KeyValuePair<CategoryKey, Pre55AxisExpression>[]));
				object pre55LowerExp = info.GetValue("LowerExpression", typeof(KeyValuePair<CategoryKey, Pre55AxisExpression>[]));
				AddCompatibilityItem(context, "Pre12.0UpperExpression", pre55UpperExp);
				AddCompatibilityItem(context, "Pre12.0LowerExpression", pre55LowerExp);

				CreateProperty(PropertyNames.UpperExpression, out upperExpression);
				CreateProperty(PropertyNames.LowerExpression, out lowerExpression);
				// Placeholder root entries so the dictionaries are usable before
				// ResolveCompatibility overwrites them with the legacy values.
				upperExpression.Add(CategoryKey.Empty, String.Empty);
				lowerExpression.Add(CategoryKey.Empty, String.Empty);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.UpperExpression, out upperExpression);
				DeserializeProperty(info, context, PropertyNames.LowerExpression, out lowerExpression);
			}
			DeserializeProperty(info, context, PrivatePropertyNames.LegendItemReference, out legendItemReference);

			DeserializeProperty(info, context, PropertyNames.UseMarkerColor, out useMarkerColor);
			DeserializeProperty(info, context, PropertyNames.FixedColor, out fixedColor);
			DeserializeProperty(info, context, PropertyNames.ShowEndCaps, out showEndCaps);
			DeserializeProperty(info, context, PropertyNames.IncludeInAxisRange, out includeInAxisRange);

			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.UpperErrorAxis, out upperErrorAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LowerErrorAxis, out lowerErrorAxis);

			// A fragment (for example a copied part of a document) gets a fresh empty mapper,
			// since a persisted mapper would refer to the table of the source document.
			if (context.IsFragmentSerialization())
			{
				CreateReadOnlyProperty(PrivatePropertyNames.NameMapper, new QualifiedNameMapper(), out qualifiedNameMapper);
			}
			else if (version.IsLessThan(12, 0))
			{
				NameMapper mapper = (NameMapper)info.GetValue(PrivatePropertyNames.NameMapper.Internals.Name, typeof(NameMapper));

				AddCompatibilityItem(context, "Pre12.0NameMapper", mapper);

				CreateReadOnlyProperty(PrivatePropertyNames.NameMapper, new QualifiedNameMapper(), out qualifiedNameMapper);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.NameMapper, out qualifiedNameMapper);
			}

			// The indexed wrappers are not serialized and must be rebuilt over the deserialized
			// dictionaries. No RootValue is set here, so the persisted root entries are kept.
			indexedEnabled = new IndexedBool(enabled);
			indexedUpperExpression = new IndexedExpression(upperExpression);
			indexedLowerExpression = new IndexedExpression(lowerExpression);
		}


		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, enabled);

			SerializeProperty(info, context, upperExpression);
			SerializeProperty(info, context, lowerExpression);

			SerializeProperty(info, context, useMarkerColor);
			SerializeProperty(info, context, fixedColor);
			SerializeProperty(info, context, showEndCaps);
			SerializeProperty(info, context, includeInAxisRange);

			SerializeProperty(info, context, legendItemReference);

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.UpperErrorAxis, upperErrorAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LowerErrorAxis, lowerErrorAxis);

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.NameMapper, qualifiedNameMapper);
		}


		/// <summary>
		/// Gets a value indicating whether error bars are enabled for the current category.
		/// </summary>
		/// <value>True if it is enabled; otherwise false.</value>
		[ApiVersion("3.0.0")]
		public bool Enabled
		{
			get{return indexedEnabled.RootValue;}
			set{indexedEnabled.RootValue=value;}
		}


		/// <summary>
		/// Gets a object representing a category-indexed collection of the enabled state of the error bars.
		/// </summary>
		[ApiVersion("3.0.0")]
		public IndexedBool IndexedEnabled
		{
			get{return indexedEnabled;}
		}


		/// <summary>
		/// Gets or sets the input to the positive error bar the current category.
		/// </summary>
		/// <value>
		/// <para>
		/// The input to the positive error bar.
		/// Cannot be null.
		/// The string can be any expression that evaluates into a aggregated scalar value similar to the axis expression.
		/// The aggregations and references in the expression must be compatible with the expression defining
		/// the axis displaying the error bars. That is if the axis is a column reference, the error is required to be
		/// a column reference, ex Sum(Weight). If the axis is a aggregated expression, the error expression can be
		/// anything that returns a single value, for example Avg(Weight). The error expression might also contain
		/// references to columns only used in the error bars, for example Avg(Weight)-StDev(Weight). </para>
		/// </value>
		[ApiVersion("3.0.0")]
		public string UpperExpression
		{
			get{return indexedUpperExpression.RootValue;}
			set{indexedUpperExpression.RootValue=value;}
		}


		/// <summary>
		/// Gets a object representing a indexed collection of the positive error expression for every category in the document.
		/// </summary>
		[ApiVersion("3.0.0")]
		public IndexedExpression IndexedUpperExpression
		{
			get{return indexedUpperExpression;}
		}


		/// <summary>
		/// Gets or sets the unparsed input to the negative error bar for the current category.
		/// </summary>
		/// <value>
		/// The input to the negative error bar.
		/// Cannot be null.
		/// The string can be any expression that
		/// evaluates into a aggregated scalar value. The expression is similar
		/// to the expression for the <see cref="UpperExpression"/>. The aggregations and references in the
		/// expression must be compatible with the expression defining
		/// the axis displaying the error bars.
		/// </value>
		[ApiVersion("3.0.0")]
		public string LowerExpression
		{
			get{return indexedLowerExpression.RootValue;}
			set{indexedLowerExpression.RootValue=value;}
		}


		/// <summary>
		/// Gets a object representing a indexed collection of the negative error expression for every category in the document.
		/// </summary>
		[ApiVersion("3.0.0")]
		public IndexedExpression IndexedLowerExpression
		{
			get{return indexedLowerExpression;}
		}


		/// <summary>
		/// Gets or sets a value indicating whether the error bars are drawn with marker color.
		/// </summary>
		[ApiVersion("3.0.0")]
		public bool UseMarkerColor
		{
			get {return useMarkerColor.Value;}
			set {useMarkerColor.Value=value;}
		}
		

		/// <summary>
		/// Gets or sets the fixed color used for error bars when not using the marker color.
		/// </summary>
		[ApiVersion("3.0.0")]
		public System.Drawing.Color FixedColor
		{
			get {return fixedColor.Value;}
			set {fixedColor.Value=value;}
		}


		/// <summary>
		///  Gets or sets a value indicating whether the error bars include end caps.
		/// </summary>
		/// <value>True if end caps are drawn; otherwise False.</value>
		[ApiVersion("3.0.0")]
		public bool ShowEndCaps
		{
			get { return showEndCaps.Value; }
			set { showEndCaps.Value = value; }
		}


		/// <summary>
		/// Gets or sets a value indicating whether the error bars is included in the axis range calculation.
		/// </summary>
		[ApiVersion("3.0.0")]
		public bool IncludeInAxisRange
		{
			get { return includeInAxisRange.Value; }
			set { includeInAxisRange.Value = value; }
		}

		internal ScaleAxis Axis { get { return Context.GetAncestor<ScaleAxis>(); } }

		/// <summary>
		/// Gets a value indicating whether the error bars are visible.
		/// </summary>
		/// <value>
		/// True if something is to be drawn; otherwise false.
		/// </value>
		[DoNotUseOutsideAssembly]
		internal bool IsVisible
		{
			get
			{
				// Visible only when the axis expression is valid and at least one category has
				// bars enabled with a non-empty expression on either side.
				return Axis.PlotExpression.IsValid && (IsVisibleBar(false) || IsVisibleBar(true));
			}
		}

		/// <summary>
		/// Gets the legend error bars item.
		/// </summary>
		[ApiVersion("3.0.0")]
		public LegendErrorBarsItem LegendItemReference
		{
			get { return legendItemReference.Value; }
			[DoNotUseOutsideAssembly]
			internal set { legendItemReference.Value = value; }
		}

		internal ErrorAxis UpperErrorAxis { get { return upperErrorAxis; } }
		internal ErrorAxis LowerErrorAxis { get { return lowerErrorAxis; } }

		/// <summary>
		/// Returns null when the error axis has no column, and callers must handle that. The lower
		/// cursor follows the same rule.
		/// </summary>
		internal ExpressionCursor<double> CreateUpperErrorCursor(DataRowCursorBuilder builder)
		{
			if (UpperErrorAxis.Column == null) return null;

			return builder.CreateNumeric(UpperErrorAxis.Column);
		}

		internal ExpressionCursor<double> CreateLowerErrorCursor(DataRowCursorBuilder builder)
		{
			if (LowerErrorAxis.Column == null) return null;

			return builder.CreateNumeric(LowerErrorAxis.Column);
		}

		[DoNotUseOutsideAssembly]
		internal void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			// Plot data is recomputed when the enabled state or either expression changes, or when
			// a mapped column reference becomes attached, detached, valid or invalid.
			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.Enabled, PropertyNames.UpperExpression, PropertyNames.LowerExpression));
			triggers.Add(Trigger.CreateSubTreeTrigger(qualifiedNameMapper, typeof(MapperReference), PropertyNames.IsAttached, MapperReference.PropertyNames.IsValid));
		}


		/// <summary>
		/// Categories are taken from the display names of the axis expressions; a bar counts as
		/// visible if any category is enabled with a non-empty expression on the requested side.
		/// </summary>
		private bool IsVisibleBar(bool upper)
		{
			IndexedExpression exp = upper ? indexedUpperExpression : indexedLowerExpression;
			foreach(AxisExpressionParsed error in Axis.PlotExpression.AxisExpressions)
			{
				CategoryKey key = new CategoryKey(error.GetDisplayName(null, false, false, null));
				if(indexedEnabled[key] && !string.IsNullOrEmpty(exp[key]))
					return true;
			}
			
			return false;
		}

		/// <summary>
		/// Lists the qualified column names from both error axes, so duplicates are possible.
		/// </summary>
		internal IEnumerable<string> GetReferencedColumnNames()
		{
			List<string> res = new List<string>();
			res.AddRange(upperErrorAxis.PlotExpressionParsed.ColumnNamesQualified.Select(c=>c.Name));
			res.AddRange(lowerErrorAxis.PlotExpressionParsed.ColumnNamesQualified.Select(c=>c.Name));
			return res;
		}

		/// <summary>
		/// Each error axis is added only when its side is visible, so a side with no expressions
		/// does not take part in data computation.
		/// </summary>
		internal void AddAxes(IList<IDataAxis> axes)
		{
			if (!Axis.PlotExpression.IsValid)
				return;
			if(IsVisibleBar(true))
				axes.Add(upperErrorAxis);
			if(IsVisibleBar(false))
				axes.Add(lowerErrorAxis);
		}

		internal void GetActiveRangesTriggers(DocumentNode target, IList<Trigger> triggers)
		{
			triggers.Add(Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this, ErrorBars.PropertyNames.Enabled),
				Trigger.CreatePropertyTrigger(this,ErrorBars.PropertyNames.UpperExpression),
				Trigger.CreatePropertyTrigger(this,ErrorBars.PropertyNames.LowerExpression),
				Trigger.CreatePropertyTrigger(this,ErrorBars.PropertyNames.IncludeInAxisRange)));
		}

		void GetActiveRangeForErrorAxis(ErrorAxis errorAxis, IList<Data.Range> rangePerFeature, IList<bool>forcePositives)
		{
			// The scale table has one row per feature, holding Min and Max columns for this error
			// axis.
			DataView2 table=Context.GetAncestor<Visualization>().PlotDataModel.GetContinuousScaleTable(errorAxis);
			// Nothing is contributed when there is no column, no table or an empty table; the
			// incoming ranges are left unchanged.
			if (errorAxis.Column == null || table == null || table.GetRowCount() == 0) return;
			// Row indexes are used directly as positions in rangePerFeature and forcePositives, so
			// the two lengths must match.
			Robustness.Validate(table.GetRowCount() == rangePerFeature.Count, "Error bars Scale table has wrong length");
			DataRowCursorBuilder cb = new DataRowCursorBuilder(table);
			ExpressionCursor<Double> minValueCursor = cb.Create<Double>(table.GetColumn("Min"));
			ExpressionCursor<Double> maxValueCursor = cb.Create<Double>(table.GetColumn("Max"));
			ExpressionCursor<Int32> rowIndexCursor = cb.CreateRowIndex();
			// Rows whose Min or Max is invalid are skipped, so they never widen a range.
			cb.WhereAllValid(minValueCursor, maxValueCursor);
			using(DataRowCursor2 rows = cb.Build())
			{
				while(rows.MoveNext())
				{
					double min = minValueCursor.CurrentValue;
					double max = maxValueCursor.CurrentValue;
					int rowIndex = rowIndexCursor.CurrentValue;
					// A feature limited to positive values, such as a log scale, ignores error
					// ranges that lie entirely at or below zero. Example: with max = -2 the row is
					// skipped; with min = -1 and max = 3 the whole range [-1, 3] is still united
					// in.
					if(forcePositives[rowIndex] && max <= 0)
						continue;
					// The union only ever widens a range. Example: a feature range of [0, 10] and
					// an error range of [-2, 8] give [-2, 10].
					List<Range> rangesToUnite = new List<Range>() { rangePerFeature[rowIndex], new Range(min, max) };
					rangePerFeature[rowIndex] = Range.Union(rangesToUnite);
				}
			}
		}

		/// <summary>
		/// Gets the active range for the error bars.
		/// </summary>
		/// <param name="rangePerFeature">A list of default ranges for each feature.</param>
		/// <param name="forcePositives">A list groups that only include positive values.</param>
		[DoNotUseOutsideAssembly]
		internal void GetActiveRanges(IList<Data.Range> rangePerFeature, IList<bool>forcePositives)
		{
			// Error bars widen the axis range only when they are included in the axis range and
			// are actually visible.
			if(!IncludeInAxisRange || !IsVisible)
				return;
			if(upperErrorAxis.Column != null)
			{
				GetActiveRangeForErrorAxis(upperErrorAxis, rangePerFeature, forcePositives);
			}
			if(lowerErrorAxis.Column != null)
			{
				GetActiveRangeForErrorAxis(lowerErrorAxis, rangePerFeature, forcePositives);
			}
		}

		/// <summary>
		/// Contains property names of a Elteno.Dxp.Application.Visuals.ErrorBars object.
		/// </summary>
		[ApiVersion("3.0.0")]
		new public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Protected constructor as this class is only a static container.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// A property name for Enabled.
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName Enabled = CreatePropertyName("Enabled");


			/// <summary>
			/// The expression used to calculate the position of the upper error bars for each category.
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName UpperExpression = CreatePropertyName("UpperExpression");


			/// <summary>
			/// The expression used to calculate the position of the lower error bars for each category.
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName LowerExpression = CreatePropertyName("LowerExpression");


			/// <summary>
			/// A property name for UseMarkerColor.
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName UseMarkerColor = CreatePropertyName("UseMarkerColor");


			/// <summary>
			/// A property name for FixedColor.
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName FixedColor = CreatePropertyName("FixedColor");


			/// <summary>
			/// A property name for ShowEndCaps.
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName ShowEndCaps = CreatePropertyName("ShowEndCaps");


			/// <summary>
			/// A property name for IncludeInAxisRange.
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName IncludeInAxisRange = CreatePropertyName("IncludeInAxisRange");

			/// <summary>
			///  Property name of the upper expression input for the underlying implementation.
			/// </summary>
			internal static readonly PropertyName InternalUpperExpressions = CreatePropertyName("InternalUpperExpressions");

			/// <summary>
			/// Property name of the lower expression input for the underlying implementation.
			/// </summary>
			internal static readonly PropertyName InternalLowerExpressions = CreatePropertyName("InternalLowerExpressions");
		}


		/// <summary>
		/// Own private properties
		/// </summary>
		abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }

			public static readonly PropertyName UpperErrorAxis = CreatePropertyName("UpperErrorAxis");
			public static readonly PropertyName LowerErrorAxis = CreatePropertyName("LowerErrorAxis");
			public static readonly PropertyName LegendItemReference = CreatePropertyName("LegendItemReference");
			public static readonly PropertyName NameMapper = CreatePropertyName("NameMapper");
		}
	}
}
