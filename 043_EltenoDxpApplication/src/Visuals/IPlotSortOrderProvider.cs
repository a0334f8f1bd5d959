/*
 * Lets a document node's sort order be set from a category mapper and watched through a trigger.
 */
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals
{
	internal interface IPlotSortOrderProvider
	{
		void SetSortOrder(DocumentNode target, CategoryMapper rowMapper);
		Trigger GetSortOrderTrigger(DocumentNode target);
	}
}
