/*
 * Declares DayOfMonth on DatePartBase. It takes one date or time column and returns an Integer
 * with no output formatter or comparer. AddMethods creates the Date, DateTime and Time overloads.
 * A Time column yields all nulls in the base computation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Fixed method for the DayOfMonth function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DayOfMonthMethod : DatePartBase, IPublicMethod
	{
		/// <summary>
		/// Passing null for both the formatter and the comparer leaves the output properties empty.
		/// </summary>
		private DayOfMonthMethod(DataType inputType) : base("DayOfMonth", inputType, null, null)
		{
		}

		/// <inheritdoc />
		public string Description
		{
			get
			{
				return Resources.DayOfMonthMethod_Description;
			}
		}

		/// <inheritdoc />
		public string DisplayName
		{
			get
			{
				return Resources.DayOfMonthMethod_DisplayName;
			}
		}

        /// <summary>
        /// Each call appends three new instances, so repeated calls on one list add duplicates.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new DayOfMonthMethod(DataType.Date));
            dataMethods.Add(new DayOfMonthMethod(DataType.DateTime));
            dataMethods.Add(new DayOfMonthMethod(DataType.Time));
        }
	}
}
