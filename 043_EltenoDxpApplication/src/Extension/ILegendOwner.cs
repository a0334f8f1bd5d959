/*
 * Legend visibility that can be read and set, plus a trigger tied to that setting.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
	[ApiVersion("3.0.0")]
	public interface ILegendOwner
	{
		bool LegendVisible { [ApiVersion("3.0.0")] get; [ApiVersion("3.0.0")] set; }

		Trigger LegendVisibleTrigger { [ApiVersion("3.0.0")] get; }
	}
}
