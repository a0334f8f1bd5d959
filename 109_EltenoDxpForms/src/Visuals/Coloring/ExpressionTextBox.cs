using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	/// <summary>
	/// Shows the expression of a rule value by its display name (or its text when it has none),
	/// and lets the user edit the expression and its display name in a dialog.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ExpressionTextBox : UserControl
	{
		private readonly TextBox textBox;
		private string expression = string.Empty;
		private string displayName = string.Empty;

		/// <summary>
		/// Occurs when the expression or its display name is changed by the user.
		/// </summary>
		public event EventHandler ExpressionChanged;

		/// <summary>
		/// Occurs when a mouse button is pressed on the expression.
		/// </summary>
		public event MouseEventHandler ExpressionMouseDown;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionTextBox"/> class.
		/// </summary>
		public ExpressionTextBox()
		{
			this.textBox = new TextBox { Dock = DockStyle.Fill, ReadOnly = true, BorderStyle = BorderStyle.None };
			this.textBox.MouseDown += (sender, e) => ExpressionMouseDown?.Invoke(this, e);
			this.textBox.DoubleClick += (sender, e) => ShowExpressionDialog(this);
			this.Controls.Add(this.textBox);
			this.Height = this.textBox.PreferredHeight;
		}

		/// <summary>
		/// Gets or sets whether the expression must give a boolean or an aggregated value.
		/// </summary>
		public RuleExpressionMode ExpressionMode { get; set; }

		/// <summary>
		/// Gets or sets the expression.
		/// </summary>
		public string Expression
		{
			get { return this.expression; }
			set
			{
				this.expression = value ?? string.Empty;
				UpdateText();
			}
		}

		/// <summary>
		/// Gets or sets the name shown in place of the expression; empty shows the expression.
		/// </summary>
		public string DisplayName
		{
			get { return this.displayName; }
			set
			{
				this.displayName = value ?? string.Empty;
				UpdateText();
			}
		}

		/// <summary>
		/// Gets the rules that the expression belongs to.
		/// </summary>
		internal IRuleCollection Rules { get; private set; }

		/// <summary>
		/// Gets the properties of the column that the rules color.
		/// </summary>
		internal DataColumnProperties ColumnProperties { get; private set; }

		/// <summary>
		/// Gets the origin of the column that the rules color.
		/// </summary>
		internal ColumnOrigin ColumnOrigin { get; private set; }

		/// <summary>
		/// Sets the rules and the column that the expression is evaluated for.
		/// </summary>
		public void Initialize(IRuleCollection rules, DataColumnProperties columnProperties, ColumnOrigin columnOrigin)
		{
			this.Rules = rules;
			this.ColumnProperties = columnProperties;
			this.ColumnOrigin = columnOrigin;
		}

		/// <summary>
		/// Lets the user edit the expression and its display name; on OK both are kept and
		/// ExpressionChanged is raised.
		/// </summary>
		public DialogResult ShowExpressionDialog(IWin32Window owner)
		{
			using (Form dialog = new Form())
			{
				dialog.Text = this.ExpressionMode == RuleExpressionMode.Bool ? "Boolean Expression" : "Custom Expression";
				dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
				dialog.MaximizeBox = false;
				dialog.MinimizeBox = false;
				dialog.ShowInTaskbar = false;
				dialog.StartPosition = FormStartPosition.CenterParent;
				dialog.ClientSize = new System.Drawing.Size(400, 210);

				Label expressionLabel = new Label { Text = "Expression:", Left = 12, Top = 12, AutoSize = true };
				TextBox expressionBox = new TextBox { Left = 12, Top = 30, Width = 376, Height = 90, Multiline = true, ScrollBars = ScrollBars.Vertical, Text = this.expression };
				Label nameLabel = new Label { Text = "Display name:", Left = 12, Top = 128, AutoSize = true };
				TextBox nameBox = new TextBox { Left = 12, Top = 146, Width = 376, Text = this.displayName };
				Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 232, Top = 178, Width = 75 };
				Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 313, Top = 178, Width = 75 };
				dialog.Controls.AddRange(new Control[] { expressionLabel, expressionBox, nameLabel, nameBox, okButton, cancelButton });
				dialog.AcceptButton = okButton;
				dialog.CancelButton = cancelButton;

				DialogResult result = dialog.ShowDialog(owner);
				if (result == DialogResult.OK)
				{
					this.expression = expressionBox.Text;
					this.displayName = nameBox.Text;
					UpdateText();
					ExpressionChanged?.Invoke(this, EventArgs.Empty);
				}

				return result;
			}
		}

		private void UpdateText()
		{
			this.textBox.Text = this.displayName.Length > 0 ? this.displayName : this.expression;
		}
	}
}
