/*
 * Registers the item filter as a filter type, supplying its model type, identifier, display texts
 * and icon.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Filters
{
	internal sealed class ItemFilterAddIn : IFilterAddIn
	{
		/// <inheritdoc/>
		public Type ModelType => typeof(ItemFilter);

		/// <inheritdoc/>
		public TypeIdentifier TypeId => FilterTypeIdentifiers.ItemFilter;

		/// <inheritdoc/>
		public string DisplayName => Resources.ItemFilterDisplayName;

		/// <inheritdoc/>
		public string ContextMenuName => Resources.ItemFilterContextMenuName;

		/// <inheritdoc/>
		public string IconUrl => "Images/Filters/ItemFilter.png";

		/// <inheritdoc/>
		public override string ToString()
		{
			return DisplayName;
		}

		/// <summary>
		/// Accepts the columns only if none of them is a mask column, so an empty list is accepted.
		/// </summary>
		public bool CanBeModelFor(IList<DataColumn> columns)
		{
			foreach(var column in columns)
			{
				if (column.Properties.ColumnType == DataColumnType.Mask)
					return false;				
			}
			return true;
		}
	}
}
