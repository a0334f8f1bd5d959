/*
 * Declares FiscalQuarter through DatePartBase. Its arguments are a date or time value followed by
 * an integer, and it puts a QuarterFormatter on the Integer output. AddMethods creates the Date,
 * DateTime and Time overloads. The base computation uses only the first column, and Time input
 * gives nulls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Fixed method for the FiscalQuarter function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class FiscalQuarterMethod : DatePartBase, IPublicMethod
	{
		/// <summary>
		/// The explicit argument list replaces the default single column with the input type
		/// followed by an Integer. No comparer is set.
		/// </summary>
		private FiscalQuarterMethod(DataType inputType)
			: base("FiscalQuarter", inputType, new QuarterFormatter(), null, CalculationType.Columns(new[] { inputType, DataType.Integer }))
		{
		}

		/// <inheritdoc />
		public string Description
		{
			get
			{
				return Resources.FiscalQuarterMethod_Description;
			}
		}

		/// <inheritdoc />
		public string DisplayName
		{
			get
			{
				return Resources.FiscalQuarterMethod_DisplayName;
			}
		}

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new FiscalQuarterMethod(DataType.Date));
            dataMethods.Add(new FiscalQuarterMethod(DataType.DateTime));
            dataMethods.Add(new FiscalQuarterMethod(DataType.Time));
        }
    }
}
