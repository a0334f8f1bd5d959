using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// Representing a RangeFilterAddIn
	/// </summary>
	internal sealed class RangeFilterAddIn : IFilterAddIn
	{
		#region IFilterAddIn Members

		/// <summary>
		/// Returns the type of the model for this filter add-in, RangeFilter.
		/// </summary>
		/// <returns>Returns the type of the model for this filter add-in, RangeFilter.</returns>
		public Type ModelType
		{
			get { return typeof(RangeFilter); }
		}

		/// <summary>
		/// Returns the unique type id for the filter editor
		/// </summary>
		public Elteno.Dxp.Framework.DocumentModel.TypeIdentifier TypeId
		{
			get { return FilterTypeIdentifiers.RangeFilter; }
		}

		/// <summary>
		/// Gets the display name of the add-in.
		/// </summary>
		/// <returns>The display name of the add-in.</returns>
		public string DisplayName
		{
			get
			{
				return Resources.RangeFilterDisplayName;
			}
		}

		/// <summary>
		/// Gets the context menu name of the add-in.
		/// </summary>
		/// <returns>The context menu of the add-in.</returns>
		public string ContextMenuName
		{
			get
			{
				return Resources.RangeFilterContextMenuName;
			}
		}

		/// <summary>
		/// Gets the URI to the icon that will be used as thumbnail for the data panel.
		/// </summary>
		/// <returns>The URI to the icon.</returns>
		public string IconUrl
		{
			// This is a relative path string returned as-is.
			get { return "Images/Filters/RangeFilter.png"; }
		}

		/// <summary>
		/// Returns a string representation for this object instance.
		/// </summary>
		/// <returns>Returns the display name of the filter type.</returns>
		public override string ToString()
		{
			// The add-in shows its localized display name wherever it is converted to text, such
			// as in lists.
			return DisplayName;
		}

		/// <summary>
		/// This method determine if RangeFilter can filter the columns.
		/// </summary>
		/// <param name="columns">The columns to be filtered.</param>
		/// <returns>True if RangeFilter can filter the column(s).</returns>
		public bool CanBeModelFor(IList<DataColumn> columns)
		{
			// Every column must pass all three checks; the first failing column returns false. An
			// empty list skips the loop and returns true.
			foreach (var c in columns)
			{
				// Not supported on bound columns
				if (c.Properties.ColumnType == DataColumnType.Mask)
					return false;

				// Not supported if the column does not support min and max
				if (!c.Values.SupportsMinAndMax)
					return false;

				// Not supported for string columns in an open streaming database.
				var t = ((DocumentNode)c).Context.GetAncestor<DataTable>();
                // The string check comes last, so a column already rejected as variable or lacking
                // min and max never needs its table looked up.
                if (c.DataType == DataType.String && t.IsContinuousStreaming)
					return false;
			}

			// Reached only when no column was rejected, so a mixed selection qualifies only if
			// every column does.
			return true;
		}

		#endregion
	}
}
