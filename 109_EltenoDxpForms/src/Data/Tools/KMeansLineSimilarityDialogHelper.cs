using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using OwnComboBox = System.Windows.Forms.ComboBox;

namespace Elteno.Dxp.Forms.Data.Tools {

    /// <summary>
    /// Holds static methods used to update graphical features of the dialog box
    /// </summary>
    [Internal.DoNotUseOutsideAssembly]
    internal static class KMeansLineSimilarityDialogHelper {
        #region Update dialog box methods
        /// <summary>
        /// Changes the tool tip of the <paramref name="comboBox"/> and adds the
        /// error icon of <paramref name="errorProvider"/> if not already set
        /// </summary>
        /// <param name="errorProvider">The error provider to use</param>
        /// <param name="comboBox">The combo box for which the tool tip should be changed</param>
        /// <param name="errorMessage">The error message</param>
        public static void SetComboBoxError(ErrorProvider errorProvider, OwnComboBox comboBox, String errorMessage) {
            // The width shrinks only when no error is shown yet, so repeated calls with new
            // messages change the text without narrowing the box again.
            if (String.IsNullOrEmpty(errorProvider.GetError(comboBox))) {
                comboBox.Width -= errorProvider.Icon.Width;
            }

            errorProvider.SetError(comboBox, errorMessage);
        }

        /// <summary>
        /// Removes the error icon of <paramref name="errorProvider"/>
        /// </summary>
        /// <param name="errorProvider">The error provider to use</param>
        /// <param name="comboBox">The combo box for which the tool tip should be removed</param>
        public static void RemoveComboBoxError(ErrorProvider errorProvider, OwnComboBox comboBox) {
            // Width is restored only if an error is currently shown, which pairs each widening
            // with the one narrowing done by SetComboBoxError.
            if (!String.IsNullOrEmpty(errorProvider.GetError(comboBox))) {
                comboBox.Width += errorProvider.Icon.Width;
            }

            // Clearing goes after the check because GetError would return empty afterwards and the
            // width would never be restored.
            errorProvider.SetError(comboBox, null);
        }
        #endregion

        #region Helper classes

        /// <summary>
        /// Wrapper for the LineChart when displaying it in a comboBox
        /// </summary> 
        public class LineChartComboBoxItem {
            private LineChart lineChart;

            public LineChartComboBoxItem(LineChart lineChart) {
                this.lineChart = lineChart;
            }

            /// <summary>
            /// Produces "page title &gt; chart title", the text the combo box shows for this item.
            /// </summary>
            public override string ToString() {
                var stringBuilder = new System.Text.StringBuilder();
                // Takes the title of the nearest Page ancestor of the chart's context, so charts
                // with equal titles on different pages stay distinguishable.
                stringBuilder.Append(this.lineChart.Context.GetAncestor<Elteno.Dxp.Application.Page>().Title);
                stringBuilder.Append(" > ");
                stringBuilder.Append(this.lineChart.Title);
                return stringBuilder.ToString();
            }

            public LineChart LineChart
            {
                get { return this.lineChart; }
            }
        }

            #endregion
    }
}
