/*
 * Menu action that opens a modal dialog showing the data properties of the current document's
 * data. The action is enabled only when a document is open and its data has at least one table.
 */
using Elteno.Dxp.Forms.Framework.Menu;
using System;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data.DataProperties;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data
{
    /// <summary>
    /// Menu handler for viewing the data properties
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class DataPropertiesUserAction : UserActionHandlerBase
    {
        private readonly AnalysisApplication mainApp;

        public DataPropertiesUserAction(IServiceProvider serviceProvider)
        {
            // The application service is looked up once, here. IsEnabledImpl and HandleActionImpl
            // later use it with no null check.
            this.mainApp = serviceProvider.GetService<AnalysisApplication>();
        }

        protected override bool IsEnabledImpl
        {
            get
            {
                // The && stops evaluation when Document is null, so the table count is read only
                // for an open document.
                return this.mainApp.Document != null && this.mainApp.Document.Data.Tables.Count > 0;
            }
        }

        protected override void HandleActionImpl(object sender, EventArgs e)
        {
            MainForm dialogOwner = MainForm.Current;
            // The wait cursor covers the dialog's construction. It is reset before ShowDialog so
            // the modal dialog does not open with a busy cursor.
            dialogOwner.Cursor = Cursors.WaitCursor;

            // The using block disposes the dialog once the modal call returns.
            using (DataPropertiesDialog dialog = new DataPropertiesDialog(this.mainApp.Document.Data))
            {
                dialogOwner.Cursor = Cursors.Default;

                dialog.ShowDialog(dialogOwner);
            }
        }
    }
}
