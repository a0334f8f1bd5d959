using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;

using System.Collections.Generic;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// Implements an <see cref="IAddIn"/> for a <see cref="RadioButtonFilter"/>.
	/// </summary>
	internal sealed class RadioButtonFilterAddIn : IFilterAddIn
	{
		/// <summary>
		/// Max number of distinct items to show.
		/// </summary>
		public const int MaxItems = 100;

		/// <summary>
		/// Returns the type of the <see cref="RadioButtonFilter"/> model.
		/// </summary>
		public System.Type ModelType
		{
			get { return typeof(RadioButtonFilter); }
		}

		/// <summary>
		/// The type identifier for the <see cref="RadioButtonFilterAddIn"/> type.
		/// </summary>
		public TypeIdentifier TypeId
		{
			get { return FilterTypeIdentifiers.RadioButtonFilter; }
		}

		/// <summary>
		/// Returns the add-in name that will be displayed in the UI related to a <see cref="RadioButtonFilter"/>.
		/// </summary>
		public string DisplayName
		{
			get { return Properties.Resources.RadioButtonFilterDisplayName; }
		}

		/// <summary>
		/// Returns the context menu name that will be displayed in the UI
		/// </summary>
		public string ContextMenuName
		{
			get { return Properties.Resources.RadioButtonFilterContextMenuName; }
		}

		/// <summary>
		/// Returns an URL (optionally relative to the application executable), for an icon
		/// representing the add-in in the UI.
		/// </summary>
		public string IconUrl
		{
			get { return "Images/Filters/RadioButtonFilter.png"; }
		}

		/// <summary>
		/// Returns the name of the add-in.
		/// </summary>
		public override string ToString()
		{
			return this.DisplayName;
		}

		/// <summary>
		/// A radio-button filter needs distinct values for every column and fewer than 100 of them;
		/// an empty list is accepted.
		/// </summary>
		public bool CanBeModelFor(IList<DataColumn> columns)
		{
			foreach (DataColumn dc in columns)
			{
				if (dc.Properties.ColumnType == DataColumnType.Tags) return false;
				if (!dc.Values.SupportsDistinctValues) return false;
				// An external column counts only when its distinct keys are already materialized.
				if (dc.Values.IsExternal && !dc.Values.IsDistinctKeysMaterialized) return false;
				// Distinct keys that are not yet loaded (null) do not rule a column out; only a
				// confirmed count of 100 or more does.
				if (dc.Values.DistinctKeys2?.HasCountLessThan(MaxItems) == false) return false;
			}
			return true;
		}
	}
}
