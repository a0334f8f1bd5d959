/*
 * Implements the clipboard interface by passing text to ClipboardHelper.TrySetText with a true
 * flag.
 */
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web;
namespace Elteno.Dxp.Forms
{
	[DoNotUseOutsideAssembly]
	internal sealed class ClipboardImpl : IClipboard
	{
		public void SetText(string text)
		{
			ClipboardHelper.TrySetText(text, true);
		}
	}
}
