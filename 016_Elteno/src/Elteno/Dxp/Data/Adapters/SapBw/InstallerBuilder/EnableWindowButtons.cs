/*
 * Immutable set of three enable flags that a wizard step raises so the window can enable its back,
 * next and cancel buttons.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder
{
	using Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder.Properties;

	internal sealed class EnableWindowButtons
	{
		internal EnableWindowButtons(bool enableButton1, bool enableButton2, bool enableCancel)
		{
			this.Button1 = enableButton1;
			this.Button2 = enableButton2;
			this.Cancel = enableCancel;
		}

		internal bool Button1
		{
			get;
		}

		internal bool Button2
		{
			get;
		}

		internal bool Cancel
		{
			get;
		}
	}
}
