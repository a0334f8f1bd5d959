/*
 * Builds preset and user color schemes, each wrapping a Coloring, and draws a horizontal swatch
 * strip that previews a scheme. Each preset getter builds a fresh Coloring with its rules and
 * breakpoints, then passes it to the private constructor. The constructor collects the colors of
 * the conditional rules first and then fills the background colors, capped by that count. Draw
 * lays both lists out as bands of one horizontal blend. When the scheme has a top or above rule,
 * the rule bands go at the right end of the strip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Pairs a Coloring with preview colors derived from it once, at construction. Apart from the
	/// RequiresNumericType setter, nothing changes afterwards, except through the lists handed out
	/// by RuleColors and BackgroundColors.
	/// </summary>
	internal class ColorSchemeDefinition
	{
		/// <summary>
		/// Custom is used by the public constructor. Every other member has a matching static
		/// getter, and CreatePresetColorSchemeDefinition maps each one to it.
		/// </summary>
		public enum PresetType
		{
			Custom,
			TopN,
			BottomN,
			AboveX,
			BelowX,
			TwoColors,
			ThreeColors,
			PositiveAndNegative,
			TwoPointGradient,
			ThreePointGradient,
			MinAvgMaxGradient,
			ExcludeOutliers,
			EltenoDefaultCategorical,
			EltenoDefaultCategoricalClassic,
			EltenoDefaultContinuous,
			EltenoDefaultContinuousClassic,
			EltenoHeatMapDefault,
			CategoricalBlue,
			CategoricalGray,
			CategoricalGreen,
			CategoricalAccessibleLight,
			CategoricalAccessibleDark
		}

		/// <summary>
		/// Serves two purposes: the cap on background swatches in SetBackgroundColors, and the
		/// literal N (10) used by the TopN and BottomN rules.
		/// </summary>
		private const int Colors = 10;
		private readonly Coloring colorScheme;
		/// <summary>
		/// Holds the Color of each ConditionalColorRule in the scheme, in the order the Coloring
		/// enumerates them.
		/// </summary>
		private readonly List<Color> ruleColors;
		/// <summary>
		/// Filled by SetBackgroundColors from the continuous breakpoints or the categorical colors,
		/// up to a cap that depends on the rule mode.
		/// </summary>
		private readonly List<Color> backgroundColors = new List<Color>();
		/// <summary>
		/// Set only through object initializers in some preset getters. It stays None for user
		/// schemes and for the other presets.
		/// </summary>
		private PlotDefault plotDefault = PlotDefault.None;
		private bool requiresNumericType;
		private readonly PresetType presetType;

		/// <summary>
		/// Used for user-defined schemes, which are tagged as PresetType.Custom.
		/// </summary>
		public ColorSchemeDefinition(Coloring coloring) : this(coloring, PresetType.Custom) { }

		/// <summary>
		/// Throws on a null coloring. Rule colors must be gathered before SetBackgroundColors,
		/// because their count shrinks the background cap in the Segment and Categorical modes.
		/// </summary>
		private ColorSchemeDefinition(Coloring coloring, PresetType presetType)
		{
			Robustness.ValidateArgumentNotNull("coloring", coloring);
			this.colorScheme = coloring;
			this.presetType = presetType;
			this.ruleColors = GetRuleColors();
			SetBackgroundColors(this.ruleColors.Count);
		}

		/// <summary>
		/// A lazy iterator that yields presets in this order, which differs from the enum order.
		/// Custom is left out. Each enumeration builds new instances and new Coloring objects.
		/// </summary>
		internal static IEnumerable<ColorSchemeDefinition> PresetSchemes
		{
			get
			{
				yield return CreatePresetColorSchemeDefinition(PresetType.TopN);
				yield return CreatePresetColorSchemeDefinition(PresetType.BottomN);
				yield return CreatePresetColorSchemeDefinition(PresetType.AboveX);
				yield return CreatePresetColorSchemeDefinition(PresetType.BelowX);
				yield return CreatePresetColorSchemeDefinition(PresetType.TwoColors);
				yield return CreatePresetColorSchemeDefinition(PresetType.ThreeColors);
				yield return CreatePresetColorSchemeDefinition(PresetType.PositiveAndNegative);
				yield return CreatePresetColorSchemeDefinition(PresetType.TwoPointGradient);
				yield return CreatePresetColorSchemeDefinition(PresetType.ThreePointGradient);
				yield return CreatePresetColorSchemeDefinition(PresetType.MinAvgMaxGradient);
				yield return CreatePresetColorSchemeDefinition(PresetType.ExcludeOutliers);
				yield return CreatePresetColorSchemeDefinition(PresetType.EltenoDefaultContinuous);
				yield return CreatePresetColorSchemeDefinition(PresetType.EltenoDefaultContinuousClassic);
				yield return CreatePresetColorSchemeDefinition(PresetType.EltenoHeatMapDefault);
				yield return CreatePresetColorSchemeDefinition(PresetType.EltenoDefaultCategorical);
				yield return CreatePresetColorSchemeDefinition(PresetType.EltenoDefaultCategoricalClassic);
				yield return CreatePresetColorSchemeDefinition(PresetType.CategoricalBlue);
				yield return CreatePresetColorSchemeDefinition(PresetType.CategoricalGray);
				yield return CreatePresetColorSchemeDefinition(PresetType.CategoricalGreen);
				yield return CreatePresetColorSchemeDefinition(PresetType.CategoricalAccessibleLight);
				yield return CreatePresetColorSchemeDefinition(PresetType.CategoricalAccessibleDark);
			}
		}

		/// <summary>
		/// A two-breakpoint gradient from the minimum to the maximum, using the palette's default
		/// continuous range. It is marked as the continuous plot default.
		/// </summary>
		internal static ColorSchemeDefinition EltenoDefaultContinuous
		{
			get
			{
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeEltenoContinuous, false);
				coloring.AddContinuousColorRule(new[]
                    {
                        new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, ColorPalette.DefaultContinousColorRange.Item1),
                        new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, ColorPalette.DefaultContinousColorRange.Item2)
                    }).IntervalMode = IntervalMode.Gradient;
				// The object initializer runs after the constructor, so plotDefault has no effect
				// on the colors derived there.
				return new ColorSchemeDefinition(coloring, PresetType.EltenoDefaultContinuous){plotDefault = PlotDefault.Continuous};
			}
		}

		/// <summary>
		/// A categorical rule left with its default colors, marked as the categorical plot default.
		/// </summary>
		internal static ColorSchemeDefinition EltenoDefaultCategorical
		{
			get
			{
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeEltenoCategorical, false);
				coloring.AddCategoricalColorRule();
				return new ColorSchemeDefinition(coloring, PresetType.EltenoDefaultCategorical){plotDefault = PlotDefault.Categorical};
			}
		}

		internal static ColorSchemeDefinition EltenoDefaultContinuousClassic
		{
			get
			{
				// Same layout as EltenoDefaultContinuous, but with fixed endpoint colors instead
				// of the palette range.
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeEltenoContinuousClassic, false);
				coloring.AddContinuousColorRule(new[]
                    {
                        new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue,Color.FromArgb(224, 234, 243)),
                        new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue,Color.FromArgb(46, 96, 114)),
                    }).IntervalMode = IntervalMode.Gradient;
				return new ColorSchemeDefinition(coloring, PresetType.EltenoDefaultContinuousClassic){plotDefault = PlotDefault.Continuous};
			}
		}

		internal static ColorSchemeDefinition EltenoDefaultCategoricalClassic
		{
			get
			{
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeEltenoCategoricalClassic, false);
				coloring.AddCategoricalColorRule().SetColors(ColorPalette.ClassicCategoricalColors);
				return new ColorSchemeDefinition(coloring, PresetType.EltenoDefaultCategoricalClassic) {plotDefault = PlotDefault.Categorical};
			}
		}

		/// <summary>
		/// Builds a new tuple on each access. EltenoHeatMapDefault uses it for the colors at the
		/// min, average and max breakpoints.
		/// </summary>
		internal static Tuple<Color, Color, Color> HeatMapContinuousColorRuleColors
		{
			get { return new Tuple<Color, Color, Color>(Color.FromArgb(35, 65, 159), Color.FromArgb(207, 219, 255), Color.FromArgb(219, 77, 55)); }
		}
		
		internal static ColorSchemeDefinition EltenoHeatMapDefault
		{
			get
			{
				// A three-stop gradient through the average, so values below and above the mean
				// blend toward different end colors.
				var coloring = new Coloring(Properties.Resources.ColorSchemeEltenoHeatMap, false);
				coloring.AddContinuousColorRule(new[]
					{
						new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, HeatMapContinuousColorRuleColors.Item1),
						new KeyValuePair<ConditionValue, Color>(ConditionValue.AverageValue, HeatMapContinuousColorRuleColors.Item2),
						new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, HeatMapContinuousColorRuleColors.Item3),
					}).IntervalMode = IntervalMode.Gradient;
				return new ColorSchemeDefinition(coloring, PresetType.EltenoHeatMapDefault) {plotDefault = PlotDefault.HeatMap};
			}
		}
		
		internal static ColorSchemeDefinition TopN
		{
			get
			{
				// The top rule covers the N = 10 highest values. The segmented continuous rule
				// after it has the same gray at min and max, so every other value gets one flat
				// gray.
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeTopN, false);
				coloring.AddTopNRule(ConditionValue.CreateLiteral(Colors), Color.FromArgb(250, 162, 100)).ManualDisplayName = Dxp.Application.Properties.Resources.ColorSchemeTopTen;
				coloring.AddContinuousColorRule(new[]
				{
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, Color.FromArgb(206, 206, 206)),
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, Color.FromArgb(206, 206, 206)),
				}).IntervalMode = IntervalMode.Segments;
				return new ColorSchemeDefinition(coloring, PresetType.TopN);
			}
		}
		
		internal static ColorSchemeDefinition BottomN
		{
			get
			{
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeBottomN, false);
				// Mirrors TopN, with a bottom rule in place of the top rule.
				coloring.AddBottomNRule(ConditionValue.CreateLiteral(Colors), Color.FromArgb(250, 162, 100)).ManualDisplayName = Dxp.Application.Properties.Resources.ColorSchemeBottomTen;
				coloring.AddContinuousColorRule(new[]
				{
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, Color.FromArgb(206, 206, 206)),
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, Color.FromArgb(206, 206, 206)),
				}).IntervalMode = IntervalMode.Segments;
				return new ColorSchemeDefinition(coloring, PresetType.BottomN);
			}
		}
		
		internal static ColorSchemeDefinition AboveX
		{
			get
			{
				// Values greater than the average get the highlight; the rest get one flat blue.
				// The Greater operator makes HasTopOrAboveRule true, so Draw places the highlight
				// band at the right end.
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeAboveX, false);
				coloring.AddThresholdColorRule(RuleComparisonOperator.Greater, ConditionValue.AverageValue, Color.FromArgb(250, 162, 100)).ManualDisplayName = Dxp.Application.Properties.Resources.ColorSchemeAboveAverage;
				coloring.AddContinuousColorRule(new[]
				{
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, Color.FromArgb(100, 137, 250)),
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, Color.FromArgb(100, 137, 250)),
				}).IntervalMode = IntervalMode.Segments;
				return new ColorSchemeDefinition(coloring, PresetType.AboveX);
			}
		}
		
		internal static ColorSchemeDefinition BelowX
		{
			get
			{
				// The Less operator does not count as top or above, so Draw places this highlight
				// band at the left end of the strip.
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeBelowX, false);
				coloring.AddThresholdColorRule(RuleComparisonOperator.Less, ConditionValue.AverageValue, Color.FromArgb(250, 162, 100)).ManualDisplayName = Dxp.Application.Properties.Resources.ColorSchemeBelowAverage;
				coloring.AddContinuousColorRule(new[]
				{
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, Color.FromArgb(100, 137, 250)),
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, Color.FromArgb(100, 137, 250)),
				}).IntervalMode = IntervalMode.Segments;
				return new ColorSchemeDefinition(coloring, PresetType.BelowX);
			}
		}
		
		internal static ColorSchemeDefinition TwoColors
		{
			get
			{
				// Three breakpoints in Segments mode with the same color at average and max. This
				// gives two flat colors: blue from min to average and red from average to max.
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeTwoColors, false);
				coloring.AddContinuousColorRule(new[]
				{
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, Color.FromArgb(100, 137, 250)),
					new KeyValuePair<ConditionValue, Color>(ConditionValue.AverageValue, Color.FromArgb(250, 120, 100)),
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, Color.FromArgb(250, 120, 100)),
				}).IntervalMode = IntervalMode.Segments;
				return new ColorSchemeDefinition(coloring, PresetType.TwoColors);
			}
		}
		
		internal static ColorSchemeDefinition ThreeColors
		{
			get
			{
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeThreeColors, false);
				// The four breakpoints are built one by one. The Q1 and Q3 ones are expressions on
				// the placeholder column and get their own display names.
				var rule = coloring.AddContinuousColorRule();
				rule.Breakpoints.Add(ConditionValue.MinValue, Color.FromArgb(100, 137, 250));
				rule.Breakpoints.Add(ConditionValue.CreateExpression("Q1(" + Coloring.ColoringPlaceHolderColumn.Expression + ")"), Color.FromArgb(114, 236, 166)).ManualDisplayName = Dxp.Application.Properties.Resources.ColorSchemeQ1;
				rule.Breakpoints.Add(ConditionValue.CreateExpression("Q3(" + Coloring.ColoringPlaceHolderColumn.Expression + ")"), Color.FromArgb(255, 222, 92)).ManualDisplayName = Dxp.Application.Properties.Resources.ColorSchemeQ3;
				rule.Breakpoints.Add(ConditionValue.MaxValue, Color.FromArgb(255, 222, 92));
				rule.IntervalMode = IntervalMode.Segments;
				// Flagged RequiresNumericType, like the other presets whose breakpoints are
				// aggregate expressions on the placeholder column.
				return new ColorSchemeDefinition(coloring, PresetType.ThreeColors){RequiresNumericType = true};
			}
		}
		
		internal static ColorSchemeDefinition PositiveAndNegative
		{
			get
			{
				// Three threshold rules split values at the literal 0. The expression rule gives
				// the empty color to null values, and a flat segmented fallback covers whatever no
				// rule matched.
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemePositiveAndNegative, false);
				coloring.AddThresholdColorRule(RuleComparisonOperator.Greater, ConditionValue.CreateLiteral(0), Color.FromArgb(114, 236, 166)).ManualDisplayName = Dxp.Application.Properties.Resources.ColorSchemePositiveAndNegative_Positive;
				coloring.AddThresholdColorRule(RuleComparisonOperator.Equal, ConditionValue.CreateLiteral(0), Color.Black).ManualDisplayName = Dxp.Application.Properties.Resources.ColorSchemePositiveAndNegative_Zero;
				coloring.AddThresholdColorRule(RuleComparisonOperator.Less, ConditionValue.CreateLiteral(0), Color.FromArgb(250, 120, 100)).ManualDisplayName = Dxp.Application.Properties.Resources.ColorSchemePositiveAndNegative_Negative;
				coloring.AddExpressionRule("[Axis.Color] IS NULL", ColorPalette.DefaultEmptyColor).ManualDisplayName = Properties.Resources.LegendEmptyColorText;
				coloring.AddContinuousColorRule(new[]
				{
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, ColorPalette.DefaultEmptyColor),
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, ColorPalette.DefaultEmptyColor),
				}).IntervalMode = IntervalMode.Segments;
				return new ColorSchemeDefinition(coloring, PresetType.PositiveAndNegative);
			}
		}
		
		internal static ColorSchemeDefinition TwoPointGradient
		{
			get
			{
				// Same breakpoints as EltenoDefaultContinuous, but with its own display name,
				// PresetType.TwoPointGradient and no plot default.
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorScheme2PointGradient, false);
				coloring.AddContinuousColorRule(new[]
				{
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, ColorPalette.DefaultContinousColorRange.Item1),
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, ColorPalette.DefaultContinousColorRange.Item2),
				}).IntervalMode = IntervalMode.Gradient;
				return new ColorSchemeDefinition(coloring, PresetType.TwoPointGradient);
			}
		}
		
		internal static ColorSchemeDefinition ThreePointGradient
		{
			get
			{
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorScheme3PointGradient, false);
				var rule = coloring.AddContinuousColorRule();
				// The outer breakpoints keep 0 strictly between them. With data from 5 to 20 the
				// stops are -1, 0 and 20; with data from -3 to -1 they are -3, 0 and 1.
				rule.Breakpoints.Add(ConditionValue.CreateExpression("if(Min(" + Coloring.ColoringPlaceHolderColumn.Expression + ") < 0, Min(" + Coloring.ColoringPlaceHolderColumn.Expression + "), -1)"), Color.FromArgb(250, 120, 100)).ManualDisplayName = Dxp.Application.Properties.Resources.ConditionValueMin;
				rule.Breakpoints.Add(ConditionValue.CreateLiteral(0d), Color.FromArgb(255, 255, 255));
				rule.Breakpoints.Add(ConditionValue.CreateExpression("if(Max(" + Coloring.ColoringPlaceHolderColumn.Expression + ") > 0, Max(" + Coloring.ColoringPlaceHolderColumn.Expression + "), 1)"), Color.FromArgb(35, 65, 159)).ManualDisplayName = Dxp.Application.Properties.Resources.ConditionValueMax;
				rule.IntervalMode = IntervalMode.Gradient;
				return new ColorSchemeDefinition(coloring, PresetType.ThreePointGradient){RequiresNumericType = true};
			}
		}
		
		internal static ColorSchemeDefinition MinAvgMaxGradient
		{
			get
			{
				// Gradient from green at min through black at the average to red at max.
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeMinAvgMax, false);
				coloring.AddContinuousColorRule(new[]
				{
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, Color.FromArgb(114, 236, 166)),
					new KeyValuePair<ConditionValue, Color>(ConditionValue.AverageValue, Color.Black),
					new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, Color.FromArgb(250, 120, 100)),
				}).IntervalMode = IntervalMode.Gradient;
				return new ColorSchemeDefinition(coloring, PresetType.MinAvgMaxGradient);
			}
		}
		
		internal static ColorSchemeDefinition ExcludeOutliers
		{
			get
			{
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeExcludeOutliers, false);
				// Both threshold rules paint white any value above UIF or below LIF. The gradient
				// rule below then spans only LIF to UIF.
				coloring.AddThresholdColorRule(RuleComparisonOperator.Greater, ConditionValue.CreateExpression("UIF(" + Coloring.ColoringPlaceHolderColumn.Expression + ")"), Color.FromArgb(255, 255, 255)).ManualDisplayName = Dxp.Application.Properties.Resources.ColorSchemeOutliersGreaterThan;
				coloring.AddThresholdColorRule(RuleComparisonOperator.Less, ConditionValue.CreateExpression("LIF(" + Coloring.ColoringPlaceHolderColumn.Expression + ")"), Color.FromArgb(255, 255, 255)).ManualDisplayName = Dxp.Application.Properties.Resources.ColorSchemeOutliersLessThan;
				var rule = coloring.AddContinuousColorRule();
				rule.IntervalMode = IntervalMode.Gradient;
				rule.Breakpoints.Add(ConditionValue.CreateExpression("LIF(" + Coloring.ColoringPlaceHolderColumn.Expression + ")"), ColorPalette.DefaultContinousColorRange.Item1).ManualDisplayName = Properties.Resources.ColorSchemeLIF;
				rule.Breakpoints.Add(ConditionValue.CreateExpression("UIF(" + Coloring.ColoringPlaceHolderColumn.Expression + ")"), ColorPalette.DefaultContinousColorRange.Item2).ManualDisplayName = Properties.Resources.ColorSchemeUIF;
				return new ColorSchemeDefinition(coloring, PresetType.ExcludeOutliers){RequiresNumericType = true};
			}
		}

		internal static ColorSchemeDefinition CategoricalBlue
		{
			get
			{
				// The five colors run from the default continuous range's first color through
				// three fixed blues to its second color.
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeCategoricalBlue, false);
				var rule = coloring.AddCategoricalColorRule();
				var colors = new List<Color>
				{
					ColorPalette.DefaultContinousColorRange.Item1, Color.FromArgb(158, 182, 255),
					Color.FromArgb(97, 133, 245), Color.FromArgb(55, 95, 219),
					ColorPalette.DefaultContinousColorRange.Item2
				};
				rule.SetColors(colors);
				return new ColorSchemeDefinition(coloring, PresetType.CategoricalBlue);
			}
		}

		internal static ColorSchemeDefinition CategoricalGray
		{
			get
			{
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeCategoricalGray, false);
				var rule = coloring.AddCategoricalColorRule();
				var colors = new List<Color>
				{
					Color.FromArgb(241, 241, 241),
					Color.FromArgb(201, 201, 201), Color.FromArgb(170, 170, 170),
					Color.FromArgb(122, 122, 122), Color.FromArgb(79, 79, 79)
				};
				rule.SetColors(colors);
				return new ColorSchemeDefinition(coloring, PresetType.CategoricalGray);
			}
		}

		internal static ColorSchemeDefinition CategoricalGreen
		{
			get
			{
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeCategoricalGreen, false);
				var rule = coloring.AddCategoricalColorRule();
				var colors = new List<Color>
				{
					Color.FromArgb(207, 255, 228),
					Color.FromArgb(158, 255, 200), Color.FromArgb(114, 235, 166),
					Color.FromArgb(55, 219, 126), Color.FromArgb(35, 158, 88)
				};
				rule.SetColors(colors);
				return new ColorSchemeDefinition(coloring, PresetType.CategoricalGreen);
			}
		}

		internal static ColorSchemeDefinition CategoricalAccessibleLight
		{
			get
			{
				// Unlike the blue, gray and green categorical presets, the accessible palettes are
				// marked as categorical plot defaults.
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeCategoricalAccessibleLight, false);
				coloring.AddCategoricalColorRule().SetColors(ColorPalette.CategoricalAccessibleLightColors);
				return new ColorSchemeDefinition(coloring, PresetType.CategoricalAccessibleLight){plotDefault = PlotDefault.Categorical};
			}
		}

		internal static ColorSchemeDefinition CategoricalAccessibleDark
		{
			get
			{
				var coloring = new Coloring(Dxp.Application.Properties.Resources.ColorSchemeCategoricalAccessibleDark, false);
				coloring.AddCategoricalColorRule().SetColors(ColorPalette.CategoricalAccessibleDarkColors);
				return new ColorSchemeDefinition(coloring, PresetType.CategoricalAccessibleDark){plotDefault = PlotDefault.Categorical};
			}
		}

		/// <summary>
		/// The one publicly settable flag. Preset getters set it through object initializers for
		/// schemes built on aggregate expressions.
		/// </summary>
		internal bool RequiresNumericType
		{
			get { return requiresNumericType; }
			set {requiresNumericType = value;}
		}

		internal Coloring ColorScheme
		{
			get { return colorScheme; }
		}
		
		internal string DisplayName
		{
			get { return colorScheme.DisplayName; }
		}
		
		internal RuleMode RuleMode
		{
			get { return colorScheme.RuleMode; }
		}

		/// <summary>
		/// Returns the list instance itself, not a copy, so changes made through it also affect
		/// Draw.
		/// </summary>
		internal List<Color> RuleColors
		{
			get { return ruleColors; }
		}
		
		/// <summary>
		/// Returns the list instance itself, and Draw reads it directly.
		/// </summary>
		internal List<Color> BackgroundColors
		{
			get { return backgroundColors; }
		}

		internal PlotDefault PlotDefault
		{
			get { return plotDefault; }
		}

		internal PresetType SchemePresetType
		{
			get { return presetType; }
		}

		/// <summary>
		/// Each call runs the matching getter, which builds a new scheme. Custom, and any value not
		/// listed, returns null.
		/// </summary>
		internal static ColorSchemeDefinition CreatePresetColorSchemeDefinition(PresetType presetType)
		{
			switch (presetType)
			{
				case PresetType.TopN: return TopN;
				case PresetType.BottomN: return BottomN;
				case PresetType.AboveX: return AboveX;
				case PresetType.BelowX: return BelowX;
				case PresetType.TwoColors: return TwoColors;
				case PresetType.ThreeColors: return ThreeColors;
				case PresetType.PositiveAndNegative: return PositiveAndNegative;
				case PresetType.TwoPointGradient: return TwoPointGradient;
				case PresetType.ThreePointGradient: return ThreePointGradient;
				case PresetType.MinAvgMaxGradient: return MinAvgMaxGradient;
				case PresetType.ExcludeOutliers: return ExcludeOutliers;
				case PresetType.EltenoDefaultCategorical: return EltenoDefaultCategorical;
				case PresetType.EltenoDefaultCategoricalClassic: return EltenoDefaultCategoricalClassic;
				case PresetType.EltenoDefaultContinuous: return EltenoDefaultContinuous;
				case PresetType.EltenoDefaultContinuousClassic: return EltenoDefaultContinuousClassic;
				case PresetType.EltenoHeatMapDefault: return EltenoHeatMapDefault;
				case PresetType.CategoricalBlue: return CategoricalBlue;
				case PresetType.CategoricalGray: return CategoricalGray;
				case PresetType.CategoricalGreen: return CategoricalGreen;
				case PresetType.CategoricalAccessibleLight: return CategoricalAccessibleLight;
				case PresetType.CategoricalAccessibleDark: return CategoricalAccessibleDark;
				default: return null;
			}
		}
		
		/// <summary>
		/// Builds a horizontal gradient brush whose blend holds one stop pair per flat band and one
		/// stop per gradient color. It fills the bounds with that brush and outlines them.
		/// </summary>
		internal void Draw(SfGraphics g, RectangleF bounds)
		{
			var ruleColors = this.RuleColors;
			var backgroundColors = this.BackgroundColors;
			
			// Both lists empty means there are no blend stops to build, so nothing is drawn.
			if (backgroundColors.Count + ruleColors.Count == 0)
			{
				return;
			}

			float ruleColorWidth = 0;
			float backgroundColorWidth = 0;
			// The gradient layout needs at least two background colors, because the background
			// width below divides by one less than their count.
			bool isGradient = this.RuleMode == RuleMode.Gradient && backgroundColors.Count > 1;
			if (isGradient)
			{
				//getting single band colors with widths for each of rule and background colors
				if (backgroundColors.Count > 1)
				{
					if(ruleColors.Count > 0)
					{
						// Each rule band is 0.1 wide when there are up to 7 of them. Above 7 they
						// share 0.7, so 10 rule colors get 0.07 each.
						ruleColorWidth = ruleColors.Count > 7 ? 0.7f / ruleColors.Count : 0.1f;
					}
					// Gradient stops share what the rule bands leave. With 2 rule colors and 3
					// backgrounds: (1 - 0.2) / 2 = 0.4 between stops.
					backgroundColorWidth = (1 - ruleColors.Count * ruleColorWidth) / (backgroundColors.Count - 1);
				}
			}
			else //isSegmented
			{
				//getting single band colors with width for each of rule and background colors
				ruleColorWidth = 1f / (backgroundColors.Count + ruleColors.Count);
			}

			float totalValue = 0;
			var colorPositionPairs = new List<Color>();
			var colorBreakpoints = new List<float>();
			// Rule bands go after the background bands when a top or above rule exists, so the
			// highlight sits at the right, high end. Otherwise they come first, at the left.
			if (HasTopOrAboveRule(this.ColorScheme))
			{
				// Counts background colors so the position stops advancing after the last gradient
				// stop. In the example above, stops fall at 0, 0.4 and 0.8, and the rule bands
				// then fill 0.8–0.9 and 0.9–1.0.
				int counter = 1;
				foreach (var color in backgroundColors)
				{
					if (isGradient)
					{
						//add color and break point
						colorPositionPairs.Add(color);
						colorBreakpoints.Add(totalValue);

						if (counter != backgroundColors.Count)
						{
							totalValue += backgroundColorWidth;
						}
					}
					else
					{
						//add color and break point
						colorPositionPairs.Add(color);
						// Adding the color twice, at the band's start and end positions, gives a
						// flat band. Neighboring bands share a position, so their edge is hard
						// rather than blended.
						colorPositionPairs.Add(color);
						colorBreakpoints.Add(totalValue);

						totalValue += ruleColorWidth;

						colorBreakpoints.Add(totalValue);
					}

					counter++;
				}
				foreach (var color in ruleColors)
				{
					//add color and break point
					colorPositionPairs.Add(color);
					colorPositionPairs.Add(color);
					colorBreakpoints.Add(totalValue);

					totalValue += ruleColorWidth;

					colorBreakpoints.Add(totalValue);
				}
			}
			else
			{
				// Rule bands come first here. In the gradient example, the rule bands fill 0–0.1
				// and 0.1–0.2, then the background stops fall at 0.2, 0.6 and 1.0.
				foreach (var color in ruleColors)
				{
					//add color and break point
					colorPositionPairs.Add(color);
					colorPositionPairs.Add(color);
					colorBreakpoints.Add(totalValue);

					totalValue += ruleColorWidth;

					colorBreakpoints.Add(totalValue);
				}			
				foreach (var color in backgroundColors)
				{
					if (isGradient)
					{
						//add color and break point
						colorPositionPairs.Add(color);
						colorBreakpoints.Add(totalValue);

						// In this branch the position advances after the last stop too. This only
						// changes totalValue, not the stops already added.
						totalValue += backgroundColorWidth;
					}
					else
					{
						//add color and break point
						colorPositionPairs.Add(color);
						colorPositionPairs.Add(color);
						colorBreakpoints.Add(totalValue);

						totalValue += ruleColorWidth;

						colorBreakpoints.Add(totalValue);
					}
				}
			}

			//make sure last one is ending right where it belongs.
			colorBreakpoints[colorBreakpoints.Count - 1] = 1;

			//draw the colors!
			var gradientArea = new Rectangle((int)bounds.X, (int)bounds.Y + 1, (int)bounds.Width - 1, (int)bounds.Height - 2);
			g.SmoothingMode = SfSmoothingMode.AntiAlias;
			// The two Empty colors are placeholders. InterpolationColors supplies the real colors
			// and positions before the fill.
			using (var gradentBrush = new SfLinearGradientBrush(gradientArea, Color.Empty, Color.Empty, SfLinearGradientMode.Horizontal))
			{
				// Whether interpolation is gamma corrected follows a feature toggle.
				gradentBrush.GammaCorrection = FeatureToggles.GammaCorrectColorInterpolation;
				var blend = new SfColorBlend();
				// Colors and Positions are built in step, so the two arrays always have the same
				// length.
				blend.Colors = colorPositionPairs.ToArray();
				blend.Positions = colorBreakpoints.ToArray();
				gradentBrush.InterpolationColors = blend;
				g.FillRectangle(gradentBrush, gradientArea);
			}
			using (var pen = new SfPen(Color.FromKnownColor(KnownColor.ActiveBorder)))
			{
				g.DrawRectangle(pen, gradientArea); 
			}
		}

		/// <summary>
		/// Only schemes with one or two rules can qualify. PositiveAndNegative has five rules, so
		/// it returns false even though it has a Greater threshold.
		/// </summary>
		private static bool HasTopOrAboveRule(Coloring coloring)
		{
			if (coloring.Count == 1)
			{
				return IsTopOrAboveRule(coloring[0]);
			}

			return coloring.Count == 2 && (IsTopOrAboveRule(coloring[0]) || IsTopOrAboveRule(coloring[1]));
		}

		/// <summary>
		/// Counts as top or above a non-bottom top/bottom rule, or a threshold using Greater or
		/// GreaterOrEqual. Every other rule type returns false.
		/// </summary>
		private static bool IsTopOrAboveRule(ColorRule rule)
		{
			if (rule is TopBottomColorRule)
			{
				return !((TopBottomColorRule)rule).IsBottom;
			}
			if (rule is ThresholdColorRule)
			{
				var thresholdColorRule = (ThresholdColorRule)rule;
				return thresholdColorRule.ComparisonOperator == RuleComparisonOperator.Greater ||
				       thresholdColorRule.ComparisonOperator == RuleComparisonOperator.GreaterOrEqual;
			}
			return false;
		}

		/// <summary>
		/// Only rules that are ConditionalColorRule add a color. Other rules in the scheme add
		/// nothing here.
		/// </summary>
		private List<Color> GetRuleColors()
		{
			var ruleColors = new List<Color>();
			if (colorScheme != null)
			{
				foreach (var colorRule in colorScheme)
				{
					var conditionalColorRule = colorRule as ConditionalColorRule;
					if (conditionalColorRule != null)
					{
						ruleColors.Add(conditionalColorRule.Color);
					}
				}
			}
			return ruleColors;
		}

		/// <summary>
		/// The parameter is the number of rule colors, not a list.
		/// </summary>
		private void SetBackgroundColors(int ruleColors)
		{
			if (RuleMode == RuleMode.Gradient || RuleMode == RuleMode.Segment)
			{
				//get the breakpoints, use the rulecolors to get the right final breakpoints.
				int maxBackgroundColor = RuleMode == RuleMode.Gradient ? Colors : Colors - ruleColors;
				var colorRule = colorScheme.GetContinuousColorRule();
				if (colorRule != null)
				{
					foreach (var breakpoint in colorRule.Breakpoints)
					{
						// Returns as soon as the cap is reached, so later breakpoints are dropped
						// and the empty-list fallback at the end is not reached.
						if (backgroundColors.Count >= maxBackgroundColor) return;
						backgroundColors.Add(breakpoint.Color);
					}
				}
			}
			else if (RuleMode == RuleMode.Categorical)
			{
				// Categorical schemes share the same 10-swatch cap with the rule colors, as in
				// Segment mode.
				int maxBackgroundColor = Colors - ruleColors;
				var colorRule = colorScheme.GetCategoricalColorRule();
				if (colorRule != null)
				{
					foreach (var color in colorRule.SafeGetStableColors())
					{
						if (backgroundColors.Count >= maxBackgroundColor) return;
						backgroundColors.Add(color);
					}
				}
			}

			// Reached when the loops finish without hitting the cap. If they added nothing, for
			// other rule modes or when no matching rule exists, the scheme's DefaultColor becomes
			// the single swatch.
			if (backgroundColors.Count == 0)
			{
				backgroundColors.Add(colorScheme.DefaultColor);
			}
		}
	}
}
