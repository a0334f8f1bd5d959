using System;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.ActionLinks
{
	/// <summary>
	/// Definition file for ReportSelectorControl. A drop-down list containing all prepared reports.
	/// </summary>
	/// <seealso cref="ReportSelectorControl"/>
	[DoNotUseOutsideAssembly]
	internal partial class ReportSelectorControl : UserControl
	{
		/// <summary>
		/// The internal reports.
		/// </summary>
		private readonly PreparedExportReportCollection reports;

		/// <summary>
		/// Prevents a default instance of the <see cref="ReportSelectorControl"/> class from being created.
		/// </summary>
		private ReportSelectorControl()
		{
			// This constructor is private, so every instance comes through the public constructor
			// and has a report list.
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ReportSelectorControl"/> class.
		/// </summary>
		/// <param name="reports">The reports available in the combo box.</param>
		public ReportSelectorControl(PreparedExportReportCollection reports)
			: this()
		{
			this.reports = reports;

			// The blank first entry means no report. IsValid is false while it is selected unless
			// some report title is also blank.
			this.reportComboBox.Items.Add(string.Empty);
			foreach (PreparedExportReport report in reports)
			{
				this.reportComboBox.Items.Add(report.Title);
			}
		}

        /// <summary>
        /// Occurs when report is changed.
        /// </summary>
        public event EventHandler ReportChanged;

		/// <summary>
		/// Gets a value indicating whether this is valid, i.e actionLinkInformation has a report that is found.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
		/// </value>
		public bool IsValid
		{
			get
			{
				string selectedTitle = (string)this.reportComboBox.SelectedItem;
				// SelectedItem is null when nothing is selected, which matches no report. Titles
				// are compared ordinally, so case matters.
				return reports.Any(r => string.Equals(r.Title, selectedTitle, StringComparison.Ordinal));
			}
		}

		/// <summary>
		/// Gets or sets the report.
		/// </summary>
		/// <value>The report.</value>
		public PreparedExportReport Report
		{
			get
			{
				string selectedTitle = (string)this.reportComboBox.SelectedItem;
				// When titles are duplicated, the first matching report is returned.
				return reports.FirstOrDefault(r => string.Equals(r.Title, selectedTitle, StringComparison.Ordinal));
			}

			set
			{
				// A null value leaves the current selection unchanged.
				if (value != null)
				{
					this.reportComboBox.SelectedItem = value.Title;
				}
			}
		}

        /// <summary>
        /// Raises the ReportChanged event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <see cref="System.EventArgs"/> that contains the event data.</param>
        private void ReportComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // This also fires when the Report setter changes the selection, and the sender is the
            // combo box, not this control.
            if (this.ReportChanged != null)
            {
                this.ReportChanged(sender, e);
            }
        }
	}
}
