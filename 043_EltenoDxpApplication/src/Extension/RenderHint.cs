/*
 * Reason for rendering: display, transient display, export or print; Display is the default.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
	[ApiVersion("2.0")]
	public enum RenderHint
	{
		[ApiVersion("2.0")]
		Display,
		[ApiVersion("2.0")]
		TransientDisplay,
		[ApiVersion("2.0")]
		Export,
		[ApiVersion("2.0")]
		Print
	}
}
