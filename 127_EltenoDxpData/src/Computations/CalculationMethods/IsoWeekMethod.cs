/*
 * Declares the ISOWeek function through DatePartBase, with no formatter or comparer on its Integer
 * output. AddMethods registers Date, DateTime and Time overloads. The query key is replaced so
 * that it uses a different prefix and type text from the base.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Fixed method for the IsoWeek function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class IsoWeekMethod : DatePartBase, IPublicMethod
	{
		private IsoWeekMethod(DataType inputType) : base("ISOWeek", inputType, null, null)
		{
		}

		/// <inheritdoc />
		public string Description
		{
			get
			{
				return Resources.IsoWeekMethod_Description;
			}
		}

		/// <inheritdoc />
		public string DisplayName
		{
			get
			{
				return Resources.IsoWeekMethod_DisplayName;
			}
		}

		/// <summary>
		/// The prefix is IsoWeek, not the method name ISOWeek. The type text comes from the first
		/// declared argument's DataType.Name instead of inputType.ToString().
		/// </summary>
		internal override string QueryOperatorName => "IsoWeek$" + ArgumentTypes[0].DataType.Name;

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new IsoWeekMethod(DataType.Date));
            dataMethods.Add(new IsoWeekMethod(DataType.DateTime));
            dataMethods.Add(new IsoWeekMethod(DataType.Time));
        }
    }
}
