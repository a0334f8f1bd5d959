/*
 * Supplies style sheet text together with a document model Trigger.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Styles
{
	internal interface IStyleSheetProvider
	{
		string GetStyleSheetText();

		Trigger GetStyleSheetTrigger();
	}
}
