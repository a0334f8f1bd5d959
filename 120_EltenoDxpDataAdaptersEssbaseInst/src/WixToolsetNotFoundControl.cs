namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	/// <summary>
	/// First step when no WiX Toolset was found: the same folder choice as
	/// <see cref="WixToolsetFoundControl"/>, starting empty, with a text asking to install it.
	/// </summary>
	internal class WixToolsetNotFoundControl : WixToolsetFoundControl
	{
		internal WixToolsetNotFoundControl(InstallerBuilderModel model)
			: base(model, "WiX Toolset not found", "The installer is built with the WiX Toolset (version 3), but no installation of it was found. Install it, or select the bin folder of an installation below.")
		{
		}
	}
}
