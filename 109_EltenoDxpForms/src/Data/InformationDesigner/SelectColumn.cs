/*
 * A modal dialog that lets the user pick one column and, when aggregation types are supplied, an
 * aggregation that suits that column's data type. Every constructor with parameters funnels into
 * the one that takes columns and aggregation types. That constructor fills the column box and
 * selects its first entry, which raises SelectedIndexChanged; the handler refreshes the tooltip
 * and filters the aggregation box. The chosen values are copied to ResultingColumn and
 * ResultingAggregation only when OK is clicked, so after Cancel they keep their defaults.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.InformationModel;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// A dialog with a dropdown to select which column to use and another dropdown to select an aggregation type for that column.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SelectColumn : Form
	{
		/// <summary>
		/// Holds the full set of aggregation types. The aggregation box shows only the types that
		/// support the selected column's data type.
		/// </summary>
		private readonly List<AggregationType> aggregations;
		private IPivotableColumn resultingColumn;
		private AggregationType resultingAggregation;
		private System.ComponentModel.IContainer components;
		private Button cancelButton;
		private Button okButton;
		private Button helpButton;
		private ErrorProvider errorProvider;
		private ComboBox columnsComboBox;
		private Label aggregationLabel;
		private Label ColumnLabel;
		private ComboBox aggregationComboBox;
		private Panel aggregationPanel;
		private DxpHelpProvider helpProvider;
		private ToolTip columnComboBoxToolTip;

		/// <summary>
		/// Creates an instance of the select column dialog.
		/// </summary>
		public SelectColumn()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates an instance of the select column dialog.
		/// </summary>
		public SelectColumn(IEnumerable<CachedColumnElement> availableColumns)
			: this(Convert(availableColumns))
		{	
		}
	
		/// <summary>
		/// Creates an instance of the select column dialog.
		/// </summary>
		public SelectColumn(IEnumerable<IPivotableColumn> availableColumns)
			: this(availableColumns, new List<AggregationType>())
		{
		}
	
		/// <summary>
		/// Creates an instance of the select column dialog.
		/// </summary>
		/// <param name="availableColumns">The columns that can be selected.</param>
		/// <param name="aggregationTypes">The available aggregation types.</param>
		public SelectColumn(IEnumerable<IPivotableColumn> availableColumns, IEnumerable<AggregationType> aggregationTypes)
			: this()
		{
			aggregations = new List<AggregationType>(aggregationTypes);
			// With no aggregation types the panel is hidden and PopulateAggregations does nothing,
			// so the OK button stays enabled.
			aggregationPanel.Visible = aggregations.Count > 0;

			aggregationComboBox.DisplayMember = "Name";

			foreach (var pivotableColumn in availableColumns)
			{
                columnsComboBox.Items.Add(pivotableColumn);
			}
			columnsComboBox.DisplayMember = "Name";

			// Requires at least one column. This assignment fires
			// columnsComboBox_SelectedIndexChanged, so aggregations must already be set before
			// this line runs.
			columnsComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Builds a new list of the cached columns, typed as IPivotableColumn, so they can be
		/// passed on to the constructor that takes IPivotableColumn.
		/// </summary>
		private static IEnumerable<IPivotableColumn> Convert(IEnumerable<CachedColumnElement> cols)
		{
			List<IPivotableColumn> retval = new List<IPivotableColumn>();
			foreach (var c in cols)
			{
				retval.Add(c);
			}
			return retval;
		}

		/// <summary>
		/// The column selected by the user.
		/// </summary>
		public IPivotableColumn ResultingColumn
		{
			get
			{
				return resultingColumn;
			}
		}

		/// <summary>
		/// The aggregationType selected by the user.
		/// </summary>
		public AggregationType ResultingAggregation
		{
			get
			{
				return resultingAggregation;
			}
		}

		/// <summary>
		/// Populates the aggregations dropdown with the correct types.
		/// </summary>
		private void PopulateAggregations()
		{
			if (aggregations.Count > 0)
			{
				aggregationComboBox.SuspendLayout();

				aggregationComboBox.Items.Clear();
				// Example: given types A and B where only B supports this data type, the box shows
				// B alone, selects it and enables OK. If neither type supports it, the box is
				// emptied and disabled, and OK is disabled too.
				var type = ((IPivotableColumn)columnsComboBox.SelectedItem).DataType;
				
				foreach (var aggrType in aggregations)
				{
					if (aggrType.IsSupportedType(type))
					{
						aggregationComboBox.Items.Add(aggrType);
					}
				}

				if (aggregationComboBox.Items.Count > 0)
				{
					aggregationComboBox.SelectedIndex = 0;
					aggregationComboBox.Enabled = true;
				}
				else
				{
					aggregationComboBox.Enabled = false;
				}

				aggregationComboBox.ResumeLayout();
				okButton.Enabled = aggregationComboBox.Items.Count > 0;
			}
		}

		/// <summary>
		/// Displays the help.
		/// </summary>
		private void helpButton_Click(object sender, EventArgs e)
		{
			// Uses the help keyword and navigator that InitializeComponent set on this form.
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Populates the aggregations dropdown with the correct types.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void columnsComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
            columnComboBoxToolTip.SetToolTip(columnsComboBox, ((IPivotableColumn)columnsComboBox.SelectedItem).Name);
			PopulateAggregations();
		}

		/// <summary>
		/// Sets the resulting column and the resulting aggregation.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void okButton_Click(object sender, EventArgs e)
		{
			// Both selections are read in the click handler, while the dialog is still open,
			// before the OK DialogResult closes it.
			resultingColumn = (IPivotableColumn)columnsComboBox.SelectedItem;
			resultingAggregation = (AggregationType)aggregationComboBox.SelectedItem;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectColumn));
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.columnsComboBox = new System.Windows.Forms.ComboBox();
			this.aggregationComboBox = new System.Windows.Forms.ComboBox();
			this.ColumnLabel = new System.Windows.Forms.Label();
			this.aggregationLabel = new System.Windows.Forms.Label();
			this.aggregationPanel = new System.Windows.Forms.Panel();
			this.helpProvider = new DxpHelpProvider();
			this.columnComboBoxToolTip = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.aggregationPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// columnsComboBox
			// 
			resources.ApplyResources(this.columnsComboBox, "columnsComboBox");
			this.columnsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.columnsComboBox.FormattingEnabled = true;
			this.columnsComboBox.Name = "columnsComboBox";
			this.columnsComboBox.SelectedIndexChanged += new System.EventHandler(this.columnsComboBox_SelectedIndexChanged);
			// 
			// aggregationComboBox
			// 
			resources.ApplyResources(this.aggregationComboBox, "aggregationComboBox");
			this.aggregationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.aggregationComboBox.FormattingEnabled = true;
			this.aggregationComboBox.Name = "aggregationComboBox";
			// 
			// ColumnLabel
			// 
			resources.ApplyResources(this.ColumnLabel, "ColumnLabel");
			this.ColumnLabel.Name = "ColumnLabel";
			// 
			// aggregationLabel
			// 
			resources.ApplyResources(this.aggregationLabel, "aggregationLabel");
			this.aggregationLabel.Name = "aggregationLabel";
			// 
			// aggregationPanel
			// 
			resources.ApplyResources(this.aggregationPanel, "aggregationPanel");
			this.aggregationPanel.Controls.Add(this.aggregationComboBox);
			this.aggregationPanel.Controls.Add(this.aggregationLabel);
			this.aggregationPanel.Name = "aggregationPanel";
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// SelectColumn
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.aggregationPanel);
			this.Controls.Add(this.columnsComboBox);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.ColumnLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectColumn";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.aggregationPanel.ResumeLayout(false);
			this.aggregationPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
