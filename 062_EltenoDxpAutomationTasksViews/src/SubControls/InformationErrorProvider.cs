/*
 * Error provider that shows an information icon and never blinks. Each of the three constructors
 * applies these same two settings after calling the matching ErrorProvider base constructor.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Automation.Tasks.Views.SubControls
{
	[DoNotUseOutsideAssembly]
	internal class InformationErrorProvider : ErrorProvider
	{
		public InformationErrorProvider()
		{
			this.Icon = Resources.NotificationInformation;
			this.BlinkStyle = ErrorBlinkStyle.NeverBlink;
		}

		public InformationErrorProvider(ContainerControl parentControl)
			: base(parentControl)
		{
			this.Icon = Resources.NotificationInformation;
			this.BlinkStyle = ErrorBlinkStyle.NeverBlink;
		}

		public InformationErrorProvider(IContainer container)
			: base(container)
		{
			this.Icon = Resources.NotificationInformation;
			this.BlinkStyle = ErrorBlinkStyle.NeverBlink;
		}
	}
}
