using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.FittingModels
{
	/// <summary>
	/// Settings of a polynomial curve fit: the degree of the polynomial (2 to 5). The model
	/// changes only in <see cref="ApplyChanges"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DegreeControl : UserControl, ISettingsControl
	{
		private const int MinimumDegree = 2;
		private const int MaximumDegree = 5;

		private readonly PolynomialFittingModel model;
		private readonly NumericUpDown degreeUpDown;

		/// <summary>
		/// Initializes a new instance of the <see cref="DegreeControl"/> class for the model.
		/// </summary>
		public DegreeControl(PolynomialFittingModel model)
		{
			this.model = model;
			Label degreeLabel = new Label { Text = "Degree:", Left = 3, Top = 6, AutoSize = true };
			this.degreeUpDown = new NumericUpDown
			{
				Left = 60,
				Top = 3,
				Width = 60,
				Minimum = MinimumDegree,
				Maximum = MaximumDegree,
				Value = Math.Max(MinimumDegree, Math.Min(MaximumDegree, model.Degree))
			};
			this.Controls.Add(degreeLabel);
			this.Controls.Add(this.degreeUpDown);
			this.Height = 30;
		}

		/// <summary>
		/// Occurs when <see cref="SettingsValid"/> changes; the up-down box allows valid degrees only.
		/// </summary>
		public event EventHandler SettingsValidChanged
		{
			add { }
			remove { }
		}

		/// <summary>
		/// Gets a value indicating whether the settings can be applied; always, since only valid
		/// degrees can be chosen.
		/// </summary>
		public bool SettingsValid
		{
			get { return true; }
		}

		/// <summary>
		/// Writes the degree chosen to the model.
		/// </summary>
		public void ApplyChanges()
		{
			this.model.Degree = (int)this.degreeUpDown.Value;
		}
	}
}
