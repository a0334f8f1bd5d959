using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.Ncfe
{
    /// <summary>
    /// Dialog to edit all bin groups.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed partial class EditCherryBinningDialog : Form
    {
        /// <summary>
        /// Creates a new instance of <see cref="EditCherryBinningDialog"/>
        /// </summary>
        public EditCherryBinningDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new instance of <see cref="EditCherryBinningDialog"/>
        /// </summary>
        public EditCherryBinningDialog(Dictionary<string, List<string>> bins, DataTable dataTable, string sourceColumnName, string nullCategory)
        {
            InitializeComponent();

            otherValuesLabel.Text = Localization.Format(Resources.EditCherryBinningDialog_OtherValuesFormatString, sourceColumnName);

            // Initialize runs before the handler is attached, so OK tracks HasBins only after the
            // first change; until then it keeps its designer setting.
            editCherryBinningControl.Initialize(bins, dataTable, sourceColumnName, nullCategory);
            editCherryBinningControl.BinsChanged += (sender, args) =>
            {
                // OK is allowed whenever any group or a null category exists, even a null category
                // with no other values.
                okButton.Enabled = editCherryBinningControl.HasBins;
            };
        }

        /// <summary>
        /// Title of category that marked null values should be joined to.
        /// </summary>
        public string NullCategory => editCherryBinningControl.NullCategory;

        private void HelpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }
    }
}
