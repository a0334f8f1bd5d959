using System.Collections.Generic;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// This method bins numeric numbers based on a nice distance calculation, and selected number of bins.
	/// Arguments:
	/// 1. Numeric column to bin.
	/// 2. Number of bins.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class AutoBinNumericMethod : NcfeMethodBase, IPublicMethod
	{
		private readonly DataType inputType;

		/// <summary>
		/// Returns the bin name as a String. The arguments are the numeric column and an integer
		/// bin count.
		/// </summary>
		private AutoBinNumericMethod(DataType inputType)
			: base("AutoBinNumeric", DataType.String, CalculationType.Columns(inputType, DataType.Integer))
		{
			this.inputType = inputType;
		}

		/// <summary>
		/// Set to <b>false</b> indicating that the method creates a binned column.
		/// </summary>
		/// <seealso cref="Elteno.Dxp.Data.Computations.IPublicMethod.RowBased"/>
		public override bool RowBased => false;

		/// <summary>
		/// Gets the default description of the method.
		/// </summary>
		/// <seealso cref="Elteno.Dxp.Data.Computations.IPublicMethod.Description"/>
		public string Description => Resources.BinByNiceDistanceMethod_Description;

		/// <summary>
		/// Gets the section of the method.
		/// </summary>
		/// <seealso cref="Elteno.Dxp.Data.Computations.IPublicMethod.Section"/>
		public string Section => Computations.Sections.BinningFunctions;

		/// <summary>
		/// Gets the syntax of the method.
		/// </summary>
		/// <seealso cref="Elteno.Dxp.Data.Computations.IPublicMethod.DisplayName"/>
		public string DisplayName => Resources.BinByNiceDistanceMethod_DisplayName;

		/// <summary>
		/// The dependency on the 'Formatter' property.
		/// </summary>
		internal override IList<string> ColumnPropertiesUsed => new List<string> { "Formatter" };

		/// <summary>
		/// Appending the input type gives one distinct operator for each registered numeric type.
		/// It shares the BinByNiceDistance prefix with the limit methods.
		/// </summary>
		internal override string QueryOperatorName => "BinByNiceDistance_BinName$" + inputType;
		
		/// <summary>
		/// Adds the defined methods to the given list of methods.
		/// </summary>
		/// <param name="dataMethods">The methods that should have the new ones added to it.</param>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			// Registers one instance for each numeric input type. These must match the types
			// registered for the limit methods.
			dataMethods.Add(new AutoBinNumericMethod(DataType.Real));
			dataMethods.Add(new AutoBinNumericMethod(DataType.Integer));
			dataMethods.Add(new AutoBinNumericMethod(DataType.Currency));
			dataMethods.Add(new AutoBinNumericMethod(DataType.LongInteger));
			dataMethods.Add(new AutoBinNumericMethod(DataType.SingleReal));
		}
	}
}
