using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// Abstraction of a filter object to be used for filtering data on clients.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[Serializable]
	public sealed class Filter : DocumentNode, ISearchablePropertyContainer, INamable, ILookupPropertyName
	{
		private readonly UndoableProperty<FilterBase> filterBase;

		/// <summary>
		/// Contains public instance properties for the <see cref="Filter"/> class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// TypeId below shares this same name object, so listeners of TypeId are notified
			/// whenever the whole underlying filter is replaced.
			/// </summary>
			internal static readonly PropertyName FilterBase = CreatePropertyName("FilterBase");
			/// <summary>
			///  Gets a property name that conveys details of changes in the <see cref="FilterBase.TypeId"/>
			///  property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName TypeId = FilterBase;

			/// <summary>
			///  Gets a property name that conveys details of changes in the <see cref="Name"/>
			///  property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Name = CreatePropertyName("Name");

			/// <summary>
			///  Gets a property name that conveys details of changes in the <see cref="Modified"/>
			///  property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Modified = CreatePropertyName("Modified");

			/// <summary>
			///  Gets a property name that conveys details of changes in the
			///  <see cref="FilteredRows"/>
			///  property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName FilteredRows = CreatePropertyName("FilteredRows");
		}

		/// <summary>
		/// Gets or sets the user visible identifier to of the filter object.
		/// </summary>
		[ApiVersion("2.0")]
		public string Name
		{
			[ApiVersion("2.0")]
			get
			{
				return this.NameComputer();
			}

			[ApiVersion("2.0")]
			set
			{
				// A filter with no bound column ignores the new name, and Name keeps returning
				// null.
				if (this.DataColumn != null)
				{
					this.DataColumn.Name = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the unique type identifier of the underlying filter.
		/// </summary>
		[ApiVersion("2.0")]
		public TypeIdentifier TypeId
		{
			[ApiVersion("2.0")]
			get
			{
				return this.FilterBase.TypeId;
			}

			[ApiVersion("2.0")]
			set
			{
				// Null is rejected before the check below, which would otherwise compare against
				// null and give a less specific error.
				Robustness.ValidateArgumentNotNull("TypeId", value);

				var validTypes = new List<TypeIdentifier>();
				validTypes.Add(FilterTypeIdentifiers.CheckBoxFilter);
				validTypes.Add(FilterTypeIdentifiers.ItemFilter);
				validTypes.Add(FilterTypeIdentifiers.RadioButtonFilter);
				validTypes.Add(FilterTypeIdentifiers.RangeFilter);
				validTypes.Add(FilterTypeIdentifiers.TextFilter);
				validTypes.Add(FilterTypeIdentifiers.ListBoxFilter);

				// The hierarchy kind is accepted only when this filter already is one, so a column
				// filter can never be switched into a hierarchy filter, while a hierarchy filter
				// may be recreated as its own kind or switched to any column kind.
				if (this.TypeId == FilterTypeIdentifiers.CheckBoxHierarchyFilter)
				{
					validTypes.Add(FilterTypeIdentifiers.CheckBoxHierarchyFilter);
				}

				if (!validTypes.Contains(value))
				{
					throw new ArgumentException("Cannot set the Identifier to value: " + value);
				}

				// The column is read from the current filter, whether it is a column filter or a
				// hierarchy filter.
				DataColumn dataColumn = this.DataColumnReference;
				// Replacing the filter goes through the undoable property, so a type switch is
				// recorded like any other edit and the old filter with its state is discarded, not
				// converted.
				this.FilterBase = CreateFilter(value, dataColumn);
			}
		}

		internal FilterBase FilterBase
		{
			get
			{
				return this.filterBase.Value;
			}

			set
			{
				this.filterBase.Value = value;
			}
		}

		internal bool CanBeReset
		{
			get
			{
				return this.FilterBase.CanBeReset;
			}
		}

		/// <summary>
		/// Returns true if a user has modified a filter.
		/// </summary>
		[ApiVersion("2.0.3")]
		public bool Modified
		{
			[ApiVersion("2.0.3")]
			get
			{
				return this.FilterBase.Modified;
			}
		}

		internal bool IncludeInBookmarkWhenNotModified
		{
			get
			{
				return this.FilterBase.IncludeInBookmarkWhenNotModified;
			}
		}

		internal bool ModifiedSymbols
		{
			
			get
			{
				return this.FilterBase.ModifiedSymbols;
			}
		}

		/// <summary>
		/// Gets the index set that was resulted from the underlying filter.
		/// </summary>
		[ApiVersion("2.0")]
		public IndexSet FilteredRows
		{
			
			[ApiVersion("2.0")]
			get
			{
				return this.FilterBase.FilteredRows;
			}
		}

		internal Selection FilterSelection
		{
			get
			{
				return this.FilterBase.FilterSelection;
			}
		}

		/// <summary>
		/// The underlying filter is built from the identifier; see CreateFilter for the accepted
		/// kinds and the errors thrown.
		/// </summary>
		internal Filter(TypeIdentifier identifier, DataColumn dataColumn)
		{
			base.CreateProperty<FilterBase>(PropertyNames.FilterBase, out this.filterBase, CreateFilter(identifier, dataColumn));
		}

		/// <summary>
		/// Wraps an existing filter and binds it to the column; a filter that is neither a column
		/// nor a hierarchy filter keeps no column reference.
		/// </summary>
		internal Filter(FilterBase filterBase, DataColumn dataColumn)
		{
			base.CreateProperty<FilterBase>(PropertyNames.FilterBase, out this.filterBase, filterBase);

			ColumnFilter colFilter = this.As<ColumnFilter>();
			if (colFilter != null)
			{
				colFilter.DataColumnReference = dataColumn;
			}

			HierarchyFilter hierarchyFilter = this.As<HierarchyFilter>();
			if (hierarchyFilter != null)
			{
				hierarchyFilter.DataColumnReference = dataColumn;
			}
		}

		/// <summary>
		/// Only the wrapped filter is persisted; the name and column are read back through it.
		/// </summary>
		internal Filter(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{
			base.DeserializeProperty(info, context, PropertyNames.FilterBase, out this.filterBase);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			base.SerializeProperty(info, context, this.filterBase);
		}

		/// <summary>
		/// Returns the underlying filter cast to the specified type.
		/// Does not do any type validation whether the filter can be cast or not.
		/// </summary>
		/// <typeparam name="T">The type which this underlying filter should be cast to.</typeparam>
		/// <returns>A value of the specified generic type</returns>
		[ApiVersion("2.0")]
		public T As<T>() where T : FilterBase
		{
			// Returns null when the filter is not of type T, so callers must check the result.
			return this.FilterBase as T;
		}
		
		/// <summary>
		/// Resets the filter to its default state.
		/// </summary>
		[ApiVersion("2.0")]
		public void Reset()
		{
			this.FilterBase.Reset();
		}

		/// <summary>
		/// Returns a string representation of the filter object.
		/// </summary>
		/// <returns>The string representation of the filter.</returns>
		[ApiVersion("2.0")]
		public override string ToString()
		{
			return this.FilterBase.ToString();
		}
		
		internal DataColumn DataColumnReference
		{
			get
			{
				ColumnFilter columnFilter = this.FilterBase as ColumnFilter;
				if (columnFilter != null)
				{
					return columnFilter.DataColumnReference;
				}

				HierarchyFilter hierarchyFilter = this.FilterBase as HierarchyFilter;
				if (hierarchyFilter != null)
				{
					return hierarchyFilter.DataColumnReference;
				}

				return null;
			}
		}

		internal string GetFilteringDescription()
		{
			return this.FilterBase.GetFilteringDescription();
		}

		internal FilterCollection FilterCollection
		{
			get
			{
				return this.Context.GetAncestor<FilterCollection>();
			}
		}

		internal string NameWithoutLineBreaks
		{
			get
			{
				return ReplaceLineBreaks(this.NameComputer());
			}
		}

		/// <summary>
		/// Every line break form is turned into one space, for example "A\r\nB\rC" becomes "A B C";
		/// the CRLF pair is handled first so it yields one space rather than two.
		/// </summary>
		private static string ReplaceLineBreaks(string str)
		{
			if (String.IsNullOrEmpty(str))
			{
				return str;
			}

			str = str.Replace("\r\n", "\n");
			str = str.Replace("\r", "\n");
			str = str.Replace("\n", " ");
			return str;
		}

		private string NameComputer()
		{
			if (this.DataColumn != null)
			{
				return this.DataColumn.Name;
			}

			return null;
		}

		internal bool ScrollIntoView
		{
			get
			{
				bool result;
				// The flag lives only in the current transaction context and reads as false when
				// it was never set there.
				if (TransactionContext.TryGetInfo(this, "ScrollIntoView", out result))
				{
					return result;
				}

				return false;
			}

			set
			{
				TransactionContext.SetInfo(this, "ScrollIntoView", value);
			}
		}

        private DataColumn DataColumn
        {
            get
            {
                ColumnFilter columnFilter = this.As<ColumnFilter>();
                if (columnFilter != null)
                {
                    return columnFilter.DataColumnReference;
                }

                HierarchyFilter hierarchyFilter = this.As<HierarchyFilter>();
                if (hierarchyFilter != null)
                {
                    return hierarchyFilter.DataColumnReference;
                }

                return null;
            }
        }

		private static FilterBase CreateFilter(TypeIdentifier identifier, DataColumn dataColumn)
		{
			Robustness.ValidateArgumentNotNull("identifier", identifier);

			if (FilterTypeIdentifiers.CheckBoxFilter.Equals(identifier))
			{
				return new CheckBoxFilter(dataColumn);
			}

			if (FilterTypeIdentifiers.CheckBoxHierarchyFilter.Equals(identifier))
			{
				// Requires the column to sit inside a DataTable; a null column or one without a
				// table ancestor throws here.
				DataTable dt = dataColumn.Context.GetAncestor<DataTable>();
				// External cube tables get both construction flags turned on, other tables both
				// turned off.
				if (dt.IsExternalCube)
				{
					return new CheckBoxHierarchyFilter(dataColumn, true, true);
				}
				else
				{
					return new CheckBoxHierarchyFilter(dataColumn, false, false);
				}
			}

			if (FilterTypeIdentifiers.ItemFilter.Equals(identifier))
			{
				return new ItemFilter(dataColumn);
			}

			if (FilterTypeIdentifiers.RadioButtonFilter.Equals(identifier))
			{
				return new RadioButtonFilter(dataColumn);
			}

			if (FilterTypeIdentifiers.RangeFilter.Equals(identifier))
			{
				return new RangeFilter(dataColumn);
			}

			if (FilterTypeIdentifiers.TextFilter.Equals(identifier))
			{
				return new TextFilter(dataColumn);
			}

			if (FilterTypeIdentifiers.ListBoxFilter.Equals(identifier))
			{
				return new ListBoxFilter(dataColumn);
			}

			// Reached for any identifier not listed above, which also covers anything let through
			// by the TypeId setter's list.
			throw new ArgumentException("The supplied identifier is not one of the constants declared in class FilterTypeIdentifiers.");
		}

		/// <summary>
		/// INTERNAL!! DO NOT CALL!! DO NOT USE!!
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal string GetFilteringDescriptionForPrintAndExport()
		{
			return this.FilterBase.GetFilteringDescriptionForPrintAndExport();
		}

		/// <summary>
		/// Maps internal change names to the public ones on this wrapper, then also passes on
		/// whatever the underlying filter reports for the same change.
		/// </summary>
		internal IEnumerable<KeyValuePair<DocumentNode, PropertyName>> GetEventTargets(DocumentNode changedNode, PropertyName propertyName)
		{
			// Just forward the property name. This map is only here to translate to the public property names.
			if (propertyName == FilterBase.PropertyNames.Modified)
			{
				yield return new KeyValuePair<DocumentNode, PropertyName>(this, PropertyNames.Modified);
			}
			else if (propertyName == FilterBase.PropertyNames.FilteredRows)
			{
				yield return new KeyValuePair<DocumentNode, PropertyName>(this, PropertyNames.FilteredRows);
			}
			else if (propertyName == DataColumn.PropertyNames.Name
				|| propertyName == ColumnFilter.PropertyNames.DataColumnReference
				|| propertyName == HierarchyFilter.PropertyNames.DataColumnReference)
			{
				yield return new KeyValuePair<DocumentNode, PropertyName>(this, PropertyNames.Name);
			}

			// get the event targets from the FilterBase and yield those.
			IEnumerable<KeyValuePair<DocumentNode, PropertyName>> eventTargets =
				this.FilterBase.GetEventTargets(changedNode, propertyName);
			foreach (KeyValuePair<DocumentNode, PropertyName> eventTarget in eventTargets)
			{
				yield return eventTarget;
			}
		}

		/// <summary>
		/// Only the three public names resolve here; any other string gives null.
		/// </summary>
		PropertyName ILookupPropertyName.Get(string name)
		{
			if (name == Filter.PropertyNames.Modified.Internals.Name)
			{
				return PropertyNames.Modified;
			}

			if (name == Filter.PropertyNames.FilteredRows.Internals.Name)
			{
				return PropertyNames.FilteredRows;
			}

			if (name == Filter.PropertyNames.Name.Internals.Name)
			{
				return PropertyNames.Name;
			}

			return null;
		}

		/// <summary>
		/// Gets the value of the specified property.
		/// <para>
		/// The supported property names are:
		/// </para>
		/// <para>
		/// <b>FilterType</b> - The display name of the filter type.
		/// </para>
		/// <para>
		/// <b>Status</b> - If the filter has been modified, the value is <see langword="modified"/>.
		/// </para>
		/// <para>
		/// <b>DataTable</b> - The name of the data table that this filter is currently filtering.
		/// </para>
		/// </summary>
		/// <param name="propertyName">The name of the property whose value is to be retrieved.</param>
		/// <returns>Some value, either <see langword="null"/> or an instance of the property type</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="propertyName"/> is null</exception>
		[ApiVersion("2.0")]
		public object GetPropertyValue(string propertyName)
		{
			// Null and empty names are both rejected, although the documented exception names only
			// null.
			Robustness.ValidateArgumentNotNullOrEmptyString("PropertyName", propertyName);

			if (propertyName.Equals("FilterType", StringComparison.OrdinalIgnoreCase))
			{
				return this.TypeId.DisplayName;
			}

			// Status
			if (propertyName.Equals("status", StringComparison.OrdinalIgnoreCase))
			{
				// Returns a one element list rather than a string, and null when nothing is marked
				// as modified.
				if (this.ModifiedSymbols)
				{
					List<object> status = new List<object>();
					status.Add("modified");
					return status;
				}
				return null;
			}

			// BoundDataTable
			if (propertyName.Equals("datatable", StringComparison.OrdinalIgnoreCase))
			{
				DataColumn boundDataColumn = this.DataColumn;
				if (boundDataColumn == null)
				{
					return null;
				}

				// The column may be detached from any table, in which case there is no table name
				// to report.
				DataTable boundDataTable = boundDataColumn.Context.GetAncestor<DataTable>();
				if (boundDataTable == null)
				{
					return null;
				}

				return boundDataTable.Name;
			}

			// Any name not handled above is answered by the specific filter kind.
			return this.FilterBase.GetPropertyValue(propertyName);
		}

		/// <summary>
		/// Returns whether or not the given property is supported by the document node or not.
		/// <para>
		/// The supported property names are:
		/// </para>
		/// <para>
		/// <b>FilterType</b> - The display name of the filter type.
		/// </para>
		/// <para>
		/// <b>Status</b> - If the filter has been modified, the value is <see langword="modified"/>.
		/// </para>
		/// <para>
		/// <b>DataTable</b> - The name of the data table that this filter is currently filtering.
		/// </para>
		/// </summary>
		/// <param name="propertyName">The name of the property.</param>
		/// <returns><see langword="true"/> if the filter contains the specified property; otherwise, <see langword="false"/>.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="propertyName"/> is null</exception>
		[ApiVersion("2.0")]
		public bool HasPropertyValue(string propertyName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("PropertyName", propertyName);

			if (propertyName.Equals("FilterType", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			// Status
			if (propertyName.Equals("status", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			// BoundDataTable
			if (propertyName.Equals("datatable", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			return this.FilterBase.HasPropertyValue(propertyName);
		}
	}
}
