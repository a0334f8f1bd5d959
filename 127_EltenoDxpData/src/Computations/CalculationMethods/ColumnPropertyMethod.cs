/*
 * Builds the row-based ColumnProperty methods, each taking a column plus a string and returning a
 * string, listed under property functions with no query operator name.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	[DoNotUseOutsideAssembly]
	internal class ColumnPropertyMethod : NcfeMethodBase, IPublicMethod
	{
		public ColumnPropertyMethod(DataType dataType, DataType columnType)
			: base("ColumnProperty", dataType, CalculationType.Columns(columnType, DataType.String))
		{
		}

		public string DisplayName { get { return "ColumnProperty"; } }

		public string Description { get { return Properties.Resources.ColumnProperty_Description; } }

		public string Section { get { return Sections.PropertyFunctions; } }

		/// <summary>
		/// Adds one method per entry in DataType.AvailableDataTypes, so N available types give N
		/// overloads that differ only in their first argument type.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			foreach (DataType type in DataType.AvailableDataTypes)
			{
				dataMethods.Add(new ColumnPropertyMethod(DataType.String, type));
			}
		}

		/// <inheritdoc/>
		public override bool RowBased
		{
			get { return true; }
		}

		internal override string QueryOperatorName
		{
			get
			{
				return null;
			}
		}
	}
}
