/*
 * Declares FiscalMonth through DatePartBase. Its arguments are a date or time value followed by an
 * integer, and it puts a MonthFormatter on the Integer output. AddMethods registers the Date,
 * DateTime and Time overloads. The base column computation reads only the first argument.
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
	/// Fixed method for the FiscalMonth function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class FiscalMonthMethod : DatePartBase, IPublicMethod
	{
		/// <summary>
		/// Uses the base constructor that takes an explicit argument list, so the default
		/// single-column list is replaced by the input type followed by an Integer.
		/// </summary>
		private FiscalMonthMethod(DataType inputType) : base("FiscalMonth", inputType, new MonthFormatter(), null,
            CalculationType.Columns(new[] { inputType, DataType.Integer }))
		{
		}

		/// <inheritdoc />
		public string Description
		{
			get
			{
				return Resources.FiscalMonthMethod_Description;
			}
		}

		/// <inheritdoc />
		public string DisplayName
		{
			get
			{
				return Resources.FiscalMonthMethod_DisplayName;
			}
		}

        /// <summary>
        /// Adds three overloads with the same name. They differ only in the type of the first
        /// argument.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new FiscalMonthMethod(DataType.Date));
            dataMethods.Add(new FiscalMonthMethod(DataType.DateTime));
            dataMethods.Add(new FiscalMonthMethod(DataType.Time));
        }
    }
}
