using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using STSS = Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Data.InformationModel {
	/// <summary>
	/// Represents a reusable filter element.
	/// </summary>
	sealed class FilterElement : InformationModelElement{
		private readonly SourceColumnExpression filter;

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterElement"/> class.
		/// </summary>
		/// <param name="expression"></param>
		/// <param name="id"></param>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="properties"></param>
		/// <param name="parentId"></param>
		public FilterElement(
			SourceColumnExpression expression,
			Guid id,
			string name,
			string description,
			IDictionary<string, string> properties,
			Guid parentId) : base(id, name, description, properties, parentId) {

			this.filter = expression;
		}

		[DoNotUseOutsideAssembly]
		internal FilterElement(STSS.Filter filter)
			: base(filter) {
			// A filter without columns from the server still yields an expression with an empty
			// column list.
			List<DataSourceColumn> filterColumns = new List<DataSourceColumn>();
			if (filter.filterColumns != null) {
				foreach (DataSourceElementPath linkColumn in filter.filterColumns) {
					filterColumns.Add(new DataSourceColumn(linkColumn));
				}
			}
			this.filter = new SourceColumnExpression(filter.filterExpression, filterColumns);
		}

		/// <summary>
		/// Gets the filter of this filter element.
		/// </summary>
		public SourceColumnExpression Filter {
			get { return filter; }
		}

		/// <summary>
		/// Gets the element type of this element.
		/// </summary>
		public override ElementType ElementType {
			get { return Elteno.Dxp.Data.InformationModel.ElementType.Filter; }
		}

		[DoNotUseOutsideAssembly]
		internal override void FindNamedParameters(HashSet<string> parameters) {
			// Parameters from the base element are collected before those used inside the filter
			// expression.
			base.FindNamedParameters(parameters);
			filter.FindNamedParameters(parameters);
		}

		[DoNotUseOutsideAssembly]
		internal override bool IsUserDependent() {
			// Only the filter expression decides user dependence; base element state is not
			// consulted.
			return filter.IsUserDependent();
		}

		[DoNotUseOutsideAssembly]
		internal override IMElement ToInternalElement() {
			STSS.Filter internalFilter = new STSS.Filter();
			// Fills the shared element fields before the filter-specific ones are set.
			ToInternalElement(internalFilter);
			internalFilter.filterExpression = filter.Expression;
			List<DataSourceElementPath> filterColumns = new List<DataSourceElementPath>();
			foreach (DataSourceColumn filterColumn in filter.SourceColumns) {
				filterColumns.Add(filterColumn.ToDataSourceElementPath());
			}
			// Always sends an array, empty when the filter has no source columns.
			internalFilter.filterColumns = filterColumns.ToArray();

			return internalFilter;
		}
	}
}
