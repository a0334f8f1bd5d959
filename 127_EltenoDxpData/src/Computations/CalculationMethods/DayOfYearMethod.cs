/*
 * Declares DayOfYear as a DatePartBase subclass with Integer output and neither a formatter nor a
 * comparer. AddMethods adds the Date, DateTime and Time overloads, each with its own DayOfYear$
 * key from the base. Time input yields a null column.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Fixed method for the DayOfYear function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DayOfYearMethod : DatePartBase, IPublicMethod
	{
		/// <summary>
		/// The constructor is private, and the base builds the single-column argument list from
		/// inputType.
		/// </summary>
		private DayOfYearMethod(DataType inputType) : base("DayOfYear", inputType, null, null)
		{
		}

		/// <inheritdoc />
		public string Description
		{
			get
			{
				return Resources.DayOfYearMethod_Description;
			}
		}

		/// <inheritdoc />
		public string DisplayName
		{
			get
			{
				return Resources.DayOfYearMethod_DisplayName;
			}
		}

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new DayOfYearMethod(DataType.Date));
            dataMethods.Add(new DayOfYearMethod(DataType.DateTime));
            dataMethods.Add(new DayOfYearMethod(DataType.Time));
        }
	}
}
