/*
 * Runs the add/edit rule dialog in the browser. AddRule or EditRule builds a RuleBuilderModel over
 * a rule collection. It then loads the rule type, color, display name and the two value pickers,
 * and enqueues a script that shows the dialog with a JSON bundle. Browser callbacks come back
 * through ApplyActionCore, which drops any callback whose generation differs from the current
 * counter. Accepted callbacks change the name, rule type or color and resend the bundle, or
 * commit. TryGetBundle is the single builder of that bundle and fails until a model exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.PropertiesPopout
{
  /// <summary>
  /// Web control for displaying a color ramp editor.
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal class RuleBuilderWebControl : WebControlBase
  {
    /// <summary>
    /// The start picker holds the value for every rule type; Commit reads the end picker only when
    /// the selected type is Between.
    /// </summary>
    readonly ValuePickerWebControl startValuePicker;
    readonly ValuePickerWebControl endValuePicker;

    Color color;
    IRuleCollection rules;
    int selectedIndex;
    string manualDisplayName;
    RuleBuilderModel model;
    /// <summary>
    /// Counter echoed to the browser in every bundle; it rises on move, delete and a commit that
    /// adds, so callbacks from an older dialog no longer match.
    /// </summary>
    int generation;
    /// <summary>
    /// Set when the dialog is shown, cleared by the close callback or by a commit that adds a rule.
    /// </summary>
    bool dialogIsShown;
    /// <summary>
    /// Set by SetOption only when the index really changes, and reset by the next TryGetBundle, so
    /// it affects a single bundle.
    /// </summary>
    bool changedOption;

    internal RuleBuilderWebControl()
      : base()
    {
      startValuePicker = new ValuePickerWebControl();
      endValuePicker = new ValuePickerWebControl();
      generation = 0;
    }

    protected override bool IsScriptNode
    {
      get
      {
        return true;
      }
    }

    internal bool DialogIsShown
    {
      get { return dialogIsShown; }
    }

    internal int Generation
    {
      get { return generation; }
    }

    internal override void AttachChildren()
    {
      base.AttachChildren();
      this.AddControl(startValuePicker, DockStyle.None);
      this.AddControl(endValuePicker, DockStyle.None);
    }

    /// <summary>
    /// Works on the passed collection rather than the stored one; the generation bump makes pending
    /// dialog callbacks stale.
    /// </summary>
    public void MoveRule(IRuleCollection rules, int index, int moveTo)
    {
      rules.Move(index, moveTo);

      generation++;
    }

    public void DeleteRule(IRuleCollection rules, int index)
    {
      // Removes the element fetched at the index, not the index itself.
      rules.Remove(rules[index]);

      generation++;
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "ExceptionHelper.ThrowIfNull")]
    public void AddRule(IRuleCollection rules)
    {
      // Index 0 is passed for a new rule; addRule true makes the model create the rule rather than
      // look one up.
      AddEditRule(rules, 0, true);
    }

    public void EditRule(IRuleCollection rules, int index)
    {
      AddEditRule(rules, index, false);
    }

    private void AddEditRule(IRuleCollection rules, int index, bool addRule)
    {
      this.rules = rules;
      this.model = new RuleBuilderModel(rules, index, addRule, true, false, false, false, false);

      // The option list is computed here but sent only in the show bundle, never in later update
      // bundles.
      IEnumerable<string> options = model.InitializeRuleTypes();

      this.startValuePicker.Initialize(this.rules, false, model.GetRuleType());
      this.endValuePicker.Initialize(this.rules, false, model.GetRuleType());

      // Editing derives selectedIndex from the condition's concrete type; if no type matches,
      // selectedIndex keeps its value from the previous dialog.
      if (!addRule)
      {
        IRule rule = model.Rule;
        color = rule.Color;
        manualDisplayName = rule.ManualDisplayName;
        RuleCondition condition = rule.RuleCondition;
        RangeRuleCondition rangeCondition = condition as RangeRuleCondition;
        if (rangeCondition != null)
        {
          // Only the Between case fills both pickers, from the range's start and end values.
          selectedIndex = model.GetIndexFor(RuleBuilderModel.RuleType.Between);
          this.UpdatePickers(true);
          startValuePicker.SetContent(rangeCondition.StartValueKeeper, CategoryKey.Empty);
          endValuePicker.SetContent(rangeCondition.EndValueKeeper, CategoryKey.Empty);
        }
        StringRuleCondition stringCondition = condition as StringRuleCondition;
        if (stringCondition != null)
        {
          selectedIndex = model.GetIndexFor(stringCondition.ComparisonOperator);
          this.UpdatePickers(true);
          startValuePicker.SetContent(stringCondition.ValueKeeper, CategoryKey.Empty);
        }
        ThresholdRuleCondition thresholdRuleCondition = condition as ThresholdRuleCondition;
        if (thresholdRuleCondition != null)
        {
          selectedIndex = model.GetIndexFor(thresholdRuleCondition.ComparisonOperator);
          this.UpdatePickers(true);
          startValuePicker.SetContent(thresholdRuleCondition.ValueKeeper, CategoryKey.Empty);
        }
        TopBottomRuleCondition topBottomCondition = condition as TopBottomRuleCondition;
        if (topBottomCondition != null)
        {
          // IsBottom selects the Bottom rule type, otherwise Top.
          selectedIndex = model.GetIndexFor(topBottomCondition.IsBottom ? RuleBuilderModel.RuleType.Bottom : RuleBuilderModel.RuleType.Top);
          this.UpdatePickers(true);
          startValuePicker.SetContent(topBottomCondition.ValueKeeper, CategoryKey.Empty);
        }
        ExpressionRuleCondition expressionCondition = condition as ExpressionRuleCondition;
        if (expressionCondition != null)
        {
          selectedIndex = model.GetIndexFor(RuleBuilderModel.RuleType.Expression);
          this.UpdatePickers(true);
          startValuePicker.SetContent(expressionCondition.ValueKeeper, CategoryKey.Empty);
        }
      }
      else
      {
        // A new rule starts with a palette color the model picks, no manual name and the first
        // rule type.
        color = model.PickUnusedColorFromPalette();
        manualDisplayName = null;
        selectedIndex = 0;
        this.UpdatePickers(true);
      }

      JsonBundle bundle;
      if (!TryGetBundle(out bundle))
      {
        return;
      }

      bundle.Add("options", options);

      dialogIsShown = true;

      EnqueueScript("showColorRuleDialog", sb =>
        sb.AppendFormat("Elteno.Visuals.RuleBuilder.showRuleDialog({0});", bundle.ToJson()));
    }

    protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
    {
      JsonBundle settings = JsonBundle.Deserialize(arguments);
      int generation = settings.GetInt("generation", 0);
      // Example: a dialog opened at generation 3 sends commit after a delete raised the counter to
      // 4; the action is reported as handled but does nothing.
      if (generation != this.generation)
      {
        // Ignore all actions with an old generation
        return true;
      }

      if (StringExtensions.EqualsOrdinal(callbackIdentifier, "close"))
      {
        dialogIsShown = false;
        return true;
      }

      if (StringExtensions.EqualsOrdinal(callbackIdentifier, "setDisplayName"))
      {
        // Whitespace-only input trims to empty and is stored as null, the same as having no manual
        // name.
        string displayName = settings.GetString("displayName", null).Trim();
        manualDisplayName = (!string.IsNullOrEmpty(displayName) ? displayName : null);
        return true;
      }

      if (StringExtensions.EqualsOrdinal(callbackIdentifier, "setOption"))
      {
        int index = settings.GetInt("index", 0);
        SetOption(index);
        return true;
      }

      if (StringExtensions.EqualsOrdinal(callbackIdentifier, "Color"))
      {
        OnColor(arguments);
        return true;
      }

      if (StringExtensions.EqualsOrdinal(callbackIdentifier, "commit"))
      {
        Commit();
        return true;
      }

      // Unknown callback identifiers go to the base class.
      return base.ApplyActionCore(callbackIdentifier, arguments);
    }

    private void OnColor(string arguments)
    {
      JsonBundle settings = JsonBundle.Deserialize(arguments);
      // The browser sends an HTML color string, which ColorTranslator.FromHtml parses; the dialog
      // is then resent so it shows the stored color.
      color = ColorTranslator.FromHtml(settings.GetString("color", null));
      
      this.UpdateDialog();
    }

    private void SetOption(int index)
    {
      // Compared before selectedIndex is overwritten, so selecting the current type again leaves
      // the flag false.
      changedOption = index != selectedIndex;
      selectedIndex = index;
      
      // Pickers are updated with initializing false, unlike the load path in AddEditRule.
      UpdatePickers(false);
      UpdateDialog();
    }

    private void UpdatePickers(bool initializing)
    {
      // Before the first AddRule or EditRule there is no model, so option changes do nothing.
      if (model == null)
      {
        return;
      }
      this.model.OnSelectedIndexChange(startValuePicker, endValuePicker, initializing, this.selectedIndex);
    }

    private void UpdateDialog()
    {
      JsonBundle bundle;
      if (!TryGetBundle(out bundle))
      {
        return;
      }

      EnqueueScript("updateRuleBuilder", sb =>
        sb.AppendFormat("Elteno.Visuals.RuleBuilder.updateRuleDialog({0});", bundle.ToJson()));
    }

    private bool TryGetBundle(out JsonBundle bundle)
    {
      bundle = new JsonBundle();
      if (model == null)
      {
        return false;
      }

      bundle.Add("manualDisplayName", manualDisplayName);
      bundle.Add("controlId",Id);
      bundle.Add("index", selectedIndex);
      bundle.Add("generation", generation);

      RuleBuilderModel.RuleTypeInfo ruleTypeValue = this.model.GetRuleInfo(selectedIndex);
      // Example: switching from option 0 to the Expression option sets changedOption, so that
      // bundle shows the value box; any later bundle for the same option sends false.
      bool showValueBox = changedOption && (ruleTypeValue.RuleType == RuleBuilderModel.RuleType.Expression);
      changedOption = false;

      bundle.Add("startValuePickerSettings", startValuePicker.GetBundle(showValueBox));
      bundle.Add("endValuePickerSettings", endValuePicker.GetBundle(false));
      bundle.Add("Add", model.AddRule);

      // Color is sent only when the model is used for coloring.
      if (model.UseForColor)
      {
        bundle.Add("color", Elteno.Dxp.Web.Utilities.ColorTranslator.ConvertToJavaScriptColor(color));
      }

	    return true;
    }

    private void Commit()
    {
      if (model == null)
      {
        return;
      }

      string exceptionMessage;
      string endExceptionMessage = null;
      ConditionValue endValue = ConditionValue.Empty;
      
      // Defaults to true so rule types other than Between depend only on the start value.
      var endEval = true;

      Elteno.Dxp.Data.Formatters.IDataFormatter formatter;
      // The model gives the formatter and the date-time flag that the pickers use to parse their
      // text.
      var isDateTime = model.GetFormattingInfo(this.selectedIndex, out formatter);
      ConditionValue value;
      var valid = this.startValuePicker.GetValue(isDateTime, formatter, out value, out exceptionMessage);
      // The validation result is stored on the picker, so a resent bundle can flag the bad value.
      this.startValuePicker.ExternalEval = valid;

      if (model.GetRuleInfo(selectedIndex).RuleType == RuleBuilderModel.RuleType.Between)
      {
        endEval = this.endValuePicker.GetValue(isDateTime, formatter, out endValue, out endExceptionMessage);
        this.endValuePicker.ExternalEval = endEval;
      }

      if (valid && endEval)
      {
        bool addedNew = model.CommitChanges(this.selectedIndex, this.color, null, 0, false, manualDisplayName, false, value, 
          exceptionMessage, endValue, endExceptionMessage);
        // When CommitChanges returns false, nothing is enqueued and the generation stays the same.
        if (addedNew)
        {
          generation++;
          dialogIsShown = false;

          EnqueueScript("closeRuleDialog", sb => sb.Append("Elteno.Visuals.RuleBuilder.closeRuleDialog();"));
        }
        return;
      }

      // Invalid input leaves the model untouched and resends the dialog with the pickers'
      // validation state.
      UpdateDialog();
    }
  }
}
