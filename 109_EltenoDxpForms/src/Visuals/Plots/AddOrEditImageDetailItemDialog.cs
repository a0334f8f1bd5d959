/*
 * Edits one image detail item: the axis tray edits the item's plot column through an expression
 * adapter, and the other controls hold the renderer settings, the include-value-name flag and the
 * column's display name. Each modification of that adapter calls AxisTrayControlChanged through
 * the event manager, which refreshes the OK button, the name box and, unless the user typed a
 * custom name, the name text. The isCustomName flag is shared by the name box's Enter, TextChanged
 * and Leave handlers. A typed name is written back by replacing the aliases in the column's parsed
 * expression, both when the name box loses focus and on OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Panel = System.Windows.Forms.Panel;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Provides a dialog for adding a new or editing an existing image column.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class AddOrEditImageDetailItemDialog : Form
	{
		#region Form controls

		private readonly DetailItemRendererSettingsAdapter adapter;

		private ExpressionColumn plotColumn;
		private ExpressionDetailItem item;
		private ExternalEventManager eventManager;
		/// <summary>
		/// True while the trimmed name text is non-empty and differs from the column's display
		/// name; while it is false, tray changes overwrite the text and entering the box clears it.
		/// </summary>
		private bool isCustomName;
		private IContainer components;
		private Label label1;
		private Label label2;
		private TextBox nameTextBox;
		private Button helpButton;
		private Button okButton;
		private Button cancelButton;
		private AxisTrayControl axisTrayControl;
		private ErrorProvider errorProvider;
		private DxpHelpProvider helpProvider;
		private ValueRendererSettingsControl valueRendererSettingsControl;
		private CheckBox includeValueNameCheckBox;
		private TableLayoutPanel tableLayoutPanel1;
		private Panel panel1;
		private ToolTip toolTip1;

		#endregion Form controls

		/// <summary>
		/// Constructor that takes a number of parameters.
		/// </summary>
		/// <param name="item">Column whose options are to be editted.</param>
		/// <param name="isNewItem">True if the image column is a new one.</param>
		public AddOrEditImageDetailItemDialog(ExpressionDetailItem item, bool isNewItem)
			: this(item)
		{
			// Setting the name text in the chained constructor raises TextChanged, which may
			// already have set isCustomName when the item's name differs from the column's;
			// resetting it here makes a new item's name follow the column.
			if (isNewItem)
			{
				this.isCustomName = false;
				this.AxisTrayControlChanged();
			}
		}

		/// <summary>
		/// Constructor that takes a number of parameters.
		/// </summary>
		/// <param name="item">Column whose options are to be editted.</param>
		public AddOrEditImageDetailItemDialog(ExpressionDetailItem item)
			: this()
		{
			Robustness.ValidateArgumentNotNull("item", item);
			this.item = item;
			// Every later handler reads this column, so the item's context must provide one.
			this.plotColumn = item.Context.GetService<ExpressionColumn>();

			if (this.components == null) this.components = new Container();

			this.nameTextBox.Text = item.DisplayName;
			this.nameTextBox.SelectAll();
			PlotColumnExpressionAdapter plotColumnExpressionAdapter = new PlotColumnExpressionAdapter(this.plotColumn, false, true);
			this.axisTrayControl.ExcludeExpressionAlias = true;
			this.axisTrayControl.AutoSize = false;
			this.axisTrayControl.Init(plotColumnExpressionAdapter);

			this.eventManager = new ExternalEventManager();
			// The handler stays attached until Dispose disposes the event manager.
			this.eventManager.AddEventHandler(this.AxisTrayControlChanged, plotColumnExpressionAdapter.ModificationTrigger);

			this.adapter = new DetailItemRendererSettingsAdapter(item);

			this.valueRendererSettingsControl.Init(this.adapter, true);
			this.includeValueNameCheckBox.Checked = this.item.IncludeValueName;

			// Add readonly "transform" since this dialog is used for image columns but supports transformed arrays.
			if (this.valueRendererSettingsControl.IsTransformVisible)
			{
				// The form and the settings control both grow by 50 pixels so the extra transform
				// row fits without squeezing the rows above it.
				this.Height += 50;
				this.valueRendererSettingsControl.Height += 50;
			}

			// Initial sync of the OK button and the name box with the column's current state.
			AxisTrayControlChanged();
		}

		private AddOrEditImageDetailItemDialog()
		{
			this.InitializeComponent();
		}

		/// <summary>	
		/// Clean up resources.	
		/// </summary>	
		/// <param name="disposing">Determines if resources are to be disposed or finalized.</param>	
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The event manager is disposed first, so no tray change can call
				// AxisTrayControlChanged after the controls or plotColumn are gone.
				if (this.eventManager != null)
				{
					this.eventManager.Dispose();
					this.eventManager = null;
				}

				if (this.valueRendererSettingsControl != null)
				{
					this.valueRendererSettingsControl.Dispose();
					this.valueRendererSettingsControl = null;
				}

				if (this.components != null) this.components.Dispose();

				this.plotColumn = null;

				this.item = null;
			}

			base.Dispose(disposing);
		}

		#region Private functions

		private void AxisTrayControlChanged()
		{
			// OK stays disabled until the tray holds a column.
			this.okButton.Enabled = this.plotColumn.HasColumn;
			this.nameTextBox.Enabled = !this.plotColumn.IsParameterized;

			if (!this.isCustomName)
			{
				this.nameTextBox.Text = this.GetCurrentDisplayName();
			}
		}

		private void ApplyDisplayText()
		{
			string currentDisplayName = this.GetCurrentDisplayName();
			string newDisplayName = this.nameTextBox.Text.Trim();

			// Example: the text "  Sales " trims to "Sales"; if the column shows "Revenue" and is
			// not parameterized, the expression is rewritten. Empty or unchanged text leaves it
			// untouched.
			if (newDisplayName.Length != 0 && newDisplayName != currentDisplayName && !this.plotColumn.IsParameterized)
			{
#pragma warning disable 612
				// The lambda ignores its argument, so every alias in the expression gets the same
				// new name.
				this.plotColumn.PlotExpressionParsed = this.plotColumn.PlotExpressionParsed.ReplaceAliases(expression => newDisplayName);
#pragma warning restore 612
			}
		}
		#endregion Private functions

		#region Event handling functions

		private void OkButton_Click(object sender, EventArgs e)
		{
			try
			{
				// The flag is stored before renaming, so it is kept even if the rename throws.
				this.item.IncludeValueName = this.includeValueNameCheckBox.Checked;

				this.ApplyDisplayText();
			}
			catch (ExpressionException ex)
			{
				string userMessage = ExceptionHelper.GetUserMessage(ex);
				if (string.IsNullOrEmpty(userMessage))
				{
					userMessage = Properties.Resources.ExpressionDialogGeneralErrorMessage;
				}

				MessageBox.Show(userMessage, this.Text, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(this));
				// Resetting DialogResult stops the OK button from closing the dialog, so the user
				// can correct the name.
				this.DialogResult = DialogResult.None;
			}
		}

		private void HelpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, HelpNavigator.TopicId, this.helpProvider.GetHelpKeyword(this));
		}

		private void AddOrEditImageDetailItemDialog_Load(object sender, EventArgs e)
		{
			// Fixes the minimum height at the loaded height, which already includes any extra 50
			// pixels for the transform row.
			this.MinimumSize = new System.Drawing.Size(this.MinimumSize.Width, this.Height);
		}

		private void NameTextBox_Enter(object sender, EventArgs e)
		{
			// An automatic name is cleared so the user starts typing on an empty box; a custom
			// name is kept for editing.
			if (!this.isCustomName)
			{
				this.nameTextBox.Text = string.Empty;
				this.nameTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
			}
		}

		private void NameTextBox_TextChanged(object sender, EventArgs e)
		{
			string currentDisplayName = this.GetCurrentDisplayName();
			string newDisplayName = this.nameTextBox.Text.Trim();

			if (currentDisplayName != newDisplayName && !string.IsNullOrEmpty(newDisplayName))
			{
				this.isCustomName = true;
				this.nameTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
			}
			else
			{
				this.isCustomName = false;
				// Grey text marks a name that follows the column automatically.
				this.nameTextBox.ForeColor = System.Drawing.SystemColors.GrayText;
			}
		}

		private string GetCurrentDisplayName()
		{
			return this.plotColumn.DisplayName;
		}

		private void NameTextBox_Leave(object sender, EventArgs e)
		{
			try
			{
				if (this.isCustomName)
				{
					this.nameTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
				}
				else
				{
					this.nameTextBox.ForeColor = System.Drawing.SystemColors.GrayText;
					// Restoring the column's own name makes the following ApplyDisplayText a no-op
					// for this case.
					this.nameTextBox.Text = this.GetCurrentDisplayName();
				}
				this.ApplyDisplayText();
			}
			catch (ExpressionException)
			{
			}
		}

		#endregion Event handling functions

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddOrEditImageDetailItemDialog));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.helpButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.includeValueNameCheckBox = new System.Windows.Forms.CheckBox();
			this.valueRendererSettingsControl = new Elteno.Dxp.Forms.Visuals.Plots.ValueRendererSettingsControl();
            this.axisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// nameTextBox
			// 
			resources.ApplyResources(this.nameTextBox, "nameTextBox");
			this.nameTextBox.Name = "nameTextBox";
			this.toolTip1.SetToolTip(this.nameTextBox, resources.GetString("nameTextBox.ToolTip"));
			this.nameTextBox.TextChanged += new System.EventHandler(this.NameTextBox_TextChanged);
			this.nameTextBox.Enter += new System.EventHandler(this.NameTextBox_Enter);
			this.nameTextBox.Leave += new System.EventHandler(this.NameTextBox_Leave);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// includeValueNameCheckBox
			// 
			resources.ApplyResources(this.includeValueNameCheckBox, "includeValueNameCheckBox");
			this.includeValueNameCheckBox.Name = "includeValueNameCheckBox";
			this.includeValueNameCheckBox.UseVisualStyleBackColor = true;
			// 
			// valueRendererSettingsControl
			// 
			resources.ApplyResources(this.valueRendererSettingsControl, "valueRendererSettingsControl");
			this.valueRendererSettingsControl.MinimumSize = new System.Drawing.Size(188, 100);
			this.valueRendererSettingsControl.Name = "valueRendererSettingsControl";
			// 
			// axisTrayControl
			// 
			this.axisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.axisTrayControl, "axisTrayControl");
			this.axisTrayControl.BackColor = System.Drawing.Color.White;
			this.axisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.axisTrayControl.Centered = false;
			this.axisTrayControl.ExcludeExpressionAlias = false;
			this.axisTrayControl.Name = "axisTrayControl";
			this.axisTrayControl.ShowBorder = true;
			this.axisTrayControl.ShowCumulativeSum = false;
			this.axisTrayControl.Vertical = false;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.valueRendererSettingsControl, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.includeValueNameCheckBox, 0, 2);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.axisTrayControl);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.nameTextBox);
			this.panel1.Controls.Add(this.label2);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// AddOrEditImageDetailItemDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.helpButton);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddOrEditImageDetailItemDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.AddOrEditImageDetailItemDialog_Load);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion Windows Form Designer generated code
	}
}
