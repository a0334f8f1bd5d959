/*
 * Shows an axis-name combo box and a formatting drop-down for a percent-of-total expression.
 * Invalidate matches the expression against the model, keeps the match and the adapter's node when
 * it is a ScaleAxis, and hands the match and callback to the combo box, which does the expression
 * editing itself. The formatting menu is rebuilt each time it opens, from the stored axis and
 * match, and its property-page requests go to the constructor's callback.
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
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;
namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets {
  /// <summary>
  /// Control for Percent Of Total Snippet control
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal partial class PercentOfTotalSnippetControl : UserControl, IExpressionSnippetControl {
    private readonly PercentOfTotal model;
    private readonly Action<string, DocumentNode> showPropertyPageCallback;
    private ExpressionPatternMatch match;
    /// <summary>
    /// Null when the adapter's node is not a ScaleAxis; the formatting button is then disabled and
    /// its menu does not open.
    /// </summary>
    private ScaleAxis scaleAxis;

    /// <summary>
    /// Initializes a new instance of the <see cref="PercentOfTotalSnippetControl"/> class.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <param name="showPropertyPageCallback">Callback for showing a property page.</param>
    public PercentOfTotalSnippetControl(PercentOfTotal model, Action<string, DocumentNode> showPropertyPageCallback) : this() {
      this.model = model;
      this.showPropertyPageCallback = showPropertyPageCallback;
    }

    // For internal use only.
    private PercentOfTotalSnippetControl() {
      InitializeComponent();
    }

    /// <inheritdoc />
    public Control Instance { get { return this; } }

    /// <inheritdoc />
    public string TypeId { get { return model.TypeId; } }

    /// <inheritdoc />
    public void Invalidate(Visualization visualization, IExpressionAdapter adapter, AxisExpressionParsed expression, Action<AxisExpressionParsed> callback) {
      ExpressionPatternMatch newMatch;
      // A non-matching expression leaves the earlier match and axis in place.
      if (!model.TryMatch(expression, out newMatch))
        return;
      match = newMatch;

      scaleAxis = adapter.Node as ScaleAxis;
      formattingButton.Enabled = scaleAxis != null;
      // The callback goes only to the combo box; this control keeps no callback of its own.
      axisNameComboBox.Invalidate(visualization, adapter, match, callback);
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
