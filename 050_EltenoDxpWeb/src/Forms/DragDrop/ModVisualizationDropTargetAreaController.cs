/*
 * Adds drop targets for a mod visualization from the axes that its trusted mod definition
 * declares. Each declared axis that has a drop target and exists on the mod gets a target. The
 * color axis gets one when the definition gives it a drop target.
 */
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Json;
using System;

namespace Elteno.Dxp.Web.Forms.DragDrop
{
	internal class ModVisualizationDropTargetAreaController : VisualizationDropTargetAreaController<ModVisualization>
	{
		public ModVisualizationDropTargetAreaController(ModVisualization visualization) : base(visualization)
		{
		}

		protected override void AddDataColumnDropTargets(ModVisualization mod, DropTargetArea area, string displayText, JsonBundle dragEventArgs)
		{
			base.AddDataColumnDropTargets(mod, area, displayText, dragEventArgs);

			Action<IDataAxis, string, string> addAxisTargetMethod = area.CreateAddAxisTargetMethod(mod, displayText, mod.Data.DataTableReference, dragEventArgs);
			// With no mod reference or no trusted definition, only the base targets remain.
			ExecutableModDefinition trustedModDefinition = mod.ModReference?.ModDefinition.GetTrustedModDefinition();

			if (trustedModDefinition is null)
				return;

			foreach (ExecutableModDefinition.AxisDefinition axisDef in trustedModDefinition.Axes)
			{
				// Axes without a drop target, or whose name the mod cannot resolve to an axis, are
				// skipped.
				if (axisDef.DropTarget != null && mod.TryGetModAxis(axisDef.Name, out ModAxis modAxis))
				{
					// The icon name is parsed as a predefined icon; an unknown name falls back to
					// the add-new KPI chart icon.
					string path = Enum.TryParse<DropTargetIcon.Predefined>(axisDef.DropTarget.Icon, out DropTargetIcon.Predefined icon) ?
						DropTargetIcon.GetPath(icon)
						: "Images/DropTargets/AddNew-KPI-chart.svg";

					addAxisTargetMethod.Invoke(modAxis, path, axisDef.DropTarget.Description);
				}
			}

			ExecutableModDefinition.ModColorAxis colorAxis = trustedModDefinition.ColorAxis;
			if (colorAxis?.DropTarget != null)
			{
				// For the color axis, an unparsable icon name falls back to the predefined color
				// icon.
				string path = Enum.TryParse<DropTargetIcon.Predefined>(colorAxis.DropTarget.Icon, out DropTargetIcon.Predefined icon) ?
					DropTargetIcon.GetPath(icon)
					: DropTargetIcon.GetPath(DropTargetIcon.Predefined.Color);

				addAxisTargetMethod.Invoke(mod.ColorAxis, path, colorAxis.DropTarget.Description);
			}
		}
	}
}
