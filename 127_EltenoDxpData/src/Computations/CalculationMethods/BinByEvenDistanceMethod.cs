using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations.Internals;
using System;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// This method bins numeric numbers based on an increment and two endpoints.
	/// Arguments:
	/// 1. Numeric column to bin.
	/// 2. Start value
	/// 3. Bin size
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class BinByEvenDistanceMethod : NcfeMethodBase, IPublicMethod
	{
		private readonly DataType inputType;
		private readonly int argumentCount;

		/// <summary>
		/// Returns the bin name as a String. argumentCount is passed through to
		/// CalculationType.Columns and selects the operator name.
		/// </summary>
		private BinByEvenDistanceMethod(DataType inputType, int argumentCount): base("BinByEvenDistance", DataType.String, CalculationType.Columns(inputType, argumentCount))
		{
			this.inputType = inputType;
			this.argumentCount = argumentCount;
		}

		/// <summary>
		/// Set to <b>true</b> indicating that the method only use values in the row is it computed for.
		/// </summary>
		/// <seealso cref="Elteno.Dxp.Data.Computations.IPublicMethod.RowBased"/>
		public override bool RowBased => true;

		/// <summary>
		/// Gets the default description of the method.
		/// </summary>
		/// <seealso cref="Elteno.Dxp.Data.Computations.IPublicMethod.Description"/>
		public string Description => Resources.BinByEvenDistanceMethod_Description;

		/// <summary>
		/// Gets the section of the method.
		/// </summary>
		/// <seealso cref="Elteno.Dxp.Data.Computations.IPublicMethod.Section"/>
		public string Section => Computations.Sections.BinningFunctions;

		/// <summary>
		/// Gets the syntax of the method.
		/// </summary>
		/// <seealso cref="Elteno.Dxp.Data.Computations.IPublicMethod.DisplayName"/>
		public string DisplayName => Resources.BinByEvenDistanceMethod_DisplayName;

		/// <summary>
		/// The dependency on the 'Formatter' property.
		/// </summary>
		internal override IList<string> ColumnPropertiesUsed => new List<string> { "Formatter" };

		internal override string QueryOperatorName
		{
			get
			{
				// Any value other than 2 takes the "3" name, so callers should pass only 2 or 3.
				// For example, argumentCount 2 with Real gives "BinByEvenDistance2_BinName$"
				// followed by the type.
				if (argumentCount == 2)
				{
					return "BinByEvenDistance2_BinName$" + inputType;
				}
				else
				{
					return "BinByEvenDistance3_BinName$" + inputType;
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
			// These must match the types registered for the limit methods.
			dataMethods.Add(new BinByEvenDistanceMethod(DataType.Real, argumentCount));
			dataMethods.Add(new BinByEvenDistanceMethod(DataType.Integer, argumentCount));
			dataMethods.Add(new BinByEvenDistanceMethod(DataType.Currency, argumentCount));
			dataMethods.Add(new BinByEvenDistanceMethod(DataType.LongInteger, argumentCount));
			dataMethods.Add(new BinByEvenDistanceMethod(DataType.SingleReal, argumentCount));
		}
	}
}
