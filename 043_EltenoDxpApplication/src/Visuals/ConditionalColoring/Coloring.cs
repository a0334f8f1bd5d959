using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Represents a coloring, that is a color scheme: the ordered color rules of a color axis or of
	/// a table column, the color used where no rule applies (<see cref="DefaultColor"/>) and the
	/// color of empty values (<see cref="EmptyColor"/>). The rules are evaluated in order; the
	/// first rule that matches a value colors it. Conditional rules (threshold, top/bottom, range,
	/// string and expression rules) are the foreground rules, and at most one categorical or
	/// continuous rule is the background rule that colors the remaining values.
	/// </summary>
	[Serializable]
	[ApiVersion("3.1.0")]
	[PersistenceVersion(9, 0)]
	public sealed class Coloring : DocumentNode, IRuleCollection, IEnumerable<ColorRule>, ILibraryXmlSerializable
	{
		/// <summary>
		/// The column that rule expressions refer to as the colored value, written [Axis.Color].
		/// </summary>
		internal static readonly PlaceHolderColumn ColoringPlaceHolderColumn = new PlaceHolderColumn("Color");

		private readonly UndoableProperty<string> displayName;
		private readonly UndoableProperty<Color> defaultColor;
		private readonly UndoableProperty<Color> emptyColor;
		private readonly UndoableProperty<bool> evaluatePerColumn;
		private readonly UndoableProperty<bool> evaluatePerTrellis;
		private readonly UndoableProperty<bool> setColorOnText;
		private readonly UndoableProperty<bool> includeColorColumnInPlotView;
		private readonly UndoableProperty<ColorByOtherExpression> colorByOther;
		private readonly UndoableList<ColorRule> rules;

		/// <summary>
		/// Creates an unnamed coloring without rules, with the default colors of the palette.
		/// </summary>
		internal Coloring()
			: this(string.Empty, false)
		{
		}

		/// <summary>
		/// Creates an unnamed coloring without rules, with the given default and empty colors.
		/// </summary>
		internal Coloring(Color defaultColor, Color emptyColor)
			: this(string.Empty, false)
		{
			this.defaultColor.Value = defaultColor;
			this.emptyColor.Value = emptyColor;
		}

		/// <summary>
		/// Creates a coloring without rules. When <paramref name="supportsColorByOther"/> is true, the
		/// coloring holds a color-by-other expression that can color by another column than the
		/// one colored.
		/// </summary>
		internal Coloring(string displayName, bool supportsColorByOther)
		{
			CreateProperty(PropertyNames.DisplayName, out this.displayName, displayName ?? string.Empty);
			CreateProperty(PropertyNames.DefaultColor, out this.defaultColor, ColorPalette.DefaultColor);
			CreateProperty(PropertyNames.EmptyColor, out this.emptyColor, ColorPalette.DefaultEmptyColor);
			CreateProperty(PropertyNames.EvaluatePerColumn, out this.evaluatePerColumn, false);
			CreateProperty(PropertyNames.EvaluatePerTrellis, out this.evaluatePerTrellis, false);
			CreateProperty(PropertyNames.SetColorOnText, out this.setColorOnText, false);
			CreateProperty(PropertyNames.IncludeColorColumnInPlotView, out this.includeColorColumnInPlotView, false);
			CreateProperty(PropertyNames.ColorByOther, out this.colorByOther, supportsColorByOther ? new ColorByOtherExpression() : null);
			CreateProperty(PropertyNames.Items, out this.rules);
			InitRuntimeProperties();
		}

		/// <summary>
		/// Reads a coloring written by <see cref="ILibraryXmlSerializable.Serialize"/>: its name,
		/// colors, evaluation settings and rules.
		/// </summary>
		private Coloring(LibraryXmlDeserializationNode node)
			: this(node.DeserializeString("DisplayName"), false)
		{
			this.defaultColor.Value = node.DeserializeColor("DefaultColor");
			this.emptyColor.Value = node.DeserializeColor("EmptyColor");
			this.evaluatePerColumn.Value = node.DeserializeBool("EvaluatePerColumn");
			this.evaluatePerTrellis.Value = node.DeserializeBool("EvaluatePerTrellis");
			// Read once into a list: AddRange goes through the rules twice, and the container makes new ones each time.
			this.rules.AddRange(new List<ColorRule>(node.DeserializeContainer<ColorRule>("Rules", ColorRule.Create)));
		}

		private Coloring(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.DisplayName, out this.displayName);
			DeserializeProperty(info, context, PropertyNames.DefaultColor, out this.defaultColor);
			DeserializeProperty(info, context, PropertyNames.EmptyColor, out this.emptyColor);
			DeserializeProperty(info, context, PropertyNames.EvaluatePerColumn, out this.evaluatePerColumn);
			DeserializeProperty(info, context, PropertyNames.EvaluatePerTrellis, out this.evaluatePerTrellis);
			DeserializeProperty(info, context, PropertyNames.SetColorOnText, out this.setColorOnText);
			DeserializeProperty(info, context, PropertyNames.IncludeColorColumnInPlotView, out this.includeColorColumnInPlotView);
			DeserializeProperty(info, context, PropertyNames.ColorByOther, out this.colorByOther);
			DeserializeProperty(info, context, PropertyNames.Items, out this.rules);
			InitRuntimeProperties();
		}

		#region Properties

		/// <summary>
		/// Gets or sets the name of this coloring, as shown in lists of color schemes.
		/// </summary>
		[ApiVersion("3.1.0")]
		public string DisplayName
		{
			get { return this.displayName.Value; }
			set { this.displayName.Value = value; }
		}

		/// <summary>
		/// Gets or sets the color of values that no rule colors.
		/// </summary>
		[ApiVersion("3.1.0")]
		public Color DefaultColor
		{
			get { return this.defaultColor.Value; }
			set { this.defaultColor.Value = value; }
		}

		/// <summary>
		/// Gets or sets the color of empty values.
		/// </summary>
		[ApiVersion("3.1.0")]
		public Color EmptyColor
		{
			get { return this.emptyColor.Value; }
			set { this.emptyColor.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether the rules are evaluated for each column on its own (in tables)
		/// rather than over all colored columns together.
		/// </summary>
		[ApiVersion("3.1.0")]
		public bool EvaluatePerColumn
		{
			get { return this.evaluatePerColumn.Value; }
			set { this.evaluatePerColumn.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether the rules are evaluated for each trellis panel on its own rather
		/// than over all panels together.
		/// </summary>
		[ApiVersion("3.1.0")]
		public bool EvaluatePerTrellis
		{
			get { return this.evaluatePerTrellis.Value; }
			set { this.evaluatePerTrellis.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether this coloring colors the text of table cells instead of their
		/// background.
		/// </summary>
		public bool SetColorOnText
		{
			get { return this.setColorOnText.Value; }
			set { this.setColorOnText.Value = value; }
		}

		/// <summary>
		/// Gets whether the colored column must be part of the plot view, which a visualization
		/// asks for while a rule needs the colored values themselves.
		/// </summary>
		internal bool IncludeColorColumnInPlotView
		{
			get { return this.includeColorColumnInPlotView.Value; }
		}

		/// <summary>
		/// Gets the expression that colors by another column than the colored one; null where this
		/// coloring does not support it.
		/// </summary>
		public ColorByOtherExpression ColorByOther
		{
			get { return this.colorByOther.Value; }
		}

		/// <summary>
		/// Gets whether the color-by-other expression is enabled and has an expression.
		/// </summary>
		internal bool HasColorByOtherExpression
		{
			get { return this.ColorByOther != null && this.ColorByOther.HasExpression; }
		}

		/// <summary>
		/// Gets the number of rules.
		/// </summary>
		[ApiVersion("3.1.0")]
		public int Count
		{
			get { return this.rules.Count; }
		}

		/// <summary>
		/// Gets the rule at <paramref name="index"/>.
		/// </summary>
		[ApiVersion("3.1.0")]
		public ColorRule this[int index]
		{
			get { return this.rules[index]; }
		}

		/// <summary>
		/// Gets the id of this coloring.
		/// </summary>
		internal Guid Id
		{
			get { return DocumentNodeId; }
		}

		/// <summary>
		/// Gets how the background of the values is colored: by category, by a gradient or by
		/// segments of a continuous rule, or else with the fixed default color.
		/// </summary>
		internal RuleMode RuleMode
		{
			get
			{
				if (GetCategoricalColorRule() != null)
				{
					return RuleMode.Categorical;
				}

				ContinuousColorRule continuous = GetContinuousColorRule();
				if (continuous != null)
				{
					return continuous.IntervalMode == IntervalMode.Segments ? RuleMode.Segment : RuleMode.Gradient;
				}

				return RuleMode.Fixed;
			}
		}

		/// <summary>
		/// Gets whether the background is colored by a continuous rule.
		/// </summary>
		internal bool HasContinuousRuleMode
		{
			get { return this.RuleMode == RuleMode.Gradient || this.RuleMode == RuleMode.Segment; }
		}

		/// <summary>
		/// Gets the kind of values that the rules color: that of the color-by-other expression or
		/// of the table columns this coloring is mapped to, or else that of the color axis.
		/// </summary>
		internal ColorRuleType RuleType
		{
			get
			{
				ColoringCollection collection = Context.GetAncestor<ColoringCollection>();
				if (collection != null)
				{
					return collection.GetColorRuleType(this);
				}

				if (this.HasColorByOtherExpression && TryConvertDataTypeToColorRuleCategory(this.ColorByOther.DataType, out ColorRuleType byOther))
				{
					return byOther;
				}

				Axis axis = Context.GetAncestor<Axis>();
				return axis != null ? axis.RuleType : ColorRuleType.None;
			}
		}

		/// <summary>
		/// Gets whether this coloring equals one of the predefined color schemes of its type, so
		/// that replacing it loses nothing the user made.
		/// </summary>
		internal bool IsDefaultScheme
		{
			get
			{
				if (this.rules.OfType<ConditionalColorRule>().Any())
				{
					return false;
				}

				CategoricalColorRule categorical = GetCategoricalColorRule();
				if (categorical != null)
				{
					return this.Count == 1 && !categorical.HasUserSetColors;
				}

				return this.Count <= 1;
			}
		}

		/// <summary>
		/// Fires when the rules or anything that changes how they color changes.
		/// </summary>
		internal Trigger AppearanceTrigger
		{
			get
			{
				return Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(this, PropertyNames.Items, PropertyNames.DefaultColor, PropertyNames.EmptyColor, PropertyNames.SetColorOnText),
					ColorRule.CreateAppearanceSubTreeTrigger(this),
					ConditionalColorRule.CreateAppearanceSubTreeTrigger(this),
					ContinuousColorRule.CreateAppearanceSubTreeTrigger(this),
					CategoricalColorRule.CreateAppearanceSubTreeTrigger(this));
			}
		}

		/// <summary>
		/// Fires when anything that the color settings page shows changes, the evaluation settings
		/// included.
		/// </summary>
		internal Trigger PropertyPageAppearanceTrigger
		{
			get
			{
				return Trigger.CreateCompositeTrigger(
					this.AppearanceTrigger,
					Trigger.CreatePropertyTrigger(this, PropertyNames.DisplayName, PropertyNames.EvaluatePerColumn, PropertyNames.EvaluatePerTrellis, PropertyNames.ColorByOther));
			}
		}

		/// <summary>
		/// Fires when anything that the rule results are computed from changes.
		/// </summary>
		private Trigger CalculationTrigger
		{
			get
			{
				return Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(this, PropertyNames.Items, PropertyNames.EvaluatePerColumn, PropertyNames.EvaluatePerTrellis, PropertyNames.ColorByOther),
					ConditionalColorRule.CreateCalculationSubTreeTrigger(this),
					ContinuousColorRule.CreateCalculationSubTreeTrigger(this));
			}
		}

		#endregion

		#region Creation

		/// <summary>
		/// Creates the coloring that a color axis uses by default for categorical values: one
		/// categorical rule over the default palette.
		/// </summary>
		internal static Coloring CreateCategoricalDefaultColoring()
		{
			var coloring = new Coloring();
			coloring.AddCategoricalColorRule();
			return coloring;
		}

		/// <summary>
		/// Creates the coloring that a color axis uses by default for continuous values: one
		/// gradient from the minimum to the maximum value.
		/// </summary>
		internal static Coloring CreateContinuousDefaultColoring()
		{
			var coloring = new Coloring();
			coloring.AddDefaultContinuousColorRule();
			return coloring;
		}

		/// <summary>
		/// Creates the coloring that a color scheme in the library holds.
		/// </summary>
		internal static Coloring Create(LibraryEntry entry, InternalLibraryManager libraryManager)
		{
			Robustness.ValidateArgumentNotNull("entry", entry);
			Robustness.ValidateArgumentNotNull("libraryManager", libraryManager);

			var coloring = new Coloring();
			// LoadContent copies the scheme to a temporary file, which is deleted whether reading
			// succeeds or throws.
			string temporaryFile = null;
			try
			{
				temporaryFile = libraryManager.LoadContent(entry);
				using (var stream = File.OpenRead(temporaryFile))
				{
					coloring.LoadScheme(stream);
				}
			}
			finally
			{
				InternalIOUtilities.TryDeleteFile(temporaryFile);
			}

			if (string.IsNullOrEmpty(coloring.DisplayName))
			{
				coloring.DisplayName = entry.Title;
			}

			return coloring;
		}

		/// <summary>
		/// Creates a copy of this coloring, its rules and its color-by-other support.
		/// </summary>
		internal Coloring Copy()
		{
			var copy = new Coloring(this.DisplayName, this.ColorByOther != null);
			copy.Apply(this);
			if (this.ColorByOther != null)
			{
				copy.ColorByOther.Expression = this.ColorByOther.Expression;
				copy.ColorByOther.Enabled = this.ColorByOther.Enabled;
			}

			return copy;
		}

		/// <summary>
		/// Creates the copy of this coloring that is saved as a color scheme named <paramref name="title"/>.
		/// </summary>
		internal Coloring GetExportableColoring(string title)
		{
			Coloring copy = Copy();
			copy.DisplayName = title;
			return copy;
		}

		/// <summary>
		/// True when a scheme of <paramref name="ruleMode"/> can color values of <paramref name="ruleType"/>:
		/// gradients and segments need values that can be ordered on a scale.
		/// </summary>
		internal static bool SupportsRuleMode(RuleMode ruleMode, ColorRuleType ruleType)
		{
			switch (ruleMode)
			{
				case RuleMode.Gradient:
				case RuleMode.Segment:
					return ruleType == ColorRuleType.Numeric || ruleType == ColorRuleType.Date || ruleType == ColorRuleType.DateTime
						|| ruleType == ColorRuleType.Time || ruleType == ColorRuleType.TimeSpan;
				default:
					return true;
			}
		}

		/// <summary>
		/// Lets this coloring color by another column than the colored one.
		/// </summary>
		internal void SupportColorByOther()
		{
			if (this.colorByOther.Value == null)
			{
				this.colorByOther.Value = new ColorByOtherExpression();
			}
		}

		#endregion

		#region Rules

		/// <summary>
		/// Adds a copy-free <paramref name="rule"/> as the last rule.
		/// </summary>
		[ApiVersion("3.1.0")]
		public void Add(ColorRule rule)
		{
			Robustness.ValidateArgumentNotNull("rule", rule);
			this.rules.Add(rule);
		}

		/// <summary>
		/// Removes <paramref name="rule"/>; false when it is not a rule of this coloring.
		/// </summary>
		[ApiVersion("3.1.0")]
		public bool Remove(ColorRule rule)
		{
			return this.rules.Remove(rule);
		}

		/// <summary>
		/// Removes all rules.
		/// </summary>
		[ApiVersion("3.1.0")]
		public void Clear()
		{
			this.rules.Clear();
		}

		/// <summary>
		/// Gets the index of <paramref name="rule"/>, -1 when it is not a rule of this coloring.
		/// </summary>
		[ApiVersion("3.1.0")]
		public int IndexOf(ColorRule rule)
		{
			return this.rules.IndexOf(rule);
		}

		/// <summary>
		/// Moves the rule at <paramref name="fromIndex"/> to <paramref name="toIndex"/>.
		/// </summary>
		[ApiVersion("3.1.0")]
		public void Move(int fromIndex, int toIndex)
		{
			this.rules.Move(fromIndex, toIndex);
		}

		/// <summary>
		/// Adds a categorical rule over the default palette.
		/// </summary>
		[ApiVersion("3.1.0")]
		public CategoricalColorRule AddCategoricalColorRule()
		{
			var rule = new CategoricalColorRule();
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a continuous rule with the given breakpoints, in order.
		/// </summary>
		[ApiVersion("3.1.0")]
		public ContinuousColorRule AddContinuousColorRule(params KeyValuePair<ConditionValue, Color>[] breakpoints)
		{
			var rule = new ContinuousColorRule();
			foreach (var breakpoint in breakpoints ?? new KeyValuePair<ConditionValue, Color>[0])
			{
				rule.Breakpoints.Add(breakpoint.Key, breakpoint.Value);
			}

			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a continuous rule that runs from the minimum to the maximum value over the default
		/// continuous colors.
		/// </summary>
		internal ContinuousColorRule AddDefaultContinuousColorRule()
		{
			return AddContinuousColorRule(
				new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, ColorPalette.DefaultContinousColorRange.Item1),
				new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, ColorPalette.DefaultContinousColorRange.Item2));
		}

		/// <summary>
		/// Adds a rule that colors the values that compare with <paramref name="value"/> as
		/// <paramref name="comparisonOperator"/> says.
		/// </summary>
		[ApiVersion("3.1.0")]
		public ThresholdColorRule AddThresholdColorRule(RuleComparisonOperator comparisonOperator, ConditionValue value, Color color)
		{
			var rule = new ThresholdColorRule(comparisonOperator, value, color);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a rule that colors the <paramref name="rank"/> highest values.
		/// </summary>
		[ApiVersion("3.1.0")]
		public TopBottomColorRule AddTopNRule(ConditionValue rank, Color color)
		{
			var rule = new TopBottomColorRule(false, rank, color);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a rule that colors the <paramref name="rank"/> lowest values.
		/// </summary>
		[ApiVersion("3.1.0")]
		public TopBottomColorRule AddBottomNRule(ConditionValue rank, Color color)
		{
			var rule = new TopBottomColorRule(true, rank, color);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a rule that colors the values for which the boolean <paramref name="expression"/>
		/// holds.
		/// </summary>
		[ApiVersion("3.1.0")]
		public ExpressionColorRule AddExpressionRule(string expression, Color color)
		{
			var rule = new ExpressionColorRule(expression, color);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Gets the categorical rule, null when there is none.
		/// </summary>
		internal CategoricalColorRule GetCategoricalColorRule()
		{
			return this.rules.OfType<CategoricalColorRule>().FirstOrDefault();
		}

		/// <summary>
		/// Gets the continuous rule, null when there is none.
		/// </summary>
		internal ContinuousColorRule GetContinuousColorRule()
		{
			return this.rules.OfType<ContinuousColorRule>().FirstOrDefault();
		}

		/// <summary>
		/// Removes the categorical and continuous rules, keeping the conditional rules.
		/// </summary>
		internal void RemoveAllBackgroundRules()
		{
			foreach (ColorRule rule in this.rules.Where(r => r is CategoricalColorRule || r is ContinuousColorRule).ToList())
			{
				this.rules.Remove(rule);
			}
		}

		/// <summary>
		/// Lets <paramref name="host"/> give this coloring the background rule of
		/// <paramref name="ruleMode"/>.
		/// </summary>
		internal void ResetBackgroundColoring(IColoringHost host, RuleMode ruleMode)
		{
			Robustness.ValidateArgumentNotNull("host", host);
			host.ResetBackgroundColoring(this, ruleMode);
		}

		/// <summary>
		/// Gets the color of <paramref name="key"/>: that of the categorical rule, or else the
		/// default color.
		/// </summary>
		internal Color GetColorForCategory(CategoryKey key)
		{
			CategoricalColorRule categorical = GetCategoricalColorRule();
			return categorical != null ? categorical[key] : this.DefaultColor;
		}

		/// <summary>
		/// Gets the legend entries of all rules for the values under <paramref name="key"/>, rule
		/// by rule. A rule's index in the plot view is its position plus one.
		/// </summary>
		internal IEnumerable<ColorLegendEntry> GetLegendColors(RuleResultKey key)
		{
			for (int i = 0; i < this.rules.Count; i++)
			{
				foreach (ColorLegendEntry entry in this.rules[i].GetLegendColors(key, false, i + 1, false))
				{
					yield return entry;
				}
			}
		}

		#endregion

		#region Schemes

		/// <summary>
		/// Makes this coloring a copy of <paramref name="source"/>: its name, colors, evaluation
		/// settings and copies of its rules.
		/// </summary>
		internal void Apply(Coloring source)
		{
			Robustness.ValidateArgumentNotNull("source", source);
			if (ReferenceEquals(source, this))
			{
				return;
			}

			this.Clear();
			this.DisplayName = source.DisplayName;
			this.DefaultColor = source.DefaultColor;
			this.EmptyColor = source.EmptyColor;
			this.EvaluatePerColumn = source.EvaluatePerColumn;
			this.EvaluatePerTrellis = source.EvaluatePerTrellis;
			this.SetColorOnText = source.SetColorOnText;
			foreach (ColorRule rule in source)
			{
				Add(rule.Copy());
			}
		}

		/// <summary>
		/// Gives this coloring the rules and colors of <paramref name="scheme"/>. When
		/// <paramref name="applyCategoricalAsPalette"/> is true, a categorical rule of the scheme
		/// passes on only its palette, not the colors it fixed for particular values.
		/// </summary>
		internal void SetColoring(Coloring scheme, bool applyCategoricalAsPalette)
		{
			Robustness.ValidateArgumentNotNull("scheme", scheme);
			if (ReferenceEquals(scheme, this))
			{
				return;
			}

			this.Clear();
			this.DisplayName = scheme.DisplayName;
			this.DefaultColor = scheme.DefaultColor;
			this.EmptyColor = scheme.EmptyColor;
			foreach (ColorRule rule in scheme)
			{
				if (applyCategoricalAsPalette && rule is CategoricalColorRule categorical)
				{
					AddCategoricalColorRule().SetColors(categorical.GetPalette());
				}
				else
				{
					Add(rule.Copy());
				}
			}
		}

		/// <summary>
		/// Gives <paramref name="rules"/> the default scheme that the user preferences set for
		/// <paramref name="ruleMode"/>, keeping its conditional rules; false when the preferences
		/// set none (or the mode has no scheme), and then nothing changes.
		/// </summary>
		internal static bool SetDefaultScheme(Coloring rules, RuleMode ruleMode, ColorSchemePreferences colorSchemePreferences)
		{
			Robustness.ValidateArgumentNotNull("rules", rules);
			if (colorSchemePreferences == null)
			{
				return false;
			}

			Coloring scheme;
			switch (ruleMode)
			{
				case RuleMode.Categorical:
					scheme = colorSchemePreferences.HasDefaultCategoricalScheme ? colorSchemePreferences.DefaultCategoricalColorScheme : null;
					break;
				case RuleMode.Gradient:
				case RuleMode.Segment:
					scheme = colorSchemePreferences.HasDefaultContinuousScheme ? colorSchemePreferences.DefaultContinuousColorScheme : null;
					break;
				default:
					scheme = null;
					break;
			}

			if (scheme == null)
			{
				return false;
			}

			rules.RemoveAllBackgroundRules();
			foreach (ColorRule rule in scheme)
			{
				rules.Add(rule.Copy());
			}

			return true;
		}

		/// <summary>
		/// Pairs each category that has a coloring in <paramref name="colorings"/> with that
		/// coloring and the key of its rule results.
		/// </summary>
		internal static List<Pair<Coloring, RuleResultKey>> GenerateColoringKeyPairs(IEnumerable<CategoryKey> categories, ColoringCollection colorings)
		{
			var result = new List<Pair<Coloring, RuleResultKey>>();
			if (categories == null || colorings == null)
			{
				return result;
			}

			foreach (CategoryKey category in categories)
			{
				Coloring coloring = colorings.GetColoringForCategory(category);
				if (coloring != null)
				{
					result.Add(new Pair<Coloring, RuleResultKey>(coloring, new RuleResultKey(category)));
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the kind of rules that color values of <paramref name="dataType"/>; false for no
		/// data type or one that no rule colors.
		/// </summary>
		internal static bool TryConvertDataTypeToColorRuleCategory(DataType dataType, out ColorRuleType ruleType)
		{
			ruleType = Axis.RuleTypeFromDataType(dataType);
			return ruleType != ColorRuleType.None && ruleType != ColorRuleType.Multiple;
		}

		/// <summary>
		/// Replaces this coloring with the color scheme read from <paramref name="stream"/>.
		/// </summary>
		[ApiVersion("3.1.0")]
		public void LoadScheme(Stream stream)
		{
			Robustness.ValidateArgumentNotNull("stream", stream);
			Coloring scheme = LibraryXmlDeserializer.Deserialize<Coloring>(stream);
			this.Apply(scheme);
		}

		/// <summary>
		/// Writes this coloring as a color scheme to <paramref name="stream"/>.
		/// </summary>
		[ApiVersion("3.1.0")]
		public void SaveAs(Stream stream)
		{
			Robustness.ValidateArgumentNotNull("stream", stream);
			LibraryXmlSerializer.Serialize(this, stream);
		}

		string ILibraryXmlSerializable.TypeName
		{
			get { return "Coloring"; }
		}

		void ILibraryXmlSerializable.Serialize(LibraryXmlSerializationElement nodeToSerializeTo)
		{
			nodeToSerializeTo.Add("DisplayName", this.DisplayName ?? string.Empty);
			nodeToSerializeTo.Add("DefaultColor", this.DefaultColor);
			nodeToSerializeTo.Add("EmptyColor", this.EmptyColor);
			nodeToSerializeTo.Add("EvaluatePerColumn", this.EvaluatePerColumn);
			nodeToSerializeTo.Add("EvaluatePerTrellis", this.EvaluatePerTrellis);
			LibraryXmlSerializationElement container = nodeToSerializeTo.AddContainerChild("Rules");
			foreach (ColorRule rule in this.rules)
			{
				container.AddChild(rule);
			}
		}

		#endregion

		#region Evaluation

		/// <summary>
		/// Adds the rule definitions of all rules to <paramref name="configurationBuilder"/>, in
		/// rule order, evaluated per column and per trellis panel as this coloring says.
		/// </summary>
		internal void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, RuleDefinitionContextBuilder contextBuilder, Trellis trellis = null, ColorAxis colorAxis = null)
		{
			contextBuilder.EvaluatePerColumn = this.EvaluatePerColumn;
			contextBuilder.EvaluatePerTrellis = this.EvaluatePerTrellis && trellis != null && trellis.IsTrellising;
			RuleDefinitionContext context = contextBuilder.Build();
			foreach (ColorRule rule in this.rules)
			{
				rule.ConfigureRuleDefinitions(configurationBuilder, context, colorAxis);
			}
		}

		/// <summary>
		/// Creates the cursor that colors the values of the measure <paramref name="measureName"/>,
		/// the plot view's column of <paramref name="measureIndex"/>: each row gets the color of the
		/// rule whose index the plot view holds for it, the default color where no rule applies.
		/// Null when the plot view has no such column or rule index.
		/// </summary>
		internal IDataRowCompatibleCursor<ColorInfo> CreateTabularColorCursor(string measureName, int measureIndex, bool isTrellising, int trellisFeatureIndex, DataRowCursorBuilder cursorBuilder)
		{
			if (isTrellising && trellisFeatureIndex < 0)
			{
				return null;
			}

			PlotDataModel plotDataModel = Context.GetService<PlotDataModel>();
			DataView2 view = plotDataModel?.View as DataView2;
			string valueColumnName = this.HasColorByOtherExpression ? ColorByOtherExpression.GetPlotViewColumnName(this, measureIndex) : PlotDataModelNames.GetMeasureColumnNameByIndex(measureIndex);
			if (view == null
				|| !view.TryGetColumn(valueColumnName, out IDataColumn valueColumn)
				|| !view.TryGetColumn(PlotDataModelNames.GetRuleIndexColumnName(valueColumnName), out IDataColumn ruleIndexColumn))
			{
				return null;
			}

			int trellisFeature = isTrellising && this.EvaluatePerTrellis ? trellisFeatureIndex : 0;
			double transparency = Visualization.GetTransparency(this);
			ColorInfo empty = ColorInfo.FromColor(this.EmptyColor);
			var cursors = new List<IDataRowCompatibleCursor<ColorInfo>>
			{
				ColorCursors.CreateFixedColorCursor(ColorInfo.FromColor(this.DefaultColor), cursorBuilder, transparency)
			};

			foreach (ColorRule rule in this.rules)
			{
				if (rule is ContinuousColorRule continuous)
				{
					var key = new RuleResultKey(new CategoryKey(measureName), trellisFeature);
					cursors.Add(continuous.CreateColorCursor(valueColumn, key, empty, cursorBuilder));
				}
				else if (rule is CategoricalColorRule categorical)
				{
					CategoricalColorRule.CategoricalColorMap map = categorical.CreateValueToColorMap();
					cursors.Add(ColorCursors.CreateByValueColorCursor(cursorBuilder.Create(DataColumn.GetImplementationColumn(valueColumn)), valueColumn.Properties.DataType, empty, map.GetColorForValue, cursorBuilder, transparency));
				}
				else if (rule is ConditionalColorRule conditional)
				{
					cursors.Add(ColorCursors.CreateFixedColorCursor(ColorInfo.FromColor(conditional.Color), cursorBuilder, transparency));
				}
				else
				{
					throw new NotImplementedException("Unsupported rule type");
				}
			}

			return ColorCursors.CreateCompositeColorCursor(cursorBuilder.Create<int>(ruleIndexColumn), cursors, empty, cursorBuilder);
		}

		#endregion

		#region IRuleCollection

		Trigger IRuleCollection.AppearanceTrigger => this.AppearanceTrigger;

		bool IRuleCollection.HasContinuousRuleMode => this.HasContinuousRuleMode;

		int IRuleCollection.Count => this.Count;

		ColorRuleType IRuleCollection.RuleType => this.RuleType;

		IRule IRuleCollection.this[int index] => this[index];

		bool IRuleCollection.IsRequestingColorColumn
		{
			set { this.includeColorColumnInPlotView.Value = value; }
		}

		void IRuleCollection.Move(int fromIndex, int toIndex)
		{
			Move(fromIndex, toIndex);
		}

		bool IRuleCollection.Remove(IRule rule)
		{
			return Remove(rule as ColorRule);
		}

		int IRuleCollection.IndexOf(IRule rule)
		{
			return IndexOf(rule as ColorRule);
		}

		IRule IRuleCollection.Add(RuleAttributes attributes, RuleCondition ruleCondition)
		{
			ConditionalColorRule rule;
			switch (ruleCondition)
			{
				case ThresholdRuleCondition _:
					rule = new ThresholdColorRule(ruleCondition, attributes.Color);
					break;
				case TopBottomRuleCondition _:
					rule = new TopBottomColorRule(ruleCondition, attributes.Color);
					break;
				case RangeRuleCondition _:
					rule = new RangeColorRule(ruleCondition, attributes.Color);
					break;
				case StringRuleCondition _:
					rule = new StringColorRule(ruleCondition, attributes.Color);
					break;
				default:
					rule = new ExpressionColorRule(ruleCondition, attributes.Color);
					break;
			}

			// A null or empty display name leaves the name to be generated.
			if (!string.IsNullOrEmpty(attributes.DisplayName))
			{
				rule.ManualDisplayName = attributes.DisplayName;
			}

			Add(rule);
			return rule;
		}

		IRule IRuleCollection.Add(RuleAttributes attributes, RuleCondition ruleCondition, RuleColumn ruleColumn)
		{
			// Color rules always color the colored value, so the rule column is not used.
			return ((IRuleCollection)this).Add(attributes, ruleCondition);
		}

		#endregion

		/// <summary>
		/// Enumerates the rules in order.
		/// </summary>
		public IEnumerator<ColorRule> GetEnumerator()
		{
			return this.rules.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.displayName);
			SerializeProperty(info, context, this.defaultColor);
			SerializeProperty(info, context, this.emptyColor);
			SerializeProperty(info, context, this.evaluatePerColumn);
			SerializeProperty(info, context, this.evaluatePerTrellis);
			SerializeProperty(info, context, this.setColorOnText);
			SerializeProperty(info, context, this.includeColorColumnInPlotView);
			SerializeProperty(info, context, this.colorByOther);
			SerializeProperty(info, context, this.rules);
		}

		protected override object GetService(Type serviceType)
		{
			// The rules ask their collection for the rule type and the placeholder column.
			if (serviceType == typeof(IRuleCollection))
			{
				return this;
			}

			return base.GetService(serviceType);
		}

		private void InitRuntimeProperties()
		{
			base.CreateEventRelay(PropertyNames.CalculationTrigger, delegate { return CalculationTrigger; });
			base.CreateEventRelay(PropertyNames.AppearanceTriggger, delegate { return AppearanceTrigger; });
		}

		/// <summary>
		/// Defines the property names of a coloring.
		/// </summary>
		[ApiVersion("3.1.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			[ApiVersion("3.1.0")]
			public static readonly PropertyName DisplayName = CreatePropertyName("DisplayName");

			[ApiVersion("3.1.0")]
			public static readonly PropertyName DefaultColor = CreatePropertyName("DefaultColor");

			[ApiVersion("3.1.0")]
			public static readonly PropertyName EmptyColor = CreatePropertyName("EmptyColor");

			[ApiVersion("3.1.0")]
			public static readonly PropertyName EvaluatePerColumn = CreatePropertyName("EvaluatePerColumn");

			[ApiVersion("3.1.0")]
			public static readonly PropertyName EvaluatePerTrellis = CreatePropertyName("EvaluatePerTrellis");

			public static readonly PropertyName SetColorOnText = CreatePropertyName("SetColorOnText");

			public static readonly PropertyName ColorByOther = CreatePropertyName("ColorByOther");

			[ApiVersion("3.1.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");

			internal static readonly PropertyName IncludeColorColumnInPlotView = CreatePropertyName("IncludeColorColumnInPlotView");

			internal static readonly PropertyName AppearanceTriggger = CreatePropertyName("AppearanceTrigger");

			internal static readonly PropertyName CalculationTrigger = CreatePropertyName("CalculationTrigger");

			protected PropertyNames()
			{
			}
		}
	}
}
