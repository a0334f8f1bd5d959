namespace Elteno.Dxp.Forms.Visuals.Plots
{
	using System;
	using System.Windows.Forms;

	using Elteno.Dxp.Application.Visuals.FittingModels;
	using Elteno.Dxp.Forms.Visuals.FittingModels;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Control for editing a custom reference curve: its curve expression (in x) and the
	/// expressions of where the curve begins and ends.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class EditCustomCurveControl : UserControl, ISettingsControl
	{
		private readonly ReferenceCurveFittingModel fittingModel;
		private readonly TextBox expressionTextBox;
		private readonly TextBox beginTextBox;
		private readonly TextBox endTextBox;
		private bool settingsValid;

		/// <summary>
		/// Initializes a new instance of the <see cref="EditCustomCurveControl"/> class with the
		/// model's current expressions.
		/// </summary>
		/// <param name="fittingModel">The fitting model to configure.</param>
		public EditCustomCurveControl(ReferenceCurveFittingModel fittingModel)
		{
			Robustness.ValidateArgumentNotNull("fittingModel", fittingModel);
			this.fittingModel = fittingModel;

			var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3, AutoSize = true };
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			this.expressionTextBox = AddRow(layout, 0, "Curve expression (x):", fittingModel.Expression);
			this.beginTextBox = AddRow(layout, 1, "Begin:", fittingModel.BeginExpression);
			this.endTextBox = AddRow(layout, 2, "End:", fittingModel.EndExpression);
			this.Controls.Add(layout);
			this.Size = new System.Drawing.Size(360, 90);

			this.expressionTextBox.TextChanged += (sender, e) => this.UpdateSettingsValid();
			this.settingsValid = this.expressionTextBox.Text.Trim().Length > 0;
		}

		/// <summary>
		/// Fires whenever the validity of the values in the control changes.
		/// </summary>
		public event EventHandler SettingsValidChanged;

		/// <summary>
		/// Gets whether the values can be applied: the curve expression is not empty.
		/// </summary>
		public bool SettingsValid
		{
			get { return this.settingsValid; }
		}

		/// <summary>
		/// Writes the entered expressions to the fitting model.
		/// </summary>
		public void ApplyChanges()
		{
			this.fittingModel.Expression = this.expressionTextBox.Text;
			this.fittingModel.BeginExpression = this.beginTextBox.Text;
			this.fittingModel.EndExpression = this.endTextBox.Text;
		}

		private static TextBox AddRow(TableLayoutPanel layout, int row, string label, string text)
		{
			layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
			var textBox = new TextBox { Text = text ?? string.Empty, Dock = DockStyle.Fill };
			layout.Controls.Add(textBox, 1, row);
			return textBox;
		}

		private void UpdateSettingsValid()
		{
			bool valid = this.expressionTextBox.Text.Trim().Length > 0;
			if (valid != this.settingsValid)
			{
				this.settingsValid = valid;
				this.SettingsValidChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
