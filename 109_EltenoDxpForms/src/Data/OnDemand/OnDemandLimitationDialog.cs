/*
 * Modal dialog for choosing which data selections, and whether active filtering, limit a set of
 * values, built around a RowsSelectorControl. The public constructor stores the DataManager,
 * initializes the selector and then resolves the incoming names into selections. After the dialog
 * closes, the caller reads SelectionNames, which are rebuilt from the selector, and
 * UseActiveFilteringScheme, which passes straight through to the selector. The OK and Cancel
 * buttons close the dialog through their DialogResult.
 */
namespace Elteno.Dxp.Forms.Data.OnDemand
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using Elteno.Dxp.Data;
    using Elteno.Dxp.Forms.Data.ExternalFunctions;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal partial class OnDemandLimitationDialog : Form
    {
        public OnDemandLimitationDialog(DataManager dataManager, IList<string> selectionNames, bool useActiveFilteringScheme)
        {
            this.dataManager = dataManager;
            this.InitializeComponent();
            this.rowsSelector.Initialize(dataManager.Context.GetService<Elteno.Dxp.Application.AnalysisApplication>(), null, useActiveFilteringScheme);
            // This must come after both the field assignment and rowsSelector.Initialize, because
            // the setter resolves names through dataManager and writes into the selector.
            this.SelectionNames = selectionNames;
        }

        // Used only for the designer.
        private OnDemandLimitationDialog()
        {
            this.InitializeComponent();
        }

        public IList<string> SelectionNames
        {
            get
            {
                // A new list is built from the selector on each read, so it reflects whatever the
                // user has changed in the selector.
                List<string> names = new List<string>();

                foreach (DataSelection selection in this.rowsSelector.RowsDataSelection)
                {
                    names.Add(selection.Name);
                }

                return names;
            }

            set
            {
                List<DataSelection> selections = new List<DataSelection>();

                DataSelection selection;

                // A null list clears the selector to an empty selection. Names that
                // TryGetSelection cannot resolve are dropped without notice, so ["A", "Missing"]
                // selects only A.
                if (value != null)
                {
                    foreach (string name in value)
                    {
                        if (this.dataManager.TryGetSelection(name, out selection))
                        {
                            selections.Add(selection);
                        }
                    }
                }

                this.rowsSelector.RowsDataSelection = selections;
            }
        }

        public bool UseActiveFilteringScheme
        {
            get { return this.rowsSelector.IncludeActiveFiltering; }
            set { this.rowsSelector.IncludeActiveFiltering = value; }
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }
    }
}
