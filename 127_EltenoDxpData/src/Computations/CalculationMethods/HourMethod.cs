/*
 * Declares Hour through DatePartBase and puts an HourFormatter on the Integer output. AddMethods
 * registers Date, DateTime and Time overloads. In the base column computation, Time input gives a
 * constant null column instead of hour values.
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
	/// Fixed method for the Hour function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class HourMethod : DatePartBase, IPublicMethod
	{
		/// <summary>
		/// The formatter is set and the comparer is left null, so only the Formatter property is
		/// stored.
		/// </summary>
		private HourMethod(DataType inputType) : base("Hour", inputType, new HourFormatter(), null)
		{
		}

		/// <inheritdoc />
		public string Description
		{
			get
			{
				return Resources.HourMethod_Description;
			}
		}

		/// <inheritdoc />
		public string DisplayName
		{
			get
			{
				return Resources.HourMethod_DisplayName;
			}
		}

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new HourMethod(DataType.Date));
            dataMethods.Add(new HourMethod(DataType.DateTime));
            dataMethods.Add(new HourMethod(DataType.Time));
        }
	}
}
