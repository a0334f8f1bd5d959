using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Filters
{
	/// <summary>
	/// Extensions methods operating on <see cref="FilterPanel"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class FilterPanelExtensions
	{
		/// <summary>
		/// Get the filter handle for the specified data column name.
		/// </summary>
		/// <param name="filterPanel">Filter panel.</param>
		/// <param name="dataManager">Data manager.</param>
		/// <param name="columnName">Column name.</param>
		/// <returns>The filter handle for the specified data column if one exists, otherwise null.</returns>
		public static FilterHandle GetFilterHandle(this FilterPanel filterPanel, DataManager dataManager, string columnName)
		{
			FilterHandle filterHandle = null;
			// If the column name does not resolve, null is returned rather than an exception.
			if (dataManager.TryGetDataColumnFromColumnName(columnName, out DataColumn dataSelectorColumn))
			{
				filterHandle = filterPanel.GetFilterHandle(dataSelectorColumn);
			}

			return filterHandle;
		}

		/// <summary>
		///  Returns all Filters found in the provided list of string that can be parsed into a valid document node id.
		///  The enumerable will ignore any GUIDs that does not exist in the document node context.
		/// </summary>
		/// <param name="filterPanel">Filter panel in which to search for filters.</param>
		/// <param name="ids">List of node ids.</param>
		/// <returns>List of found filters.</returns>
		public static IEnumerable<Filter> GetFilters(this FilterPanel filterPanel, IEnumerable<string> ids)
		{
			// Guid.Parse throws on a malformed id. Parsing is deferred, so the exception only
			// surfaces while enumerating, and the ids before it will already have been yielded.
			foreach (var id in ids.Select(Guid.Parse))
			{
				if (filterPanel.TryGetFilterHandle(id, out var handle))
				{
					yield return handle.FilterReference;
				}
			}
		}

		/// <summary>
		/// Tries to get a <see cref="FilterBase"/> by its Guid.
		/// </summary>
		/// <param name="panel">FilterPanel object.</param>
		/// <param name="id">Filter's Guid.</param>
		/// <param name="filter">Output filter.</param>
		/// <returns>True if a FilterBase was found, false if not.</returns>
		public static bool TryGetFilter(this FilterPanel panel, Guid id, out FilterBase filter)
		{
			if (panel.TryGetFilterHandle(id, out var handle))
			{
				filter = handle.FilterReference.FilterBase;
				return true;
			}

			filter = null;
			return false;
		}

		/// <summary>
		/// Tries to get a <see cref="FilterBase"/> by its string representation of Guid.
		/// </summary>
		/// <param name="panel">FilterPanel object.</param>
		/// <param name="id">Filter's Guid string.</param>
		/// <param name="filter">Output filter.</param>
		/// <returns>True if a FilterBase was found, false if not.</returns>
		public static bool TryGetFilter(this FilterPanel panel, string id, out FilterBase filter)
		{
			// Malformed or null text returns false instead of throwing, unlike GetFilters.
			var parsed = Guid.TryParse(id, out var parsedId);
			if (!parsed)
			{
				filter = null;
				return false;
			}

			return panel.TryGetFilter(parsedId, out filter);
		}

		/// <summary>
		/// Tries to get a <see cref="FilterHandle"/> by its Guid.
		/// </summary>
		/// <param name="panel">FilterPanel object.</param>
		/// <param name="id">Filter's Guid.</param>
		/// <param name="handle">Output handle.</param>
		/// <returns>True if a filter handle was found, false if not.</returns>
		public static bool TryGetFilterHandle(this FilterPanel panel, Guid id, out FilterHandle handle)
		{
			// An id that belongs to a group rather than a handle is found, but this still returns
			// false.
			var item = panel.GetFilterGroupItemById(id);
			if (item != null)
			{
				handle = item as FilterHandle;
				return handle != null;
			}

			handle = null;
			return false;
		}

		/// <summary>
		/// Tries to get a <see cref="FilterGroup"/> by its Guid.
		/// </summary>
		/// <param name="panel">FilterPanel object.</param>
		/// <param name="id">Filter's Guid.</param>
		/// <param name="group">Output group.</param>
		/// <returns>True if a group was found, false if not.</returns>
		public static bool TryGetGroup(this FilterPanel panel, Guid id, out FilterGroup group)
		{
			group = panel.GetFilterGroupItemById(id) as FilterGroup;
			return group != null;
		}
	}
}
