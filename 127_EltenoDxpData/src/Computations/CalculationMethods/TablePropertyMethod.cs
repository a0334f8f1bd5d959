/*
 * Declares the row-based DataTableProperty method, which takes one string column and returns a
 * value of the chosen data type (string by default). It has public display metadata and no query
 * operator name.
 */
using System;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	[DoNotUseOutsideAssembly]
	internal class TablePropertyMethod : NcfeMethodBase, IPublicMethod
	{
		public TablePropertyMethod() : this(DataType.String)
		{
		}

		/// <summary>
		/// Only the result type follows dataType; the single string argument is fixed.
		/// </summary>
		public TablePropertyMethod(DataType dataType)
			: base("DataTableProperty", dataType, CalculationType.Columns(DataType.String))
		{
		}

		public string DisplayName { get { return "DataTableProperty"; } }

		public string Description { get { return Properties.Resources.DataTableProperty_Description; } }

		public string Section { get { return Sections.PropertyFunctions; } }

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
