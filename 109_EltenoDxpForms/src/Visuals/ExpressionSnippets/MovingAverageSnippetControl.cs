/*
 * Edits a moving-average axis expression with a window-size spinner and an incomplete-values
 * checkbox, alongside an axis-name combo box, a hide-empty-values button and a button that opens
 * the filter rules property page. Invalidate has to run first: it stores the callback, matches the
 * expression against the model's pattern and loads the matched values into the controls. Each edit
 * handler writes its value into the shared match, rebuilds the expression with CreateExpression
 * and passes it, wrapped as a continuous axis expression, to the stored callback.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Snippets;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets {
  /// <summary>
  /// Control for Moving Average Snippet control
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal partial class MovingAverageSnippetControl : UserControl, IExpressionSnippetControl {
    private readonly MovingAverage model;
    private readonly Action<string, DocumentNode> showPropertyPageCallback;
    /// <summary>
    /// Replaced on every Invalidate call, before the match test, so edits go to the most recent
    /// caller.
    /// </summary>
    private Action<AxisExpressionParsed> setExpressionCallback;
    /// <summary>
    /// Holds the pattern slots "WindowSize" and "IncompleteValue"; the handlers change it in place
    /// and rebuild the expression from it.
    /// </summary>
    private ExpressionPatternMatch match;
    /// <summary>
    /// Filled by TryGetFilterRules and handed to the property page when the rules button is
    /// clicked.
    /// </summary>
    private FilterRuleCollection filterRules;

    /// <summary>
    /// Initializes a new instance of the <see cref="MovingAverageSnippetControl"/> class.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <param name="showPropertyPageCallback">Callback for showing a property page.</param>
    public MovingAverageSnippetControl(MovingAverage model, Action<string, DocumentNode> showPropertyPageCallback) : this() {
      this.model = model;
      this.showPropertyPageCallback = showPropertyPageCallback;
    }

    // For internal use only.
    private MovingAverageSnippetControl() {
      InitializeComponent();
      // NumericUpDown's default maximum is 100, and assigning a larger Value throws, so the bound
      // is raised to let any int window size from an expression be shown.
      windowSizeNumericUpDown.Maximum = int.MaxValue;
    }

    /// <inheritdoc />
    public Control Instance { get { return this; } }

    /// <inheritdoc />
    public string TypeId { get { return model.TypeId; } }

    /// <inheritdoc />
    public void Invalidate(Visualization visualization, IExpressionAdapter adapter, AxisExpressionParsed expression, Action<AxisExpressionParsed> callback) {
      setExpressionCallback = callback;
      // When the expression does not fit this snippet, the control and match are left as they
      // were, so handlers fire against the last matched expression.
      ExpressionPatternMatch newMatch;
      if (!model.TryMatch(expression, out newMatch))
        return;
      match = newMatch;
      // The rules button is enabled only when the visualization yields filter rules.
      showHideRulePropertiesButton.Enabled = visualization.TryGetFilterRules(out filterRules);
      axisNameComboBox.Invalidate(visualization, adapter, match, callback);
      hideEmptyValuesButton.Invalidate(visualization, adapter);
      int windowSize;
      // If WindowSize is not an int constant, the spinner keeps its previous value.
      if (match.TryGetConstant<int>("WindowSize", out windowSize)) {
        // Detaching the handler keeps this load from counting as an edit, which would rebuild the
        // expression and send it back through the callback during a refresh.
        windowSizeNumericUpDown.ValueChanged -= WindowSizeNumericUpDownValueChanged;
        windowSizeNumericUpDown.Value = windowSize;
        windowSizeNumericUpDown.ValueChanged += WindowSizeNumericUpDownValueChanged;
      }
      ParsedSelectItem incompleteValue;
      if (match.TryGetNode("IncompleteValue", out incompleteValue)) {
        excludeIncompleteValuesCheckBox.CheckedChanged -= ExcludeIncompleteValuesCheckBoxOnCheckedChanged;
        // Checked means the slot holds a null constant; any other node leaves the box unchecked.
        excludeIncompleteValuesCheckBox.Checked = incompleteValue is ParsedNullConstant;
        excludeIncompleteValuesCheckBox.CheckedChanged += ExcludeIncompleteValuesCheckBoxOnCheckedChanged;
      }
    }

    private void ShowRulesPropertyPage(object sender, EventArgs e) {
      // The first argument is null; only the filter rules node is given to the callback.
      showPropertyPageCallback(null, filterRules);
    }

    // Update the expression from new rolling window size.
    private void WindowSizeNumericUpDownValueChanged(object sender, EventArgs e) {
      // Value is a decimal; the spinner's whole-number value is cast to int for the constant.
      match.AssignValue("WindowSize", (int)windowSizeNumericUpDown.Value);
      setExpressionCallback(AxisExpressionParsed.Continuous(match.CreateExpression()));
    }

    // Update the expression from new NullValue flag.
    private void ExcludeIncompleteValuesCheckBoxOnCheckedChanged(object sender, EventArgs e) {
      // Checked writes a null constant, unchecked a reference to the column "Value"; Invalidate
      // reads the slot back the same way, so a round trip restores the same checkbox state.
      if (excludeIncompleteValuesCheckBox.Checked)
        match.AssignExpression("IncompleteValue", new ParsedNullConstant());
      else
        match.AssignExpression("IncompleteValue", ParsedSelectItem.Column(new QualifiedName("Value")));
      setExpressionCallback(AxisExpressionParsed.Continuous(match.CreateExpression()));
    }
  }
}
