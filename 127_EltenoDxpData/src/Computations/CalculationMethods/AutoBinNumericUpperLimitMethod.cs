using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// This method returns an upper limit of an endpoint bin defined by number of bins and a nice distance calculation in a bin column.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class AutoBinNumericUpperLimitMethod : NcfeMethodBase
	{
		private readonly DataType inputType;

		/// <summary>
		/// The leading underscore marks this as internal; unlike AutoBinNumericMethod, it is not
		/// registered as IPublicMethod. The arguments are the value column and an integer bin
		/// count.
		/// </summary>
		private AutoBinNumericUpperLimitMethod(DataType inputType)
			: base("_InternalAutoBinNumericUpperLimit", GetResultType(inputType), CalculationType.Columns(inputType, DataType.Integer))
		{
			this.inputType = inputType;
		}

		/// <summary>
		/// Set to <b>false</b> indicating that the method creates a binned column.
		/// </summary>
		/// <seealso cref="Elteno.Dxp.Data.Computations.IPublicMethod.RowBased"/>
		public override bool RowBased => false;

		internal override IList<string> ColumnPropertiesUsed => new List<string> { "Formatter" };

		/// <summary>
		/// Appending the input type gives one distinct operator for each registered numeric type.
		/// </summary>
		internal override string QueryOperatorName => "BinByNiceDistance_BinUpperLimit$" + inputType;
		
		/// <summary>
		/// Adds the defined methods to the given list of methods.
		/// </summary>
		/// <param name="dataMethods">The methods that should have the new ones added to it.</param>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			// Registers one instance for each numeric input type. These should stay in line with
			// AutoBinNumericMethod and the lower-limit method.
			dataMethods.Add(new AutoBinNumericUpperLimitMethod(DataType.SingleReal));
			dataMethods.Add(new AutoBinNumericUpperLimitMethod(DataType.Real));
			dataMethods.Add(new AutoBinNumericUpperLimitMethod(DataType.Integer));
			dataMethods.Add(new AutoBinNumericUpperLimitMethod(DataType.Currency));
			dataMethods.Add(new AutoBinNumericUpperLimitMethod(DataType.LongInteger));
		}

		// Internal data types are respectively endpoint column type.
		private static DataType GetResultType(DataType dataType)
		{
			if (dataType == DataType.Integer || dataType == DataType.LongInteger)
			{
				return DataType.Real;
			}
			else
			{
				return dataType;
			}
		}
	}
}
