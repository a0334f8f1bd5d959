/*
 * Shows an axis-name combo box, a hide-empty-values button, a filter rules button and a formatting
 * drop-down for a year-to-date growth expression. Invalidate matches the expression against the
 * model, stores the match, the filter rules and the adapter's node when it is a ScaleAxis, and
 * passes the match and callback to the combo box, which does the expression editing itself. The
 * buttons then act on that stored state, each sending property-page requests through the
 * constructor's callback.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Snippets;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets {
  /// <summary>
  /// Control for Year To Date Growth Snippet control
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal partial class YearToDateGrowthSnippetControl : UserControl, IExpressionSnippetControl {
    private readonly YearToDateGrowth model;
    private readonly Action<string, Elteno.Dxp.Framework.DocumentModel.DocumentNode> showPropertyPageCallback;
    private ExpressionPatternMatch match;
    /// <summary>
    /// Filled by TryGetFilterRules; the rules button is enabled only when that call succeeds.
    /// </summary>
    private FilterRuleCollection filterRules;
    /// <summary>
    /// Null when the adapter's node is not a ScaleAxis; the formatting button is then disabled and
    /// its menu does not open.
    /// </summary>
    private ScaleAxis scaleAxis;

    /// <summary>
    /// Initializes a new instance of the <see cref="YearToDateGrowthSnippetControl"/> class.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <param name="showPropertyPageCallback">Callback for showing a property page.</param>
    public YearToDateGrowthSnippetControl(YearToDateGrowth model, Action<string, Elteno.Dxp.Framework.DocumentModel.DocumentNode> showPropertyPageCallback) : this() {
      this.model = model;
      this.showPropertyPageCallback = showPropertyPageCallback;
    }

    // For internal use only.
    private YearToDateGrowthSnippetControl() {
      InitializeComponent();
    }

    /// <inheritdoc />
    public Control Instance { get { return this; } }

    /// <inheritdoc />
    public string TypeId { get { return model.TypeId; } }

    /// <inheritdoc />
    public void Invalidate(Visualization visualization, IExpressionAdapter adapter, AxisExpressionParsed expression, Action<AxisExpressionParsed> callback) {
      ExpressionPatternMatch newMatch;
      // A non-matching expression leaves the earlier match, rules and axis in place.
      if (!model.TryMatch(expression, out newMatch))
        return;
      match = newMatch;

      scaleAxis = adapter.Node as ScaleAxis;
      formattingButton.Enabled = scaleAxis != null;
      showHideRulePropertiesButton.Enabled = visualization.TryGetFilterRules(out filterRules);
      // The callback goes only to the combo box; this control keeps no callback of its own.
      axisNameComboBox.Invalidate(visualization, adapter, match, callback);
      hideEmptyValuesButton.Invalidate(visualization, adapter);
    }

    private void ShowRulesPropertyPage(object sender, EventArgs e) {
      // The first argument is null; only the filter rules node is given to the callback.
      showPropertyPageCallback(null, filterRules);
    }

    private void FormattingButtonDropDownOpening(object sender, CancelEventArgs e) {
      // Cleared first so opening proceeds unless the guard below cancels it.
      e.Cancel = false;

      if (scaleAxis == null) {
        e.Cancel = true;
        return;
      }

      var menu = formattingButton.ContextMenuStrip;
      // Emptied so items from an earlier opening do not pile up.
      menu.Items.Clear();

      FormattingFormsAdapter.CreateFormattingSubMenu(menu.Items, scaleAxis, match,
        (string serviceTypeName, PropertyContext context) => {
          // Forwards the service type name and the context's target node.
          showPropertyPageCallback(serviceTypeName, context.Target);
        });
    }
  }
}
