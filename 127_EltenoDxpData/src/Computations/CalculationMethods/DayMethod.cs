/*
 * Declares the Day date part function through DatePartBase, with no formatter or comparer on its
 * Integer output. AddMethods registers Date, DateTime and Time overloads. For Time input, the base
 * column computation returns all nulls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Fixed method for the Day function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DayMethod : DatePartBase, IPublicMethod
	{
		/// <summary>
		/// The constructor is private, so the three overloads come only from AddMethods.
		/// </summary>
		private DayMethod(DataType inputType) : base("Day", inputType, null, null)
		{
		}

		/// <inheritdoc />
		public string Description
		{
			get
			{
				return Resources.DayMethod_Description;
			}
		}

		/// <inheritdoc />
		public string DisplayName
		{
			get
			{
				return Resources.DayMethod_DisplayName;
			}
		}

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new DayMethod(DataType.Date));
            dataMethods.Add(new DayMethod(DataType.DateTime));
            dataMethods.Add(new DayMethod(DataType.Time));
        }
	}
}
