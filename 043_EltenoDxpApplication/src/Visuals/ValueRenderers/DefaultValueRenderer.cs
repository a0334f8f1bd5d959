/*
 * Falls back to showing a value as text: a BLOB value gets only a tooltip with
 * Resources.RendererMissing, while anything else, including a null DataValue, is shown as its
 * FormattedValue.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
	internal class DefaultValueRenderer : ValueRenderer
	{
		internal DefaultValueRenderer()
		{

		}

		protected override void RenderCore(ValueRendererSettings rendererSettings, ValueRendererArgs renderingArgs, ValueRendererResult renderingResult)
		{
			if (renderingArgs.DataValue != null && renderingArgs.DataValue.ValidValue is BinaryLargeObject)
			{
				renderingResult.SetTooltip(Resources.RendererMissing);
			}
			else
			{
				renderingResult.SetText(renderingArgs.FormattedValue);
			}
		}
	}
}
