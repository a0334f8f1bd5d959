using System;
using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// A modal dialog that allows the user to specify the number of bins in a histogram.
	/// </summary>
	[DoNotUseOutsideAssembly]
    partial class NumberOfBinsDialog : Form
	{
		#region Construction
		/// <summary>
		/// Only for the designer.
		/// </summary>
		private NumberOfBinsDialog()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Creates and initializes a new instance of the <see cref="NumberOfBinsDialog"/>.
		/// </summary>
		/// <param name="numberOfBins">The initial number of bins.</param>
		public NumberOfBinsDialog(int numberOfBins) : this()
		{
			// Maximum is raised first so a larger initial count is kept rather than clamped to the
			// designer's 1000. For example, 1500 stays 1500.
			if (numberOfBins > this.numberOfBinsSpinButton.Maximum)
			{
				this.numberOfBinsSpinButton.Maximum = numberOfBins;
			}
			this.NumberOfBins = numberOfBins;
		}
		#endregion

		#region Protected methods

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the number of bins.
		/// </summary>
		public int NumberOfBins
		{
			get { return (int)this.numberOfBinsSpinButton.Value; }
			set
			{
				// Assigning a Value outside [Minimum, Maximum] to a NumericUpDown throws
				// ArgumentOutOfRangeException, so the value is clamped first. For example, 0
				// becomes 1 and 2000 becomes 1000 with the designer limits.
				value = Math.Max(value, (int)this.numberOfBinsSpinButton.Minimum);
				value = Math.Min(value, (int)this.numberOfBinsSpinButton.Maximum);
				this.numberOfBinsSpinButton.Value = value;
			}
		}
		#endregion

		#region Overrides

		/// <summary>
		/// After showing the form, select the number in the number of bins text box.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void NumberOfBinsDialog_Shown(object sender, EventArgs e)
		{
			// Selects the first four characters so typing replaces the value. Four digits cover
			// every value up to the designer maximum of 1000.
			this.numberOfBinsSpinButton.Select(0, 4);
		}
		#endregion
	}
}
