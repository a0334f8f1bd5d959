using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Configuration.ColorBy;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Defines how colors should be selected for intervals between breakpoints in continuous coloring schemes.
	/// </summary>
	[ApiVersion("3.1.0")]
	[PersistenceVersion(6, 0)]
	[Serializable]
	public sealed class ContinuousColorRule : ColorRule
	{
		private readonly ColorBreakpointCollection breakpoints;
		private readonly UndoableProperty<IntervalMode> intervalMode;

		/// <summary>
		/// Constructs a new instance of this class.
		/// </summary>
		internal ContinuousColorRule() : base()
		{
			this.CreateReadOnlyProperty(PrivatePropertyNames.Breakpoints, new ColorBreakpointCollection(), out this.breakpoints);
			this.CreateProperty(PropertyNames.IntervalMode, out this.intervalMode, IntervalMode.Gradient);
		}

		/// <summary>
		/// Constructs a new property from a LibraryDeserializationNode, called by the framework on deserialize when loading a ContinuousColorRule from xml.
		/// </summary>
		/// <param name="node">The node to deserialize from.</param>
		internal ContinuousColorRule(LibraryXmlDeserializationNode node) : base(node)
		{
			// An absent or misspelled IntervalMode value is rejected with a serialization
			// exception rather than falling back to a default; the Segments initializer is
			// overwritten on every path that does not throw.
			string intervalString = node.DeserializeString("IntervalMode");
			IntervalMode mode = IntervalMode.Segments;
			if (intervalString == "Gradient")
			{
				mode = IntervalMode.Gradient;
			}
			else if (intervalString == "Segments")
			{
				mode = IntervalMode.Segments;
			}
			else
			{
				throw LibraryXmlDeserializationNode.CreateSerializationException("{0} is not a valid enum member", intervalString);
			}
			// Breakpoints are read after the mode, and both properties are created only once
			// parsing has succeeded, so a failed load leaves neither property half-initialized.
			ColorBreakpointCollection breakpoints = node.Deserialize<ColorBreakpointCollection>("ColorBreakpointCollection");
			this.CreateReadOnlyProperty(PrivatePropertyNames.Breakpoints, breakpoints, out this.breakpoints);
			this.CreateProperty(PropertyNames.IntervalMode, out this.intervalMode, mode);
		}
		
		private ContinuousColorRule(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Read-only and mutable properties are restored under the same names that
			// GetObjectData writes, so those names must stay stable across persisted documents.
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Breakpoints, out this.breakpoints);
			this.DeserializeProperty(info, context, PropertyNames.IntervalMode, out this.intervalMode);
		}

		/// <summary>
		/// Gets or sets the mode of interpolation between two neighbouring breakpoints.
		/// </summary>
		/// <example>
		/// <code language="cs">
		/// using Elteno.Dxp.Application.Visuals;
		/// using Elteno.Dxp.Application.Visuals.ConditionalColoring;
		/// 
		/// ContinuousColorRule foregroundRule = visualization.Coloring.ForegroundRule.Rules[0] as ContinuousColorRule;
		///
		/// if (foregroundRule != null)
		/// {
		///		foregroundRule.IntervalMode = IntervalMode.Segments;
		/// }
		/// </code>
		/// </example>
		public IntervalMode IntervalMode
		{
			[ApiVersion("3.1.0")]
			get { return this.intervalMode.Value; }
			[ApiVersion("3.1.0")]
			set { this.intervalMode.Value = value; }
		}

		/// <summary>
		/// Gets the breakpoints of the rule.
		/// </summary>
		/// <example>
		/// <code language="cs">
		/// using System.Linq;
		/// using Elteno.Dxp.Application.Visuals;
		/// using Elteno.Dxp.Application.Visuals.ConditionalColoring;
		/// using Elteno.Dxp.Data;
		/// 
		/// ContinuousColorRule foregroundRule = visualization.Coloring.ForegroundRule.Rules.Where(rule => rule is ContinuousColorRule)
		///												.FirstOrDefault() as ContinuousColorRule;
		/// if (foregroundRule != null)
		/// {
		/// 	ColorBreakpoint breakpoint = foregroundRule.Breakpoints[0];
		/// 	if (breakpoint.Value.Type == ConditionValueType.Expression)
		/// 		breakpoint.Value.Expression = "NumberOfRecords";
		/// }
		/// </code>
		/// </example>
		public ColorBreakpointCollection Breakpoints
		{
			[ApiVersion("3.1.0")]
			get
			{
				return this.breakpoints;
			}
		}

		protected override string LibraryXmlTypeName
		{
			get
			{
				return "ContinuousColorRule";
			}
		}

		[DoNotUseOutsideAssembly]
		internal static new ContinuousColorRule CreateDefault()
		{
			// The rule is copied from the built-in scheme, so callers can edit the result without
			// altering the shared definition.
			var eltenoDefault = ColorSchemeDefinition.EltenoDefaultContinuous.ColorScheme.FirstOrDefault() as ContinuousColorRule;

			if (eltenoDefault != null)
				return eltenoDefault.Copy() as ContinuousColorRule;

			// The fallback spans the data from its minimum to its maximum with the two colors of
			// the default continuous range.
			var scheme = new ContinuousColorRule();
			scheme.Breakpoints.Add(ConditionValue.MinValue, ColorPalette.DefaultContinousColorRange.Item1);
			scheme.Breakpoints.Add(ConditionValue.MaxValue, ColorPalette.DefaultContinousColorRange.Item2);
			return scheme;
		}

		/// <summary>
		/// Appearance depends on interval mode and breakpoint colors as well as everything that
		/// forces recalculation, so it also includes the calculation trigger.
		/// </summary>
		internal static Trigger CreateAppearanceSubTreeTrigger(DocumentNode coloringAncestor)
		{
			var intervalTrigger = Trigger.CreateSubTreeTrigger(coloringAncestor, typeof(ContinuousColorRule), PropertyNames.IntervalMode);
			var colorTrigger = Trigger.CreateSubTreeTrigger(coloringAncestor, typeof(ColorBreakpoint), ColorBreakpoint.PropertyNames.Color);
			var expressionTrigger = CreateCalculationSubTreeTrigger(coloringAncestor);

			return Trigger.CreateCompositeTrigger(intervalTrigger, colorTrigger, expressionTrigger);
		}

		/// <summary>
		/// Only the breakpoint list and breakpoint values change the evaluated numbers; color
		/// changes alone need no recalculation.
		/// </summary>
		internal static Trigger CreateCalculationSubTreeTrigger(DocumentNode coloringAncestor)
		{
			var breakpointsTrigger = Trigger.CreateSubTreeTrigger(coloringAncestor, typeof(ColorBreakpointCollection), ColorBreakpointCollection.PropertyNames.Items);
			var valueTrigger = Trigger.CreateSubTreeTrigger(coloringAncestor, typeof(ColorBreakpoint), ColorBreakpoint.PropertyNames.Value);

			return Trigger.CreateCompositeTrigger(breakpointsTrigger, valueTrigger);
		}

		internal IDataRowCompatibleCursor<ColorInfo> CreateColorCursor(IDataColumn valueColumn, RuleResultKey resultkey, ColorInfo emptyColor, DataRowCursorBuilder cursorBuilder)
		{
			// The ordered breakpoints list only consists of pairs that corresponds to a valid numeric value in the results of the
			// given key.
			List<Pair<ColorBreakpoint, double>> orderedBreakpoints = this.GetOrderedBreakpoints(resultkey);

			// When no breakpoint yields a usable number for this key, every row gets the empty
			// color instead of a mapper with no stops.
			if (orderedBreakpoints.Count > 0)
			{
				List<Pair<ColorInfo, double>> colorIntervals = new List<Pair<ColorInfo, double>>();
				foreach (var item in orderedBreakpoints)
				{
					colorIntervals.Add(new Pair<ColorInfo, double>(ColorInfo.FromColor(item.First.Color), item.Second));
				}

				// The second argument selects solid segments; otherwise colors are interpolated
				// between neighbouring stops.
				GradientColorMapper colorMapper = new GradientColorMapper(colorIntervals, this.IntervalMode == IntervalMode.Segments);
				return ColorCursors.CreateContinuousColoringCursor(cursorBuilder.CreateNumeric(valueColumn), colorMapper, emptyColor, cursorBuilder, Visualization.GetTransparency(this));
			}
			else
			{
				return ColorCursors.CreateFixedColorCursor(emptyColor, cursorBuilder, Visualization.GetTransparency(this));
			}
		}

		internal ColorCursors.ColorTransform CreateTransformForColorByCategories(int trellisFeatureIndex)
		{
			Coloring coloring = this.Context.GetAncestor<Coloring>();
			ColorInfo emptyColor = ColorInfo.FromColor(coloring.EmptyColor);
			RuleResult result = this.GetResult();

			if (result == null)
			{
				return (cat, val, numericVal) => emptyColor;
			}

			// With per-column evaluation each category has its own result key and gradient;
			// otherwise one key per trellis feature is shared by all categories.
			if (this.Context.GetAncestor<Coloring>().EvaluatePerColumn)
			{
				return this.CreateTransformForColorByCategoriesWithMultipleGradients(result, trellisFeatureIndex, emptyColor);
			}
			return this.CreateTransformForColorByCategoriesWithSharedGradient(result, trellisFeatureIndex, emptyColor);
		}

		internal ColorCursors.ColorTransform CreateTransformForColorByCategoriesWithSharedGradient(RuleResult result, int trellisFeatureIndex, ColorInfo emptyColor)
		{
			// Single throws unless exactly one additional value key matches the trellis feature,
			// so the shared path assumes one key per feature.
			RuleResultKey resultKey = result.AdditionalValueKeys.Single(key => key.FeatureKey == trellisFeatureIndex);
			GradientColorMapper gradientMapper = this.CreateGradientMapper(resultKey);
			// ColorCursors expects a selector for the category columns, not for the measurement columns...
			if (gradientMapper != null)
				return (category, value, numericValue) => !numericValue.HasValue ? emptyColor : gradientMapper.MapValueToColor(numericValue.Value);
			else
				return (cat, val, numericVal) => emptyColor;
		}

		internal ColorCursors.ColorTransform CreateTransformForColorByCategoriesWithMultipleGradients(RuleResult result, int trellisFeatureIndex, ColorInfo emptyColor)
		{
			List<RuleResultKey> resultKeys = result.AdditionalValueKeys.Where(key => key.FeatureKey == trellisFeatureIndex).ToList();
			Dictionary<object, GradientColorMapper> gradientMappersPerCategory = new Dictionary<object, GradientColorMapper>();
			GradientColorMapper nullCategoryMapper = null;
			foreach (var resultKey in resultKeys)
			{
				// The first part of the category key selects the mapper; a null part is kept
				// separately because a dictionary cannot hold a null key.
				var categoryValue = ((CategoryKey)resultKey.BaseKey).GetPart(0);
				if (categoryValue != null)
					gradientMappersPerCategory[categoryValue] = this.CreateGradientMapper(resultKey);
				else
					nullCategoryMapper = this.CreateGradientMapper(resultKey);
			}
			// ColorCursors expects a selector for the category columns, not for the measurement columns...
			return (category, value, numericValue) =>
			{
				// Rows with an unknown category, a key that produced no mapper, or no numeric
				// value get the empty color. The null-category mapper is used only for a null
				// category that has a value.
				if (category == null || !gradientMappersPerCategory.TryGetValue(category, out GradientColorMapper colorMapper) ||
					colorMapper == null || !numericValue.HasValue)
				{
					if (nullCategoryMapper != null && category == null && numericValue.HasValue)
						return nullCategoryMapper.MapValueToColor(numericValue.Value);
					return emptyColor;
				}
				return colorMapper.MapValueToColor(numericValue.Value);
			};
		}

		/// <summary>
		/// Returns null rather than an empty mapper when no breakpoint evaluates to a number;
		/// callers must check for it.
		/// </summary>
		internal GradientColorMapper CreateGradientMapper(RuleResultKey resultkey)
		{
			// The ordered breakpoints list only consists of pairs that corresponds to a valid numeric value in the results of the
			// given key.
			List<Pair<ColorBreakpoint, double>> orderedBreakpoints = this.GetOrderedBreakpoints(resultkey);

			if (orderedBreakpoints.Count > 0)
			{
				List<Pair<ColorInfo, double>> colorIntervals = new List<Pair<ColorInfo, double>>();
				foreach (var item in orderedBreakpoints)
				{
					colorIntervals.Add(new Pair<ColorInfo, double>(ColorInfo.FromColor(item.First.Color), item.Second));
				}
				return new GradientColorMapper(colorIntervals, this.IntervalMode == IntervalMode.Segments);
			}
			return null;
		}

		internal override ColorRule Copy()
		{
			return this.DuplicateSubtree<ContinuousColorRule>();
		}

		/// <summary>
		/// Gets a list of ColorLegendEntry objects corresponding to the possible results of this rule.
		/// </summary>
		/// <param name="key">Key to retrieve legend for (optional), if null, all possible keys will be checked.</param>
		/// <param name="displayActualValue">Weather or not to display actual value in the legend.</param>
		/// <param name="ruleIndex">The index of this rule in the total list of rules.</param>
		/// <param name="includeUnused">Not used.</param>
		/// <returns>A enumerator to a list of strings and corresponding colors.</returns>
		internal override IEnumerable<ColorLegendEntry> GetLegendColors(RuleResultKey key, bool displayActualValue, int ruleIndex, bool includeUnused)
		{
			List<Pair<ColorBreakpoint, double>> orderedPoints = null;

			// A specific key is honoured only when actual values are shown; otherwise the key
			// whose breakpoints evaluate best is used, so labels cover as many breakpoints as
			// possible.
			if (key != null && displayActualValue)
			{
				orderedPoints = this.GetOrderedBreakpoints(key);
			}
			else
			{
				// Try to find key with most breakpoints
				var result = this.GetResult();
				if (result == null)
				{
					yield break;
				}
				int bestScore = -1;
				foreach (var k in result.AdditionalValueKeys)
				{
					var op = this.GetOrderedBreakpoints(k);
					// Strict greater-than keeps the first key among equals. The loop stops early
					// once a key resolves every breakpoint.
					if (op.Count > bestScore)
					{
						bestScore = op.Count;
						key = k;
						orderedPoints = op;
						if (bestScore == this.Breakpoints.Count)
						{
							break; // All possible breakpoints are represented in this key, no need to evaluate any more keys
						}
					}
				}
				// This also covers a result with no additional value keys.
				if (key == null || orderedPoints == null) // Unable to find any keys to generate legend for
				{
					yield break;
				}
			}

			// Add result for each interval in reverse order as legend colors are presented with the highest value first
			switch (this.IntervalMode)
			{
				case IntervalMode.Gradient:

					for (int i = orderedPoints.Count - 1; i >= 0; i--)
					{
						ColorBreakpoint cp = orderedPoints[i].First;
						yield return new ColorLegendEntry(base.DocumentNodeId, cp.DocumentNodeId, null, GetLegendString(cp, key, displayActualValue), cp.Color, ruleIndex);
					}
					break;

				case IntervalMode.Segments:

					// A single stop cannot form a range, so one "all values" entry is shown
					// instead. With zero stops neither branch yields anything.
					if (orderedPoints.Count == 1)
					{
						ColorBreakpoint cp = orderedPoints[0].First;
						yield return new ColorLegendEntry(base.DocumentNodeId, cp.DocumentNodeId, null, Elteno.Dxp.Application.Properties.Resources.LegendAllValuesText, cp.Color, ruleIndex);
					}

					// N stops give N-1 ranges, each drawn in its lower stop's color. For example,
					// stops 0, 10 and 20 give "10 - 20" and then "0 - 10".
					for (int i = orderedPoints.Count - 2; i >= 0; i--)
					{
						ColorBreakpoint begin = orderedPoints[i].First;
						ColorBreakpoint end = orderedPoints[i + 1].First;
						string legend = GetLegendString(begin, key, displayActualValue) + " - " + GetLegendString(end, key, displayActualValue);
						yield return new ColorLegendEntry(base.DocumentNodeId, begin.DocumentNodeId, null, legend, begin.Color, ruleIndex);
					}
					break;
			}
		}

		/// <summary>
		/// Returns only breakpoints whose evaluated value matches the rule's data type and converts
		/// to a number, sorted ascending and paired with that number. Index i in the results is
		/// assumed to line up with Breakpoints[i].
		/// </summary>
		internal List<Pair<ColorBreakpoint, double>> GetOrderedBreakpoints(RuleResultKey key)
		{
			// Sorted collection
			List<Pair<ColorBreakpoint, double>> orderedPoints = new List<Pair<ColorBreakpoint, double>>(this.Breakpoints.Count);

			// See if we have a log axis attached
			ColorAxis axis = this.Context.GetAncestor<ColorAxis>();
			DataType ruleType = this.Context.GetService<IColoringHost>().GetTypeForCategory(key.BaseKey);
			Range? logaxisRange = null;
			// String rules without a color axis have no numeric scale to place breakpoints on, so
			// the list is left empty.
			if (axis == null && ruleType == DataType.String)
				// We only handle logaxes for numeric rules.
				// The ColorAxis may be null in some VisColumn tests that setup this rule in the document.
				return orderedPoints;

			RuleResult ruleResult = this.GetResult();
			if (ruleResult == null)
				// The ColorAxis may be null in some VisColumn tests that setup this rule in the document.
				return orderedPoints;
			// The axis range replaces computed values only for string rules on a continuous axis
			// with a row mapper.
			if (axis != null && axis.AxisMode == AxisMode.Continuous && axis.Continuous != null && axis.Continuous.RowMapper != null && ruleType == DataType.String)
			{
				logaxisRange = axis.Continuous.RowMapper.NumericRange;
			}

			ImmutableList<DataValue> results = ruleResult.GetAdditionalValues(key);

			List<double> breakpointValues = new List<double>(results.Count);
			List<int> breakpointOrder = new List<int>(results.Count); // This specifies the position of each valid breakpoint according to the sorted order.

			for (int i = 0; i < results.Count; i++)
			{
				DataType dt = results[i].DataType;
				// If the rule is a string typed rule, the value has to be a string too,
				// and if the rule is a numeric typed rule, the value has to be an numeric type, etc.
				// This avoids problems with rules with empty input and fixed fallback value.
				bool matchesRuleType = ruleType == dt;
				// Numeric kinds match one another and time kinds match one another, so, for
				// example, an integer result can still serve a real-valued rule.
				matchesRuleType = matchesRuleType || (ruleType.IsNumeric && dt.IsNumeric);
				matchesRuleType = matchesRuleType || (ruleType.IsTime && dt.IsTime);
				if (results[i].HasValidValue && matchesRuleType)
				{
					double value = Double.NaN;

					// In this mode only MinValue and MaxValue breakpoints take the axis bounds;
					// any other breakpoint stays NaN and is dropped.
					if (logaxisRange != null)
					{
						// For a log axis that contains negative results (since a log axis only works for positive numbers)
						// we need to treat minvalue and maxvalue as something more positive than the actual values.
						// And the numbers need to be evenly spaced in log scale.
						if (Breakpoints[i].Value.Type == ConditionValueType.MaxValue)
						{
							value = logaxisRange.Value.High;
						}
						else if (Breakpoints[i].Value.Type == ConditionValueType.MinValue)
						{
							value = logaxisRange.Value.Low;
						}
					}
					else
					{
						if (!DataType.TryConvertToNumeric(results[i].ValidValue, out value))
							value = Double.NaN;
					}
					if (!Double.IsNaN(value))
					{
						breakpointValues.Add(value);
						breakpointOrder.Add(i);
					}
				}
			}

			// Values and indices are sorted together, so each value keeps the breakpoint it came
			// from. Duplicate values remain as separate stops.
			Sorter.Sort(breakpointValues, breakpointOrder, 0, breakpointValues.Count, null, SorterPolicy.Stable);

			for (int i = 0; i < breakpointValues.Count; i++)
			{
				orderedPoints.Add(new Pair<ColorBreakpoint, double>(this.Breakpoints[breakpointOrder[i]], breakpointValues[i]));
			}

			return orderedPoints;
		}

		internal List<ColorBreakpoint> GetInvalidBreakpoints(RuleResultKey key)
		{
			var invalidPoints = new List<ColorBreakpoint>();

			var validPoints = this.GetOrderedBreakpoints(key);

			foreach (ColorBreakpoint point in this.Breakpoints)
			{
				// The comparison is by reference, so two breakpoints with equal settings are still
				// judged separately.
				if (!validPoints.Exists(delegate(Pair<ColorBreakpoint, double> validPoint) { return validPoint.First == point; })) // using ref comparison as the breakpoint must be the same object
				{
					invalidPoints.Add(point);
				}
			}

			return invalidPoints;
		}

		private static string GetLegendString(ColorBreakpoint breakpoint, RuleResultKey key, bool displayActualValue)
		{
			if (!displayActualValue)
			{
				return breakpoint.ValueKeeper.AutomaticDisplayName;
			}
			else
			{
				return breakpoint.ValueKeeper.GetDisplayAndValueString(key);
			}
		}

		internal override string GetDisplayName(RuleResultKey ruleResultKey)
		{
			// The value is always the manual name or an empty string; the key is ignored.
			return this.ManualDisplayName ?? string.Empty;
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, RuleDefinitionContext context, ColorAxis colorAxis)
		{
			// No rule definition is added unless the coloring is in continuous rule mode.
			if (!this.Context.GetAncestor<Coloring>().HasContinuousRuleMode)
				return;

			// There is no expression to evaluate when the rule is an descendant of a color axis in log
			// scale, that is one whose continuous part maps values through a log10 transform.
			if((colorAxis != null) && (colorAxis.Continuous?.GetTransformer() is Components.ValueLog10Transformer))
				return;

			IList<string> breakpoints = new List<string>(this.Breakpoints.Count);

			foreach (ColorBreakpoint point in this.Breakpoints)
			{
				// One value expression per breakpoint, in collection order; this order is what
				// later lines up the results with the Breakpoints indices.
				breakpoints.Add(point.Value.CreateValueExpression(context.PlaceHolderColumn));
			}
			
			configurationBuilder.RuleDefinitions.Add(
				new RuleDefinition(configurationBuilder.TypeCheckContext, configurationBuilder.MethodRegistry, context, this.Id, colorAxis?.IsInner ?? false, "true", breakpoints, configurationBuilder.DataConfiguration.ViewName));
		}

		internal override void SerializeToLibraryXml(LibraryXmlSerializationElement nodeToSerializeTo)
		{
			nodeToSerializeTo.Add("ManualDisplayName", this.ManualDisplayName);
			string intervalString;
			// These strings must match exactly the ones the xml constructor accepts; a new enum
			// member needs both places updated.
			switch (this.IntervalMode)
			{
				case IntervalMode.Gradient:
					intervalString = "Gradient";
					break;
				case IntervalMode.Segments:
					intervalString = "Segments";
					break;
				default:
					throw new EnumNotImplementedException<IntervalMode>(this.IntervalMode);
			}
			nodeToSerializeTo.Add("IntervalMode", intervalString);
			nodeToSerializeTo.AddChild(this.Breakpoints);
		}

		internal override IEnumerable<QualifiedName> GetReferencedColumnNames()
		{
			return breakpoints.SelectMany(breakpoint => breakpoint.ValueKeeper.GetReferencedColumnNames());
		}

		/// <summary>
		/// Internal method.
		/// Populates a <see cref="SerializationInfo"/> with the data needed to
		/// serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base data must be written first to match the deserialization constructor, which
			// calls the base constructor before reading its own properties.
			base.GetObjectData(info, context);
			base.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Breakpoints, this.breakpoints);
			base.SerializeProperty(info, context, this.intervalMode);
		}

		#region PropertyNames

		/// <summary>
		/// Defines public property names for this type.
		/// </summary>
		[ApiVersion("3.1.0")]
		new public abstract class PropertyNames : ColorRule.PropertyNames
		{
			/// <summary>
			/// Protected constructor since the class is intended to be used as a namespace.
			/// </summary>
			protected PropertyNames()
			{ }

			/// <summary>
			/// The interval mode of this rule.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName IntervalMode = CreatePropertyName("IntervalMode");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }
			public static readonly PropertyName Breakpoints = CreatePropertyName("Breakpoints");
		}

		#endregion
	}
}
