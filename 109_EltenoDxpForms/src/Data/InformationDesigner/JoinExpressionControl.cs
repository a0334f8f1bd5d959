/*
 * A Windows Forms control for choosing a join condition type from a drop-down list of every
 * JoinConditionType value, and for typing a freehand expression in a text box that is enabled only
 * while the freehand join is selected. Changes made by the user or through the two properties are
 * reported by two events.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	[DoNotUseOutsideAssembly]
	internal class JoinExpressionControl : UserControl
	{
		/// <summary>
		/// Wraps an enum value so the combo box shows its resource display name through ToString
		/// while keeping the value for lookups.
		/// </summary>
		private class JoinConditionComboBoxItem
		{
			private JoinConditionType type;

			public JoinConditionComboBoxItem(JoinConditionType type)
			{
				this.type = type;
			}

			public override string ToString()
			{
				return ResourceMapperService.GetDisplayName(type);
			}

			public JoinConditionType Value
			{
				get { return type; }
			}
		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox multiCombo;
		private System.Windows.Forms.TextBox freehandTextBox;
		private System.Windows.Forms.Label freehandLabel;

		public JoinExpressionControl()
		{
			InitializeComponent();

			foreach (JoinConditionType joinCondType in Enum.GetValues(typeof(JoinConditionType)))
			{
				multiCombo.Items.Add(new JoinConditionComboBoxItem(joinCondType));
			}
			// The JoinConditionType getter casts SelectedItem, so a selection must exist before it
			// is read; this also runs the handler that sets the text box's enabled state.
			multiCombo.SelectedIndex = 0;			
		}		

		public event EventHandler FreehandExpressionChanged;

		public string FreehandExpression
		{
			get { return freehandTextBox.Text; }
			set
			{
				if (freehandTextBox.Text != value)
				{
					freehandTextBox.Text = value;
					if (FreehandExpressionChanged != null)
						FreehandExpressionChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler JoinConditionTypeChanged;

		public JoinConditionType JoinConditionType
		{
			get { return ((JoinConditionComboBoxItem)multiCombo.SelectedItem).Value; }
			set
			{
				if (this.JoinConditionType != value)
				{
					// Linear search by value; if no item matches, the selection stays as it was.
					for (int i = 0; i < multiCombo.Items.Count; i++ )
					{
						if (((JoinConditionComboBoxItem)multiCombo.Items[i]).Value == value)
						{
							multiCombo.SelectedIndex = i;
							break;
						}
					}
					if (JoinConditionTypeChanged != null)
						JoinConditionTypeChanged(this, EventArgs.Empty);
				}
			}
		}

		private void multiCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			// For example, choosing FreehandJoin enables the text box; any other type disables it
			// but keeps its text.
			freehandTextBox.Enabled = (this.JoinConditionType == JoinConditionType.FreehandJoin);

			if (JoinConditionTypeChanged != null)
				JoinConditionTypeChanged(this, EventArgs.Empty);
		}

		private void freehandTextBox_TextChanged(object sender, EventArgs e)
		{
			if (FreehandExpressionChanged != null)
				FreehandExpressionChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();				
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Positions and texts come from resources keyed by each control's name, and label1 stays a
		/// local.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JoinExpressionControl));
			this.multiCombo = new System.Windows.Forms.ComboBox();
			this.freehandTextBox = new System.Windows.Forms.TextBox();
			this.freehandLabel = new System.Windows.Forms.Label();
			System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// multiCombo
			// 
			resources.ApplyResources(this.multiCombo, "multiCombo");
			this.multiCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.multiCombo.FormattingEnabled = true;
			this.multiCombo.Name = "multiCombo";
			this.multiCombo.SelectedIndexChanged += new System.EventHandler(this.multiCombo_SelectedIndexChanged);
			// 
			// freehandTextBox
			// 
			resources.ApplyResources(this.freehandTextBox, "freehandTextBox");
			this.freehandTextBox.Name = "freehandTextBox";
			this.freehandTextBox.TextChanged += new System.EventHandler(this.freehandTextBox_TextChanged);
			// 
			// freehandLabel
			// 
			resources.ApplyResources(this.freehandLabel, "freehandLabel");
			this.freehandLabel.Name = "freehandLabel";
			// 
			// JoinExpressionControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.freehandLabel);
			this.Controls.Add(this.freehandTextBox);
			this.Controls.Add(label1);
			this.Controls.Add(this.multiCombo);
			this.Name = "JoinExpressionControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
