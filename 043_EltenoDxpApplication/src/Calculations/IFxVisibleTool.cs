using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// A document tool that is listed in the Fx panel, with its icon and a trigger that tells the
	/// panel when to check again whether the tool is enabled.
	/// </summary>
	internal interface IFxVisibleTool
	{
		/// <summary>
		/// Gets the path of the SVG icon shown for the tool in the Fx panel.
		/// </summary>
		string SvgIconPath { get; }

		/// <summary>
		/// Gets the trigger that fires when the enabled state of the tool may have changed.
		/// </summary>
		/// <param name="document">The document the tool works on.</param>
		Trigger GetEnabledTrigger(Document document);
	}
}
