using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// Accepts a set of columns only when each one offers its distinct values cheaply and has fewer
	/// than MaxItems of them.
	/// </summary>
	internal sealed class CheckBoxFilterAddIn : IFilterAddIn
	{
		/// <summary>
		/// the maximum number of items supported for this type of filter
		/// </summary>
		public const int MaxItems = 100;

		/// <summary>
		/// Gets the type of column supported by this add-in
		/// </summary>
		public System.Type ModelType
		{
			get { return typeof(CheckBoxFilter); }
		}

		/// <summary>
		/// Gets the type identifier for this add-in.
		/// </summary>
		public TypeIdentifier TypeId
		{
			get { return FilterTypeIdentifiers.CheckBoxFilter; }
		}

		/// <summary>
		/// Gets the display name for this add-in.
		/// </summary>
		public string DisplayName
		{
			get { return Properties.Resources.CheckBoxFilterDisplayName; }
		}

		/// <summary>
		/// Gets the display name for this add-in as it will be shown in context menus and toolbar dropdowns.
		/// </summary>
		public string ContextMenuName
		{
			get { return Properties.Resources.CheckBoxFilterContextMenuName; }
		}

		/// <summary>
		/// Gets the icon associated with this add-in.
		/// </summary>
		public string IconUrl
		{
			get { return "Images/Filters/CheckBoxFilter.png"; }
		}

		/// <summary>
		/// Returns the display name for this add-in
		/// </summary>
		/// <returns>Display name</returns>
		public override string ToString()
		{
			return DisplayName;
		}

		/// <summary>
		/// Determines whether this add-in can be used to filter a given set of columns.
		/// </summary>
		/// <param name="columns">Columns to check</param>
		/// <returns>True if this add-in can be used to filter a given set of columns</returns>
		public bool CanBeModelFor(IList<DataColumn> columns)
		{
			// An empty column list passes every check and returns true.
			foreach (DataColumn column in columns)
			{
				// Every column must support distinct values; one column without them rejects the
				// whole set.
				if (column.Values.SupportsDistinctValues)
				{
					// Avoid materializing distinct keys of external columns
					if (column.Values.IsExternal && !column.Values.IsDistinctKeysMaterialized)
					{
						return false;
					}
					// A null DistinctKeys2 does not reject the column, since null compared to
					// false is not equal; only a known count of MaxItems or more rejects it.
					if (column.Values.DistinctKeys2?.HasCountLessThan(MaxItems) == false)
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			return true;
		}
	}
}
