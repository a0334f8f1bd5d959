/*
 * Declares DayOfWeek through DatePartBase. It puts a DayOfWeekFormatter and the shared
 * DayOfWeekComparer on the Integer output. That comparer adds 7 to day numbers below the current
 * culture's first day of week, so sorting follows the local week order. AddMethods registers Date,
 * DateTime and Time overloads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Fixed method for the DayOfWeek function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DayOfWeekMethod : DatePartBase, IPublicMethod
	{
		/// <summary>
		/// A new formatter is created for each overload, while the comparer is the single shared
		/// DayOfWeekComparer.Default.
		/// </summary>
		private DayOfWeekMethod(DataType inputType) : base("DayOfWeek", inputType, new DayOfWeekFormatter(), DayOfWeekComparer.Default)
		{
		}

		/// <inheritdoc />
		public string Description
		{
			get
			{
				return Resources.DayOfWeekMethod_Description;
			}
		}

		/// <inheritdoc />
		public string DisplayName
		{
			get
			{
				return Resources.DayOfWeekMethod_DisplayName;
			}
		}

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new DayOfWeekMethod(DataType.Date));
            dataMethods.Add(new DayOfWeekMethod(DataType.DateTime));
            dataMethods.Add(new DayOfWeekMethod(DataType.Time));
        }
	}
}
