/*
 * Edits a top-category expression: the category column and the aggregation method, each picked
 * from a popout list opened under its button. Invalidate matches the expression, then stores the
 * match, the callback and the visualization's data table, and shows the current column and the
 * aggregation's display name on the buttons. A pick in either popout writes into the shared match,
 * rebuilds a continuous expression, updates the button text and passes the expression to the
 * stored callback. The popouts depend on the data table, match and column name that Invalidate
 * sets, so it must run before any click.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Snippets;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets {
  /// <summary>
  /// Control for Top Category Snippet control
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal partial class TopCategorySnippetControl : UserControl, IExpressionSnippetControl {
    private readonly TopCategory model;
    private ExpressionPatternMatch match;
    /// <summary>
    /// Source of the column list and of the aggregation methods; may be null, in which case both
    /// popouts close at once.
    /// </summary>
    private DataTable dataTable;
    private Action<AxisExpressionParsed> setExpressionCallback;
    /// <summary>
    /// The column from the "ColumnName" slot, whose data type picks which aggregation methods are
    /// offered.
    /// </summary>
    private QualifiedName columnName;

    /// <summary>
    /// Initializes a new instance of the <see cref="TopCategorySnippetControl"/> class.
    /// </summary>
    /// <param name="model">The model.</param>
    public TopCategorySnippetControl(TopCategory model) : this() {
      this.model = model;
    }

    // For internal use only.
    private TopCategorySnippetControl() {
      InitializeComponent();
    }

    /// <inheritdoc/>
    public Control Instance { get { return this; } }

    /// <inheritdoc/>
    public string TypeId { get { return model.TypeId; } }

    /// <inheritdoc/>
    public void Invalidate(Visualization visualization, IExpressionAdapter adapter, AxisExpressionParsed expression, Action<AxisExpressionParsed> callback) {
      // The callback and match are stored only after a successful match, so a non-matching
      // expression keeps the earlier ones.
      ExpressionPatternMatch newMatch;
      if (!model.TryMatch(expression, out newMatch))
        return;
      match = newMatch;

      setExpressionCallback = callback;

      // Get datatable from visualization
      dataTable = visualization.Data.DataTableReference;

      // Display the Category Column from the expression
      if (match.TryGetColumnName(TopCategory.CategoryColumnKey, out var categoryColumn))
        categoryColumnButton.Text = categoryColumn.Name;

      // Display the Aggregation Method from the expression
      if (match.TryGetFunctionName("AggMethodName", out var aggregationMethod)) {
        // Falls back to the raw function name when there is no table or no registered method
        // matches.
        string agg = aggregationMethod;
        if (dataTable != null) {
          var aggregationMethods = dataTable.Capabilites.MethodRegistry.GetPublicMethods(DataMethodCategory.AggregationMethod);
          foreach (var method in aggregationMethods)
            if (method.Name.Equals(aggregationMethod, StringComparison.OrdinalIgnoreCase)) {
              agg = method.GetDisplayName();
              break;
            }
        }
        aggregationMethodButton.Text = agg;
      }
      // Retrieve Column Name for future use
      match.TryGetColumnName("ColumnName", out columnName);
    }

    private void CategoryColumnButtonClick(object sender, EventArgs e) {
      // Anchors the popout at the button's bottom-left corner in screen coordinates; Height - 1
      // makes it overlap the button by one pixel. The popout is as wide as the button and 240
      // pixels tall.
      var location = categoryColumnButton.PointToScreen(new Point(0, categoryColumnButton.Height - 1));
      var size = new Size(categoryColumnButton.Width, 240);
      var popout = new ColumnsPopout(FindForm(), dataTable, match, (expr, categoryColumn) => {
        categoryColumnButton.Text = categoryColumn;
        setExpressionCallback(expr);
      });

      popout.ShowAt(new Rectangle(location, size));
    }

    private void AggregationMethodButtonClick(object sender, EventArgs e) {
      var location = aggregationMethodButton.PointToScreen(new Point(0, aggregationMethodButton.Height - 1));
      var size = new Size(aggregationMethodButton.Width, 240);
      // The column name lets the popout look up the column's data type.
      var popout = new AggregationsPopout(FindForm(), dataTable, columnName.Name, match, (expr, aggregation) => {
        aggregationMethodButton.Text = aggregation;
        setExpressionCallback(expr);
      });

      popout.ShowAt(new Rectangle(location, size));
    }

    /// <summary>
    /// Popout used to display a list of columns.
    /// </summary>
    private class ColumnsPopout : PopoutForm {
      public ColumnsPopout(Form owner, DataTable dataTable, ExpressionPatternMatch match, Action<AxisExpressionParsed, string> onSetCallback) : base(owner) {
        // The list is built in the Load handler, once the popout is shown.
        Load += (a, b) => {
          var listBox = new SearchableVirtualListBox { Dock = DockStyle.Fill };
          Controls.Add(listBox);
          if (dataTable == null) {
            Close();
            return;
          }
          // Hierarchy columns are not offered.
          listBox.Invalidate(from c in dataTable.Columns where c.IsHierarchyColumn==false select c);

          // Any selection change closes the popout; a null selection closes it without an edit.
          listBox.SelectedItemChanged += (s, e) => {
            var column = (DataColumn)listBox.SelectedItem;
            if (column != null) {
              // Writes into the same match the control holds, so later edits build on this choice.
              match.AssignColumnName(TopCategory.CategoryColumnKey, new QualifiedName(column.Name));
              onSetCallback(AxisExpressionParsed.Continuous(match.CreateExpression()), column.Name);
            }
            Close();
          };
        };
      }
    }

    /// <summary>
    /// Popout used to display a list of aggregations.
    /// </summary>
    private class AggregationsPopout : PopoutForm {
      // Small model object used for the list of aggregations.
      private class AggregationMethod : Dxp.Data.Collections.INamable {
        /// <summary>
        /// Name carries the display name shown in the list; ImplementationName is what goes into
        /// the expression.
        /// </summary>
        public AggregationMethod(string displayName, string implementationName) {
          Name = displayName;
          ImplementationName = implementationName;
        }
        public string Name { get; private set; }
        public string ImplementationName { get; private set; }
      }

      public AggregationsPopout(Form owner, DataTable dataTable, string columnName, ExpressionPatternMatch match, Action<AxisExpressionParsed, string> onSetCallback) : base(owner) {
        Load += (a, b) => {
          var listBox = new SearchableVirtualListBox { Dock = DockStyle.Fill };
          Controls.Add(listBox);

          // If there is no table or the column is no longer in it, the popout closes without
          // offering anything.
          if (dataTable == null || !dataTable.Columns.TryGetValue(columnName, out var column)) {
            Close();
            return;
          }
          var displayMethods = new System.Collections.Generic.List<AggregationMethod>();
          // Only methods that fit the column's data type are listed.
          var methods = dataTable.Capabilites.MethodRegistry.FindAggregationMethods(column.DataType);
          foreach (var method in methods) {
            var displayName = method.GetDisplayName();
            var implementationName = method.Name;
            displayMethods.Add(new AggregationMethod(displayName,implementationName));
          }

          listBox.Invalidate(displayMethods);

          listBox.SelectedItemChanged += (s, e) => {
            var aggregation = (AggregationMethod)listBox.SelectedItem;
            if (aggregation != null) {
              // The implementation name goes into the expression, while the display name goes to
              // the button text.
              match.AssignFunctionName("AggMethodName", aggregation.ImplementationName);
              onSetCallback(AxisExpressionParsed.Continuous(match.CreateExpression()), aggregation.Name);
            }
            Close();
          };
        };
      }
    }
  }
}
