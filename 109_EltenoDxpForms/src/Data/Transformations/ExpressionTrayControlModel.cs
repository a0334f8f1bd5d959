/*
 * Holds the ordered list of parsed column expressions behind an expression tray, along with the
 * table they refer to and option flags that switch features on or off. Every method that changes
 * the list raises NeedsRefresh afterwards so the view can redraw. Subclasses provide what depends
 * on the tray's use: its method lists, the column filter, menu text and the custom-expression
 * editor. Validity is judged by looking up each expression's column names in the table, and those
 * lookups feed both IsValid and ErrorMessage.
 */
using static Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck;
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Visuals;
using System.Windows.Forms;
namespace Elteno.Dxp.Forms.Data.Transformations
{
  [DoNotUseOutsideAssembly]
  internal abstract class ExpressionTrayControlModel
  {
    private readonly IDataTable table;
    /// <summary>
    /// Protected so subclasses can edit it in place; outside callers only ever get copies through
    /// Expressions.
    /// </summary>
    protected List<ColumnExpressionParsed> expressions;
    private readonly IServiceProvider serviceProvider;
    private readonly ModelOptions options;

    public event EventHandler<EventArgs> NeedsRefresh;

    internal IServiceProvider ServiceProvider
    {
      get
      {
        return serviceProvider;
      }
    }

    protected ExpressionTrayControlModel(IDataTable table, IEnumerable<ColumnExpressionParsed> expressions, IServiceProvider serviceProvider, ModelOptions options)
    {
      this.table = table;
      // The incoming sequence is copied, so later changes to the caller's collection do not reach
      // the tray.
      this.expressions = new List<ColumnExpressionParsed>(expressions);
      this.serviceProvider = serviceProvider;
      this.options = options;
    }

    internal List<ColumnExpressionParsed> Expressions
    {
      get
      {
        // Returns a new list on each call, so callers can change it without affecting the tray.
        return new List<ColumnExpressionParsed>((IEnumerable<ColumnExpressionParsed>) expressions);
      }
    }

    internal IDataTable DataTable
    {
      get
      {
        return table;
      }
    }

    internal bool ShowMethodsMenu
    {
      get
      {
        return !options.HasFlag((Enum) ModelOptions.DisableMethodsMenu);
      }
    }

    internal bool AutoApplyMethods
    {
      get
      {
        return options.HasFlag((Enum) ModelOptions.AutoApplyMethods);
      }
    }

    internal bool UseSelectColumnsDialog
    {
      get
      {
        return options.HasFlag((Enum) ModelOptions.UseSelectColumnsDialog);
      }
    }

    internal ColumnExpressionParsed FirstExpression
    {
      get
      {
        // An expression that exists but is not valid is treated like no expression: either way the
        // caller gets a fresh expression parsed from an empty string.
        if (this.HasExpressions && this.expressions[0].IsValid)
          return this.expressions[0];
        return ColumnExpressionParsed.Create(string.Empty);
      }
    }

    internal abstract Elteno.Dxp.Forms.Data.Ncfe.ExpressionBase CreateExpressionBaseForCustomExpressionUI();

    internal abstract Predicate<IDataColumn> ColumnIncludePredicate { get; }

    internal abstract IEnumerable<IPublicMethod> GetMethods(string expression);

    internal abstract IEnumerable<string> GetStandardMethods();

    internal abstract string GetSuggestedAggregationMethod(DataType dt);

    internal abstract ColumnExpressionParsed GetColumnExpressionParsed(string expression, int index);

    protected void Refresh()
    {
      // No handler attached means no view is listening, so there is nothing to notify.
      if (this.NeedsRefresh == null)
        return;
      this.NeedsRefresh((object) this, EventArgs.Empty);
    }

    internal void ReplaceOrAddExpression(int index, ColumnExpressionParsed expression)
    {
      // An index at or beyond the end appends rather than padding; on a two-item list, index 5
      // adds the item at position 2.
      if (index < expressions.Count)
        expressions[index] = expression;
      else
        expressions.Add(expression);
      Refresh();
    }

    internal void ReplaceOrAddExpression(int index, string expression)
    {
      ReplaceOrAddExpression(index, ColumnExpressionParsed.Create(expression));
      Refresh();
    }

    internal void RemoveExpression(int index)
    {
      expressions.RemoveAt(index);
      Refresh();
    }

    internal void Clear()
    {
      expressions.Clear();
      Refresh();
    }

    internal void SetExpressionWithHeuristics(IList<ColumnExpressionParsed> columnExpressions)
    {
      List<ColumnExpressionParsed> list = new List<ColumnExpressionParsed>();
      foreach (ColumnExpressionParsed columnExpressionParsed in columnExpressions)
      {
        // With automatic methods off, each expression is cut down to a bare reference to its first
        // column; with them on, it is kept whole.
        if (!AutoApplyMethods)
          list.Add(ExpressionParser.BuildColumnNameExpression(columnExpressionParsed.FirstColumnName));
        else
          list.Add(columnExpressionParsed);
      }
      expressions = list;
      Refresh();
    }

    protected static void AddSeparator(ToolStripItemCollection toolStripItems)
    {
      // Nothing is added to an empty collection or after an existing separator, so menus never
      // start with a separator or show two in a row.
      if (toolStripItems.Count <= 0 || toolStripItems[toolStripItems.Count - 1] is ToolStripSeparator)
        return;
      toolStripItems.Add((ToolStripItem) new ToolStripSeparator());
    }

    internal bool HasExpressions
    {
      get
      {
        return this.Expressions.Count > 0;
      }
    }

    internal string ErrorMessage
    {
      get
      {
        // A set is used so a column missing from several expressions is listed only once in the
        // message.
        HashSet<string> hashSet = new HashSet<string>();
        for (int index = 0; index < expressions.Count; ++index)
        {
          foreach (string str in this.GetMissingColumns(index))
            hashSet.Add(str);
        }
        // Null means every column named by every expression exists in the table.
        if (hashSet.Count == 0)
          return (string) null;
        return Elteno.Dxp.Internal.Utilities.Localization.Format(Resources.ExpressionTrayControl_Unknown_columns, (object) string.Join("\n", (IEnumerable<string>) hashSet));
      }
    }

    internal bool SupportsMultiple
    {
      get
      {
        return !options.HasFlag((Enum) ModelOptions.DisableMultipleExpressions);
      }
    }

    internal bool IsValid(int index)
    {
      // Any stops at the first missing column, so the rest are never looked up.
      return !this.GetMissingColumns(index).Any<string>();
    }

    internal IEnumerable<string> GetMissingColumns(int index)
    {
      // Lazy iterator: an out-of-range index throws only when enumeration starts, not when the
      // method is called. Only the unqualified Name is looked up in the table.
      foreach (QualifiedName qualifiedColumnName in expressions[index].ColumnNamesQualified)
      {
        if (!table.Contains(qualifiedColumnName.Name))
          yield return qualifiedColumnName.Name;
      }
    }

    internal void MoveExpression(int from, int to)
    {
      ColumnExpressionParsed expression = expressions[from];
      // The target index applies to the list after removal: moving 0 to 2 in [A,B,C] gives [B,C]
      // and then [B,C,A].
      expressions.RemoveAt(from);
      expressions.Insert(to, expression);
      Refresh();
    }

    internal void SetExpressions(IEnumerable<ColumnExpressionParsed> axisExpressionCollection)
    {
      expressions = new List<ColumnExpressionParsed>(axisExpressionCollection);
      Refresh();
    }

    internal IEnumerable<IDataColumn> GetColumnsAndHierarchyList()
    {
      for (int i = 0; i < DataTable.ColumnCount; i++)
      {
        IDataColumn column = DataTable[i];
        // Binary columns are offered only when automatic methods are on; every column must also
        // pass the subclass predicate.
        if (AutoApplyMethods || !DataType.Binary.Equals(column.Properties.DataType))
        {
          if (ColumnIncludePredicate(column))
            yield return column;
        }
      }
    }

    internal void ApplyMethod(int index, string method)
    {
      string firstColumnName = this.Expressions[index].FirstColumnName;
      // An empty method leaves the bare column; with no column the method is built alone;
      // otherwise the method is applied to the column.
      if (string.IsNullOrEmpty(method))
        expressions[index] = ExpressionParser.BuildColumnNameExpression(firstColumnName);
      else if (string.IsNullOrEmpty(firstColumnName))
        expressions[index] = ExpressionParser.BuildColumnExpression(method);
      else
        expressions[index] = ExpressionParser.BuildColumnExpression(method, firstColumnName);
      this.Refresh();
    }

    protected static ToolStripMenuItem CreateMethodMenuItem(int index, IPublicMethod method)
    {
      ToolStripMenuItem menuItemFromDataString = MenuHelper.CreateMenuItemFromDataString(method.GetDisplayName());
      // The tag records which tray slot and which method name the menu item stands for, so whoever
      // handles the click can read both back.
      menuItemFromDataString.Tag = (object) new ExpressionTrayControlModel.ItemTag(index, method.Name);
      return menuItemFromDataString;
    }

    internal abstract string MethodMenuString { get; }

    internal abstract bool ShowCustomExpressionDialogOnRightClick { get; }

    /// <summary>
    /// Pairs an expression slot index with a string. In CreateMethodMenuItem that string is a
    /// method name, not a full expression.
    /// </summary>
    protected class ItemTag
    {
      private int index;
      private string expression;

      public ItemTag(int index, string expression)
      {
        this.index = index;
        this.expression = expression;
      }

      public int Index
      {
        get
        {
          return index;
        }
      }

      public string Expression
      {
        get
        {
          return expression;
        }
      }
    }
  }
}
