using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// Implements an <see cref="IAddIn"/> for a <see cref="ListBoxFilter"/>.
	/// </summary>
	internal sealed class ListBoxFilterAddIn : IFilterAddIn
	{
		/// <summary>
		/// Returns the type of the <see cref="ListBoxFilter"/> model.
		/// </summary>
		public System.Type ModelType
		{
			get { return typeof(ListBoxFilter); }
		}

		/// <summary>
		/// The type identifier for the <see cref="ListBoxFilterAddIn"/> type.
		/// </summary>
		public TypeIdentifier TypeId
		{
			get { return FilterTypeIdentifiers.ListBoxFilter; }
		}

		/// <summary>
		/// Returns the add-in name that will be displayed in the UI related to a <see cref="ListBoxFilter"/>.
		/// </summary>
		public string DisplayName
		{
			get { return Properties.Resources.ListBoxFilterDisplayName; }
		}

		/// <summary>
		/// Returns the context menu name that will be displayed in the UI
		/// </summary>
		public string ContextMenuName
		{
			get { return Properties.Resources.ListBoxFilterContextMenuName; }
		}

		/// <summary>
		/// Returns an URL (optionally relative to the application executable), for an icon
		/// representing the add-in in the UI.
		/// </summary>
		public string IconUrl
		{
			get { return "Images/Filters/ListBoxFilter.png"; }
		}

		/// <summary>
		/// Returns the name of the add-in.
		/// </summary>
		public override string ToString()
		{
			return this.DisplayName;
		}

		/// <summary>
		/// A list-box filter suits any column set except one that has a term-cloud column; an empty
		/// list is accepted.
		/// </summary>
		public bool CanBeModelFor(IList<DataColumn> columns)
		{
			foreach (DataColumn dc in columns)
			{
				// One term-cloud column rules out the whole set, so the loop stops at the first
				// one.
				if (dc.Properties.ColumnType == DataColumnType.Tags) return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Holds the user preference for how many lines a list-box filter shows, filed under Filters /
	/// ListBoxFilter.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(3, 0)]
	internal sealed class ListBoxFilterSizeSettings : PreferenceBase
	{
		public ListBoxFilterSizeSettings()
		{
			// The preference starts at 7 lines and is kept between 1 and 1000; it is stored per
			// user under the key "NumberOfLinesInListBoxFilter".
			this.numberOfLinesInListBoxFilter = this.AddPreference<int>(new PreferenceProperty<int>("NumberOfLinesInListBoxFilter", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, 7, 1, 1000));
		}

		public int NumberOfLinesInListBoxFilter
		{
			get
			{
				return this.numberOfLinesInListBoxFilter.Value;
			}
			set
			{
				this.numberOfLinesInListBoxFilter.Value = value;
			}
		}

		public override string Category
		{
			get
			{
				return "Filters";
			}
		}

		public override string SubCategory
		{
			get
			{
				return "ListBoxFilter";
			}
		}

		private readonly PreferenceProperty<int> numberOfLinesInListBoxFilter;
	}
}
