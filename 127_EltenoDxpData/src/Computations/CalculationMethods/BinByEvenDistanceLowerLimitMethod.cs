using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations.Internals;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// This method returns the lower limit of a binned value using an increment, first endpoint, and last endpoint of the endpoint columns.
	/// Arguments:
	/// 1. Numeric column to bin.
	/// 2. Start value
	/// 3. Bin size
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class BinByEvenDistanceLowerLimitMethod : NcfeMethodBase
	{
		private readonly DataType inputType;
		private readonly int argumentCount;

		/// <summary>
		/// argumentCount is passed through to CalculationType.Columns and decides which of the two
		/// operator names is used.
		/// </summary>
		private BinByEvenDistanceLowerLimitMethod(DataType inputType, int argumentCount)
			: base("_InternalBinByEvenDistanceLowerLimit", GetResultType(inputType), CalculationType.Columns(inputType, argumentCount))
		{
			this.inputType = inputType;
			this.argumentCount = argumentCount;
		}

		/// <summary>
		/// Set to <b>true</b> indicating that the method only use values in the row it is computed for.
		/// </summary>
		/// <seealso cref="IPublicMethod.RowBased"/>
		public override bool RowBased => true;

		internal override IList<string> ColumnPropertiesUsed => new List<string> { "Formatter" };

		internal override string QueryOperatorName
		{
			get {
				// Any value other than 2 takes the "3" name, so callers should pass only 2 or 3.
				if (argumentCount == 2)
				{
					return "BinByEvenDistance2_BinLowerLimit$" + inputType;
				}
				else
				{
					return "BinByEvenDistance3_BinLowerLimit$" + inputType;
				}
			}
		}
		
		/// <summary>
		/// Adds the defined methods to the given list of methods.
		/// </summary>
		/// <param name="dataMethods">The methods that should have the new ones added to it.</param>
		public static void AddMethods(List<DataMethod> dataMethods, int argumentCount)
		{
			// Registers one instance for each numeric input type for the given argumentCount.
			// Callers invoke this once for each supported count.
			dataMethods.Add(new BinByEvenDistanceLowerLimitMethod(DataType.SingleReal, argumentCount));
			dataMethods.Add(new BinByEvenDistanceLowerLimitMethod(DataType.Real, argumentCount));
			dataMethods.Add(new BinByEvenDistanceLowerLimitMethod(DataType.Integer, argumentCount));
			dataMethods.Add(new BinByEvenDistanceLowerLimitMethod(DataType.Currency, argumentCount));
			dataMethods.Add(new BinByEvenDistanceLowerLimitMethod(DataType.LongInteger, argumentCount));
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
