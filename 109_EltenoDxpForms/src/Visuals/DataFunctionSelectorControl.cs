using System;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Lets the user pick one of the data functions of the document, by name.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataFunctionSelectorControl : UserControl
	{
		private readonly ListBox dataFunctionsListBox;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataFunctionSelectorControl"/> class with
		/// the data functions of <paramref name="dataManager"/>.
		/// </summary>
		public DataFunctionSelectorControl(DataManager dataManager)
		{
			Label label = new Label { Text = "Data function:", Dock = DockStyle.Top, AutoSize = true };
			this.dataFunctionsListBox = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Name", IntegralHeight = false };
			foreach (DataFunction dataFunction in dataManager.DataFunctions.OrderBy(function => function.Name))
			{
				this.dataFunctionsListBox.Items.Add(dataFunction);
			}

			this.dataFunctionsListBox.SelectedIndexChanged += (sender, e) => ConfigurationChanged?.Invoke(this, EventArgs.Empty);
			this.Controls.Add(this.dataFunctionsListBox);
			this.Controls.Add(label);
		}

		/// <summary>
		/// Occurs when the data function picked changes.
		/// </summary>
		public event EventHandler ConfigurationChanged;

		/// <summary>
		/// Gets or sets the data function picked; null when none is.
		/// </summary>
		public DataFunction DataFunction
		{
			get { return this.dataFunctionsListBox.SelectedItem as DataFunction; }
			set { this.dataFunctionsListBox.SelectedItem = value; }
		}

		/// <summary>
		/// Gets a value indicating whether a data function is picked.
		/// </summary>
		public bool IsValid
		{
			get { return this.DataFunction != null; }
		}
	}
}
