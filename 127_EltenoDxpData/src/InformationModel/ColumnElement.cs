/*
 * Represents a column of the information model. It is built either from a SOAP Column received
 * from the service or from parts already prepared, and ToInternalElement converts it back to a
 * SOAP Column. It holds a calculation, a filter and a list of aggregation expressions, each a
 * SourceColumnExpression over DataSourceColumn references, plus a data type and a drillable flag.
 * FindNamedParameters, IsUserDependent and ToInternalElement all walk the same three kinds of
 * expression.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;
using ColumnAggregationKey = Elteno.Dxp.Services.ZalviniaSoapServices.ColumnAggregationKey;
using DataSourceElementPath = Elteno.Dxp.Services.ZalviniaSoapServices.DataSourceElementPath;
using IMElement = Elteno.Dxp.Services.ZalviniaSoapServices.IMElement;
using Column = Elteno.Dxp.Services.ZalviniaSoapServices.Column;
using Filter = Elteno.Dxp.Services.ZalviniaSoapServices.Filter;

namespace Elteno.Dxp.Data.InformationModel
{
	internal sealed class ColumnElement : InformationModelElement
	{
		private readonly SourceColumnExpression calculation;

		private readonly SourceColumnExpression filter;

		private readonly ImmutableList<SourceColumnExpression> aggregations;

		private readonly ColumnElementDataType dataType;

		private readonly bool drillable;

		[DoNotUseOutsideAssembly]
		internal ColumnElement(Column column)
			: base(column)
		{
			// Aggregation keys are collected into an immutable list, which stays empty when the
			// service sends no keys.
			var aggregationsBuilder = new ImmutableListBuilder<SourceColumnExpression>(Array.Empty<SourceColumnExpression>());
			if (column.aggregationKeys != null)
			{
				foreach (ColumnAggregationKey key in column.aggregationKeys)
				{
					// A missing sourceColumns array becomes an empty list, so each expression
					// built here gets a non-null source column list.
					aggregationsBuilder.Add(new SourceColumnExpression(key.calculation, key.sourceColumns == null ? new List<DataSourceColumn>() : Convert(key.sourceColumns)));
				}
			}

			aggregations = aggregationsBuilder.Build();

			calculation = new SourceColumnExpression(column.calculation, column.sourceColumns == null ? new List<DataSourceColumn>() : Convert(column.sourceColumns));
			dataType = DataTypes.ConvertToColumnElementDataType(column.dataType);
			drillable = column.drillable;
			// A null filter expression is stored as an empty string, so this constructor never
			// leaves filter null. The second constructor can receive null, which the null checks
			// further down handle.
			filter = new SourceColumnExpression(column.filterExpression ?? string.Empty, column.filterColumns == null ? new List<DataSourceColumn>() : Convert(column.filterColumns));
		}

		internal ColumnElement(SourceColumnExpression calculation, SourceColumnExpression filter, IEnumerable<SourceColumnExpression> aggregations, ColumnElementDataType dataType, bool isDrillable, Guid id, string name, string description, IDictionary<string, string> properties, Guid parentId)
			: base(id, name, description, properties, parentId)
		{
			this.calculation = calculation;
			this.filter = filter;
			var aggregationsBuilder = new ImmutableListBuilder<SourceColumnExpression>(Array.Empty<SourceColumnExpression>());
			aggregationsBuilder.AddRange(aggregations);
			this.aggregations = aggregationsBuilder.Build();
			this.dataType = dataType;
			drillable = isDrillable;
		}

		public override ElementType ElementType
		{
			get { return ElementType.Column; }
		}

		public SourceColumnExpression Calculation
		{
			get { return calculation; }
		}

		public SourceColumnExpression Filter
		{
			get { return filter; }
		}

		public IList<SourceColumnExpression> Aggregations
		{
			get { return aggregations; }
		}

		public ColumnElementDataType DataType
		{
			get { return dataType; }
		}

		public bool IsDrillable
		{
			get { return drillable; }
		}

		[DoNotUseOutsideAssembly]
		internal override void FindNamedParameters(HashSet<string> parameters)
		{
			base.FindNamedParameters(parameters);
			// calculation and filter may be null when created through the second constructor;
			// DataSourceColumn, for example, passes a null filter. aggregations is never null
			// because both constructors build it.
			if (calculation != null)
			{
				calculation.FindNamedParameters(parameters);
			}

			if (filter != null)
			{
				filter.FindNamedParameters(parameters);
			}

			foreach (var aggregation in aggregations)
			{
				aggregation.FindNamedParameters(parameters);
			}
		}

		/// <inheritdoc />
		[DoNotUseOutsideAssembly]
		internal override bool IsUserDependent()
		{
			// Returns on the first user-dependent expression found, checking calculation, then
			// filter, then each aggregation in order.
			if (calculation != null && calculation.IsUserDependent())
			{
				return true;
			}

			if (filter != null && filter.IsUserDependent())
			{
				return true;
			}

			foreach (var aggregation in aggregations)
			{
				if (aggregation.IsUserDependent())
				{
					return true;
				}
			}

			return false;
		}

		private static IEnumerable<DataSourceColumn> Convert(DataSourceElementPath[] columnPaths)
		{
			List<DataSourceColumn> list = new List<DataSourceColumn>();

			foreach (DataSourceElementPath columnPath in columnPaths)
			{
				list.Add(new DataSourceColumn(columnPath));
			}

			return list;
		}

		[DoNotUseOutsideAssembly]
		internal override IMElement ToInternalElement()
		{
			Column column = new Column();
			// The base class fills the shared element fields first; only the column-specific
			// fields are set below.
			ToInternalElement(column);
			if (calculation != null)
			{
				column.calculation = calculation.Expression;
				column.sourceColumns = Convert(calculation.SourceColumns);
			}

			// When filter is null, filterExpression and filterColumns are not assigned here.
			if (filter != null)
			{
				column.filterExpression = filter.Expression;
				column.filterColumns = Convert(filter.SourceColumns);
			}

			// The array is sized to the aggregation count, so zero aggregations produce an empty
			// array rather than null.
			column.aggregationKeys = new ColumnAggregationKey[aggregations.Count];
			for (int i = 0; i < aggregations.Count; i++)
			{
				column.aggregationKeys[i] = new ColumnAggregationKey();
				column.aggregationKeys[i].calculation = aggregations[i].Expression;
				column.aggregationKeys[i].sourceColumns = Convert(aggregations[i].SourceColumns);
			}

			column.dataType = DataTypes.Convert(dataType);
			column.drillable = drillable;

			return column;
		}

		/// <summary>
		/// Maps each DataSourceColumn back to its DataSourceElementPath, the reverse of the Convert
		/// overload above.
		/// </summary>
		private static DataSourceElementPath[] Convert(IEnumerable<DataSourceColumn> items)
		{
			var retval = new List<DataSourceElementPath>();
			foreach (var item in items)
			{
				retval.Add(item.ToDataSourceElementPath());
			}

			return retval.ToArray();
		}
	}
}
