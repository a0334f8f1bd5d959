/*
 * Holds a sort choice: a drop-down of keys plus an ascending or descending order, stored in a flag
 * that setting AscendingOrder mirrors onto the two radio buttons.
 */
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal partial class SortByControl : UserControl
	{
		private bool ascendingOrder;
		
		public SortByControl()
		{
			InitializeComponent();
			AscendingOrder = true;
		}

		internal bool AscendingOrder
		{
			get
			{
				return ascendingOrder;
			}
			set
			{
				ascendingOrder = value;
				SetSortingOrder(value);
			}
		}

		private void SetSortingOrder(bool ascending)
		{
			ascendingRadioButton.Checked = ascending;
			descendingRadioButton.Checked = !ascending;
		}
	}
}
