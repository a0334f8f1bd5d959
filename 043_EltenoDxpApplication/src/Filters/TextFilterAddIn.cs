namespace Elteno.Dxp.Application.Filters
{
	using System;
	using System.Collections.Generic;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Application.Properties;

internal sealed class TextFilterAddIn : IFilterAddIn
	{
		/// <summary>
		/// Gets the type of the underlying model implementation.
		/// </summary>
		public Type ModelType
		{
			get { return typeof(TextFilter); }
		}

		/// <summary>
		/// Gets the globally unique type identifier for the filter model.
		/// </summary>
		public TypeIdentifier TypeId
		{
			get { return FilterTypeIdentifiers.TextFilter; }
		}

		/// <summary>
		/// Gets the displayed name of the filter.
		/// </summary>
		public string DisplayName
		{
			get { return Resources.TextFilterDisplayName; }
		}

		/// <summary>
		/// Gets the context menu name of the filter.
		/// </summary>
		public string ContextMenuName
		{
			get { return Resources.TextFilterContextMenuName; }
		}

		/// <summary>
		/// Gets the URL to the icon of the filter.
		/// </summary>
		/// <remarks>
		/// The URL is relative to the application's web cache directory.
		/// The icon should be represented in the <c>.png</c> (portable network graphics) format.
		/// </remarks>
		public string IconUrl
		{
			get { return "Images/Filters/TextFilter.png"; }
		}

		/// <summary>
		/// Creates a string representation of this object based on its state.
		/// </summary>
		/// <returns>A string representation of this object based on its state.</returns>
		public override string ToString()
		{
			return DisplayName;
		}

		/// <summary>
		/// Determines if this filter type can be used as a model for the requested columns or not.
		/// </summary>
		/// <param name="columns">The columns in question.</param>
		/// <returns><c>true</c> if this filter type can serve as a model, <c>false</c> otherwise.</returns>
		public bool CanBeModelFor(IList<DataColumn> columns)
		{
			// An empty column list returns true.
			foreach (DataColumn column in columns)
			{
				// Binned columns can never use a text filter.
				if (column.Properties.ColumnType == DataColumnType.Binned)
				{
					return false;
				}
            // Every column's table must support MATCH_TEXT for that column; one unsupported column
            // rules out the filter for the whole list.
            if (!column.Context.GetAncestor<DataTable>().Capabilites.SupportsMatchTextFunction(column))
            {
               return false;
            }
			}
			return true;
		}
	}
}
