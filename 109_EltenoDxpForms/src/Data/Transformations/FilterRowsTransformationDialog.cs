/*
 * Dialog for editing the boolean row-filter expression of a row-filter transformation. When it
 * opens, and only if the document's command history is idle, it starts an aggregated transaction.
 * On close that transaction is committed if the result is OK and rolled back otherwise. The OK
 * path stays open when the embedded expression control fails to create its expression.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using static Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Internal.Utilities;
using Settings = Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck.Settings;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Transformations
{
  [DoNotUseOutsideAssembly]
  internal partial class FilterRowsTransformationDialog : Form
  {
    private readonly Document document;
    private AggregatedTransactionHandle transactionHandle;

    public FilterRowsTransformationDialog()
    {
      InitializeComponent();
    }

    public FilterRowsTransformationDialog(TransformationPromptModel<FilterRowsTransformation> model) : this()
    {
      FilterRowsTransformationExpression e = new FilterRowsTransformationExpression(model);
      e.Expression = model.Transformation.Expression;
      // The control edits a wrapper that is seeded with the transformation's current expression
      // and writes its result back to the model.
      expressionControl.Init(e, model.ImportContext.GetServiceInternal<Elteno.Dxp.Framework.Preferences.PreferenceManager>(), model.ImportContext, false);
      document = model.ImportContext.GetServiceInternal<Document>();
    }

    protected override void OnShown(EventArgs e)
    {
      // No transaction is started when there is no document or another command is running;
      // OnFormClosed then has nothing to commit or roll back.
      if (document != null && document.CommandHistory.IsIdle)
        transactionHandle = document.Transactions.BeginAggregatedTransaction();
      base.OnShown(e);
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      if (transactionHandle != null)
      {
        if (DialogResult == DialogResult.OK)
          transactionHandle.Commit();
        else
          transactionHandle.Rollback();
      }
      base.OnFormClosed(e);
    }

    private void OkButtonClick(object sender, EventArgs e)
    {
      if (expressionControl.Create())
        return;
      // The OK button closes the form by its DialogResult; resetting it to None keeps the dialog
      // open so the user can correct the expression.
      DialogResult = DialogResult.None;
    }

    private void CancelButtonClick(object sender, EventArgs e)
    {
      Close();
    }

    private void HelpButtonClick(object sender, EventArgs e)
    {
      Help.ShowHelp((Control) this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator((Control) this), (object) helpProvider.GetHelpKeyword((Control) this));
    }

    private void ExpressionControlExpressionCreated(object sender, EventArgs e)
    {
      // An expression created from inside the control goes through the same validate-and-close
      // path as pressing OK.
      OkButtonClick((object) this, new EventArgs());
    }
  }
}
