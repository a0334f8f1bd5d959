/*
 * A row-based method, named AnalysisProperty unless a caller passes another name, that takes one
 * string column and returns a value of the given data type (string by default). It has no query
 * operator name.
 */
using System;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	[DoNotUseOutsideAssembly]
	internal class AnalysisPropertyMethod : NcfeMethodBase
	{
		public AnalysisPropertyMethod() : this(DataType.String)
		{
		}

		public AnalysisPropertyMethod(DataType dataType)
			: this(dataType, "AnalysisProperty")
		{
		}

		/// <summary>
		/// The argument list is fixed to one string column whatever dataType is, so only the result
		/// type varies.
		/// </summary>
		public AnalysisPropertyMethod(DataType dataType, string methodName)
			: base(methodName, dataType, CalculationType.Columns(DataType.String))
		{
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
