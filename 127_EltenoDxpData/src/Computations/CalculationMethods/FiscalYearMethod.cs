/*
 * Declares FiscalYear through DatePartBase, with a date or time value and an integer as arguments
 * and an Integer result that has no formatter or comparer. AddMethods registers the Date, DateTime
 * and Time overloads, each keyed FiscalYear$ plus its input type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Fixed method for the FiscalYear function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class FiscalYearMethod : DatePartBase, IPublicMethod
	{
		/// <summary>
		/// This uses the explicit argument-list constructor, so the second argument is declared as
		/// an Integer.
		/// </summary>
		private FiscalYearMethod(DataType inputType)
			: base("FiscalYear", inputType, null, null, CalculationType.Columns(new[] { inputType, DataType.Integer }))
		{
		}

		/// <inheritdoc />
		public string Description
		{
			get
			{
				return Resources.FiscalYearMethod_Description;
			}
		}

		/// <inheritdoc />
		public string DisplayName
		{
			get
			{
				return Resources.FiscalYearMethod_DisplayName;
			}
		}

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new FiscalYearMethod(DataType.Date));
            dataMethods.Add(new FiscalYearMethod(DataType.DateTime));
            dataMethods.Add(new FiscalYearMethod(DataType.Time));
        }
    }
}
