using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Data.Exceptions;

using Elteno.Dxp.Data.Formatters;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The lower (negative error bar) or upper (positive error bar) axis of error bars.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(6, 0)]
	
	internal sealed class ErrorAxis : DocumentNode, IDataAxis, IContinuousAxis
	{
		#region IDataAxis interface implementation

		#region Implementing IContinuousAxis
		
		/// <summary>
		/// Gets the axis mode for this axis.
		/// This will always be continuous for an error axis.
		/// </summary>
		public AxisMode AxisMode
		{
			get { return AxisMode.Continuous; }
		}
		/// <summary>
		/// Gets the categorical interface for this axis. 
		/// This will always be null for an error axis.
		/// </summary>
		public ICategoricalAxis Categorical
		{
			get { return null; }
		}
		/// <summary>
		/// Gets the continuous interface for this axis.
		/// This will always be this for an error axis.
		/// </summary>
		public IContinuousAxis Continuous
		{
			get { return this; }
		}

		/// <summary>
		/// The configuration describes the supported features of the axis.
		/// </summary>
		public AxisConfiguration Configuration
		{
			get
			{
				// The three flags are passed positionally to a factory whose parameter meanings
				// are not visible here; change them only with reference to
				// NumericAndTimeSpanMultipleAxis.
				var configuration = AxisConfiguration.NumericAndTimeSpanMultipleAxis(true, true, false, true);
				configuration.IsAnnotating = true;
                configuration.SupportsDateTime = true;
                return configuration;
			}
		}

		/// <summary>
        /// Gets the row mapping interface that can be used to map rows to axis values.
        /// It also allows mapping values on the axis to its continuous position.
        /// This can return null if the axis is configurated wrong.
		/// </summary>
        public INumericRowMapper RowMapper
        {
            get
            {
				return ((IContinuousAxis)this).RowMapper;
            }
        }

		/// <summary>
		/// The data column this axis represents.
		/// This can return null if the axis is configurated wrong.
		/// </summary>
		public IDataColumn Column
		{
			get
			{
				var plotDataModel = Context.GetService<PlotDataModel>();

				// Axes nested under a pie marker read from the inner view, others from the outer
				// view; IsInner uses the same ancestor test, so the two must stay in step.
				var view = Context.GetAncestor<PieMarker>() != null	? plotDataModel.InnerView : plotDataModel.View;
				if (view == null)
					return null;

			    IDataColumn column = null;
                // The view is looked up by Name, so the column is expected to carry the
                // "__UpperError"/"__LowerError" suffixed name; renaming breaks the lookup and the
                // axis yields null.
                if (! view.TryGetColumn(Name, out column))
				    return null;

			    // Hierarchy columns need their own cached wrapper; wrapping one as a plain column
			    // would lose the hierarchy implementation.
			    if (column.Properties.ColumnType == DataColumnType.Hierarchy)
			    {
			        return new CachedHierarchyColumn(DataColumn.GetImplementationHierarchy(column));
			    }
			    return new CachedDataColumn(DataColumn.GetImplementationColumn(column));
			}
		}

		/// <summary>
		/// If the axis is configured wrongly the cause is listed here. 
		/// This can return null if the axis is configurated sucessfully.
		/// </summary>
		public string ConfigurationError
		{
			get
			{
				// Returns the first error found, walking levels in expression order; levels whose
				// error bars are disabled are skipped entirely, so their expressions are never
				// checked.
				foreach (AxisExpressionParsed axisExpression in ErrorBars.Axis.PlotExpression.AxisExpressions)
				{
					// Error bar settings are keyed by the level's display name, so two levels
					// sharing a display name share one Enabled flag and one pair of expressions.
					var category = new CategoryKey(new object[] { axisExpression.GetDisplayName(null) });

					var isEnabled = ErrorBars.IndexedEnabled[category];
					if (isEnabled)
					{
						// A post-aggregating level is reported before either expression is
						// checked, so this message wins even when the expressions are also
						// invalid.
						if (axisExpression.HasPostAggregateExpression)
						{
							return Resources.ErrorBarsOnPostAggretatingAxisExpressionNotSupported;
						}

						ColumnExpressionParsed expression;
						if (ErrorBars.IndexedUpperExpression.TryGetAxisExpression(category, this, out expression) && !expression.IsValid)
						{
							return expression.ErrorDisplayMessage;
						}

						if (ErrorBars.IndexedLowerExpression.TryGetAxisExpression(category, this, out expression) && !expression.IsValid)
						{
							return expression.ErrorDisplayMessage;
						}
					}
				}
				return null;
			}
		
		}


		/// <summary>
		/// Gets the error string (user-visible) describing any errors in parsing the axis's expression.
		/// This is always null for an error axis.
		/// </summary>
		public string ErrorMessage
		{
			get { return null; }
		}

		#endregion

		#region Implementing IAxisType

		/// <summary>
		/// The internal name of the axis, intended to be used when persisting the axis.
		/// For an error axis this is the name of the original axis + the suffix __UpperError or __LowerError.
		/// </summary>
		public string Name
		{
			// Example: an axis named "Y" gives "Y__UpperError" or "Y__LowerError". This string is
			// also the column name looked up in the view.
			get { return ErrorBars.Axis.Name + "__" + (isUpper ? "UpperError" : "LowerError" ); }
		}

		/// <summary>
		/// Internal display name for the axis which is never user visible.
		/// </summary>
		public string DisplayName
		{
			get { return Name; }
		}

		/// <summary>
		/// True if axis is an inner axis, false if it is an outer axis.
		/// </summary>
		internal bool IsInner
		{
			get { return Context.GetAncestor<PieMarker>() != null; }
		}

		bool IDataAxis.IsInner
		{
			get { return IsInner; }
		}

		#endregion

		/// <summary>
		/// Gets a string describing a plot expression for this axis.
		/// </summary>
		public PlotExpressionParsed PlotExpressionParsed
		{
			// The expression is always derived from the annotated axis, so it cannot be assigned.
			set { throw new NotSupportedException(); }
			get
			{
				// The index map is only needed by AnnotationExpressions, so it is discarded here.
				Dictionary<int, int> unused;
				return CreateErrorBarsExpression(out unused);
			}
		}

        /// <summary>
        /// Gets the PlotExpresion typechecked expression for this  axis or exception if an error occured in typechecking. This is never null or throws
        /// </summary>
		public ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> PlotExpressionTypeChecked
		{
			get
			{
				var expression = PlotExpressionParsed;

				// Parse failures are returned wrapped rather than thrown, keeping the documented
				// never-throws contract.
				if (!expression.IsValid)
					return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(expression.ParseException);

				var table = ErrorBars.Axis.Context.GetService<VisualizationData>().DataTableReference;

				if (table != null)
				{
					// Names are qualified with the data table name only when a table is bound;
					// with no table the expression is type-checked unqualified.
					expression = expression.QualifyNames(table.Name);
				}

				string newExpressionErrorMessage;
				var typeContext = ErrorBars.Axis.CreateTypeCheckContext(out newExpressionErrorMessage);
				try
				{
					return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(expression.CreateTypecheckedExpression(typeContext, newExpressionErrorMessage));
				}
				catch (ExpressionTypeException tce)
				{
					return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(tce);
				}
			}
		}

		
		/// <summary>
		/// A Dictionary mapping all display names of the axis expressions to the error bar expressions, or null if there is no error bar for this level.
		/// </summary>
        public Dictionary<string , AxisExpressionParsed > AnnotationExpressions
		{
			get
			{
				var dictionary = new Dictionary<string ,AxisExpressionParsed >();

				Dictionary<int, int> index;
				var expression = CreateErrorBarsExpression(out index);

				var errorBarIndex = 0;
				foreach (var axisExpression in ErrorBars.Axis.PlotExpression.AxisExpressions)
				{
					var name = axisExpression.GetDisplayName(null);
					// Only the first level with a given display name is recorded, matching the
					// per-name keying of the settings; errorBarIndex still advances for skipped
					// duplicates so it stays aligned with the map keys.
					if (!dictionary.ContainsKey(name))
					{
						//If EB is not enabled
						var networkIndex = index[errorBarIndex];
						// -1 marks a level that is disabled or whose expression is invalid; either
						// way no sub-expression exists in the generated expression, so the name
						// maps to null.
						if (networkIndex == -1)
						{
							dictionary.Add(name, null);							
						} 
						else
						{
							// The map translates the level position to the position among only the
							// added sub-expressions. Example: levels 0..2 with level 1 disabled
							// map to 0, -1, 1.
							dictionary.Add(name, expression.AxisExpressions[networkIndex]);
						}
						
					}
					errorBarIndex++;
				}
				return dictionary;
			}
		}

		/// <summary>
		/// Ensure invariants. If the invariants fail, an exception is thrown.
		/// </summary>
		void IDataAxis.EnsureInvariants()
		{
		}

		/// <summary>
		/// Whether this axis should force inclusion of specified measure, even if not otherwise used.
		/// </summary>		
		bool IDataAxis.ForceIncludeAsMeasure
		{
			get { return false; }
		}

		/// <summary>
		/// Forced measure name, only used if <see cref="IDataAxis.ForceIncludeAsMeasure"/> is true.
		/// </summary>		
		string IDataAxis.ForcedMeasureName
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Gets the name of the axis that this axis annotates, or null if there is none.
		/// </summary>
		string IDataAxis.AnnotatesAxis
		{
			get { return ErrorBars.Axis == null ? null : ErrorBars.Axis.Name; }
		}

		#endregion

		/// <summary>
		/// Fixed at construction and persisted, so an instance always covers the same side.
		/// </summary>
		private readonly bool isUpper;

		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorAxis"/> class.
		/// </summary>
		/// <param name="isUpper">The is upper.</param>
		public ErrorAxis(bool isUpper)
		{
			// Must be set before InitializeRuntimeProperties, since Name and the expression
			// builders depend on it.
			this.CreateReadOnlyProperty(PrivatePropertyNames.IsUpper, isUpper, out this.isUpper);
			InitializeRuntimeProperties();
		}

		/// <summary>
		/// Initializes the runtime properties.
		/// </summary>
		private void InitializeRuntimeProperties()
		{
			// Column changes are relayed from the plot data values; with no PlotDataModel in
			// context the relay never fires.
			CreateEventRelay(ErrorAxis.PropertyNames.Column, node => {
				return Context.GetService<PlotDataModel>() != null ? 
					Context.GetService<PlotDataModel>().ValuesTrigger : Trigger.NeverTrigger;
            }, EventRelayMode.PropagateEventsInAffectedViews);
		}

		#region Error bars

		///<summary>
		///Gets the error bars.
		///</summary>
		Elteno.Dxp.Application.Visuals.ErrorBars ErrorBars
		{
			get { return Context.GetAncestor<Elteno.Dxp.Application.Visuals.ErrorBars>(); }
		}

		/// <summary>
		/// Gets or sets the mode to use when evaluating axis values.
		/// </summary>
		AxisEvaluationMode IDataAxis.EvaluationMode
		{
			get { return AxisEvaluationMode.AllData; }
			set { throw new NotSupportedException(); }
		}

		#endregion

		#region ISerializable Members		

        /// <summary>
        /// Constructor needed for serialization.
        /// </summary>
        ///<param name="info">The serialization info.</param>
        ///<param name="context">The streaming context.</param>
        ErrorAxis(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Restored before the runtime properties are set up, matching the order in the public
			// constructor.
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.IsUpper, out isUpper);
			InitializeRuntimeProperties();
		}

		/// <summary>
		/// Used when constructing an <see cref="ISerializable"/> object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The <see cref="StreamingContext"/>  to populate with data.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Persisted as a read-only property so a loaded document restores the same side.
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.IsUpper, isUpper);
		}

		#endregion

		#region Nested types

		#region PropertyNames

		/// <summary>
		/// Gets the public property names.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Prevents a default instance of the <see cref="PropertyNames"/> class from being created.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Gets the column expression.
			/// </summary>
            public static readonly PropertyName Column = CreatePropertyName("Column");
		}

		#endregion

		#region PrivatePropertyNames

		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Prevents a default instance of the <see cref="PrivatePropertyNames"/> class from being created.
			/// </summary>
			protected PrivatePropertyNames()
			{
			}

   			/// <summary>
			/// Upper or lower error axis
			/// </summary>
			public static readonly PropertyName IsUpper = CreatePropertyName("IsUpper");
		}

		#endregion

		#endregion

		#region IContinuousAxis Members

		/// <summary>
		/// Row mapper for continuous axis.
		/// </summary>
		ContinuousRowMapper IContinuousAxis.RowMapper
		{
			get
			{
				var column = Column;
				if (column == null)
					return null;
				
                var minResult = column.RowValues.GetMinNumericValue();
                // An empty or non-numeric column has no valid min or max, so no mapper can be
                // built and null is returned.
                if (!minResult.HasValidValue)
                    return null;

                var maxResult = column.RowValues.GetMaxNumericValue();
                if (!maxResult.HasValidValue)
                    return null;

                Range range = new Range(minResult.ValidValue, maxResult.ValidValue);

                CategoryKey category = CategoryKey.Empty; // only empty key possible for this axis since no categorical support.
                Range transformedRange = range;
                // The scaling comes from the annotated axis, so error bars are positioned on the
                // same scale as the values they annotate.
                var transformer = ValueTransformerFactory.CreateTransformer(ErrorBars.Axis.Configuration.SupportsMultipleScalings ? ErrorBars.Axis.IndexedTransformType[category] : ErrorBars.Axis.TransformType);
                if (transformer != null)
                {
                    // When the range cannot be transformed (for example a log transform of a
                    // non-positive bound), it falls back to the zero range rather than failing.
                    if (!TryTransformRange(transformer, range, out transformedRange))
                        transformedRange = new Range(0, 0);
                }

                // Both the transformed and the raw range are passed, so positions are mapped in
                // transformed space while values keep their raw bounds.
                return ContinuousRowMapper.Create(column, transformer, transformedRange, range, null);
			}
		}

		#endregion


		private static bool TryTransformRange(IValueTransformer transformer, Range range, out Range transformedRange)
		{
			// With no transformer the input range is returned unchanged and the call succeeds.
			transformedRange = range;
			if (transformer!=null)
			{
				double low, high;
				if (!transformer.TryTransform(range.Low, out low)
					||
					!transformer.TryTransform(range.High, out high))
				{
					return false;
				}
				transformedRange = new Range(low, high);
			}
			return true;
		}


		private PlotExpressionParsed CreateErrorBarsExpression(out Dictionary<int, int> originalToErrorBarIndex)
		{
			PlotExpressionParsed expression = ErrorBars.Axis.PlotExpression;

			//errorbar can be disabled wich will cause misindexation...
            Dictionary<int, int> originalToError = new Dictionary<int, int>();

			// Starts at -1 because the callback increments before use, so the first level gets
			// index 0. This relies on the callback running once per level in order.
			int originalIndex = -1;
            int errorIndex = 0;
            
            PlotExpressionParsed result;
            if (isUpper)
            {
                result = expression.AddExpressionsFromLevels(axisExpression =>
                                                                 {
                                                                     originalIndex++;

																	 var category = new CategoryKey(new object[] { axisExpression.GetDisplayName(null) });

                                                                     var isEnabled = ErrorBars.IndexedEnabled[category];
                                                                     if (!isEnabled)
                                                                     {
                                                                         // Disabled levels are recorded as -1 and contribute
                                                                         // nothing, which is why the positions of added
                                                                         // sub-expressions differ from the level positions.
                                                                         originalToError.Add(originalIndex, -1);
                                                                         return null;
                                                                     }
                                                                     ColumnExpressionParsed upperExpression = ErrorBars.IndexedUpperExpression.GetAxisExpression(category, this);

                                                                     // Only valid expressions take an error-bar slot; an
                                                                     // invalid one is still returned, but it gets no
                                                                     // slot, so it can never be looked up through the
                                                                     // map.
                                                                     int relayedIndex = -1;
                                                                     if (upperExpression.IsValid)
                                                                     {
                                                                         relayedIndex = errorIndex++;
                                                                     }

                                                                     originalToError.Add(originalIndex, relayedIndex);
                                                                     return upperExpression;
                                                                 });
            }
            else
            {
                result = expression.SubtractExpressionsFromLevels(axisExpression =>
                                                                     {
                                                                         originalIndex++;

																		 var category = new CategoryKey(new object[] { axisExpression.GetDisplayName(null) });

                                                                         var isEnabled = ErrorBars.IndexedEnabled[category];
                                                                         if (!isEnabled)
                                                                         {
                                                                             originalToError.Add(originalIndex, -1);
                                                                             return null;
                                                                         }
                                                                         // Despite the variable name, this branch reads the
                                                                         // lower expression and subtracts it from the level.
                                                                         ColumnExpressionParsed upperExpression = ErrorBars.IndexedLowerExpression.GetAxisExpression(category, this);

                                                                         int relayedIndex = -1;
                                                                         if (upperExpression.IsValid)
                                                                         {
                                                                             relayedIndex = errorIndex++;
                                                                         }

                                                                         originalToError.Add(originalIndex, relayedIndex);
                                                                         return upperExpression;
                                                                     });
            }

			

            originalToErrorBarIndex = originalToError;

			return result;
		}
	}
}
