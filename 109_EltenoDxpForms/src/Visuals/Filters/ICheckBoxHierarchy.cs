/*
 * Declares the context that a filter control's context menu works against: a liveness flag, the
 * filter handle, the filter panel and the selection helper. For check-box hierarchy filters, it
 * adds queries and selection commands for search results and negated paths.
 */
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals.Filters;

namespace Elteno.Dxp.Forms.Visuals.Filters
{
	[DoNotUseOutsideAssembly]
	internal interface IFilterControlContextMenuContext
	{
		bool IsAlive { get; }

		FilterHandle FilterHandle
		{
			get;
		}

		FilterPanel FilterPanel
		{
			get;
		}

		FilterSelectionHelper FilterSelectionHelper
		{
			get;
		}
	}

	[DoNotUseOutsideAssembly]
	internal interface ICheckBoxHierarchyFilterControlContextMenuContext : IFilterControlContextMenuContext
	{
		bool HasSelectedValue
		{
			get;
		}

		bool HasSearchResult
		{
			get;
		}

		void DeselectNegatedPath();
		void SelectSearchResult();
		void DeselectSearchResult();
		void SelectNegatedSearchResult();
		void DeselectNegatedSearchResult();
	}
}
