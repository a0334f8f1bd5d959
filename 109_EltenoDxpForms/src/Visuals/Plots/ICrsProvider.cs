/*
 * Declares a dialog for choosing a coordinate system; ShowDialog returns nothing, so its outcome
 * is read through DialogResult and SelectedCoordinateSystem.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	internal interface ICrsProvider
	{
		ProjectionItem SelectedCoordinateSystem { get; }

		DialogResult DialogResult { get; set; }

		void ShowDialog();
	}
}
