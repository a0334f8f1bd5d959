/*
 * Hosts an ExpressionControl for editing an add-calculated-column transformation. The full
 * constructor builds the expression object from the prompt model and links it and the control to
 * each other. It also looks up the application document. Showing the dialog opens an aggregated
 * transaction, and closing it commits on OK and rolls back otherwise. After that, the FormClosed
 * handler passes the final DialogResult to exp.Finish.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Data.Transformations
{
    /// <summary>
    /// Class for defining the results of a transformation operation that
    /// adds a calculated column.
    /// </summary>
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal partial class AddCalculatedColumnDialog : Form
    {
        /// <summary>
        /// With the parameterless constructor, exp and document stay null, and OnShown then opens
        /// no transaction.
        /// </summary>
        private readonly AddCalculatedColumnTransformationExpression exp;
        private readonly Document document;
        /// <summary>
        /// Set only when OnShown opens a transaction; OnFormClosed settles it.
        /// </summary>
        private AggregatedTransactionHandle transactionHandle;

        /// <summary>
        /// Default AddCalculatedColumnDialog 
        /// </summary>
        public AddCalculatedColumnDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// AddCalculatedColumnDialog with initializer.
        /// </summary>
        /// <param name="model">A reference to the AddCalculatedColumnTransformation within the prompt model.</param>
        public AddCalculatedColumnDialog(Elteno.Dxp.Data.Transformations.TransformationPromptModel<Elteno.Dxp.Data.Transformations.AddCalculatedColumnTransformation> model) : this()
        {
            exp = AddCalculatedColumnTransformationExpression.Create(model);
            exp.Expression = model.Transformation.Expression;
            expressionControl.Init(exp, model.ImportContext.GetServiceInternal<Elteno.Dxp.Framework.Preferences.PreferenceManager>(), model.ImportContext, false);
            exp.Init(expressionControl);
            document = model.ImportContext.GetServiceInternal<Elteno.Dxp.Application.Document>(); // Used to make this a single command execution to enable undo/redo
        }


        protected override void OnShown(EventArgs e)
        {
            // No transaction is opened while the command history is busy. In that case the dialog
            // runs without one and OnFormClosed does nothing with transactions.
            if (document != null && document.CommandHistory.IsIdle)
            {
                transactionHandle = document.Transactions.BeginAggregatedTransaction();
            }
            base.OnShown(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Only OK commits; Cancel, the close box and any other result roll back. This runs
            // before base.OnFormClosed raises FormClosed, so the transaction is settled before
            // exp.Finish is called.
            if (transactionHandle != null)
                if (DialogResult == DialogResult.OK)
                {
                    transactionHandle.Commit();
                }
                else
                {
                    transactionHandle.Rollback();
                }
            base.OnFormClosed(e);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The designer gives okButton DialogResult.OK, so the dialog closes by default.
            // Setting None when Create fails keeps it open so the user can correct the expression.
            if (!expressionControl.Create())
            {
                DialogResult = DialogResult.None;
            }
        }

        private void expressionControl_ExpressionCreated(object sender, EventArgs e)
        {
            okButton_Click(this, new EventArgs());
        }

        private void expressionControl_ExpressionIsValid(object sender, ExpressionValidEventArgs e)
        {
            // OK can only be clicked while the control reports a valid expression.
            okButton.Enabled = e.IsValid;
        }

        private void AddCalculatedColumnDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            exp.Finish(DialogResult);
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
