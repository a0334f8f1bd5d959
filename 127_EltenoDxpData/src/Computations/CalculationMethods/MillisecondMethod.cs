/*
 * Declares Millisecond through DatePartBase, with no formatter or comparer on its Integer output.
 * AddMethods registers Date, DateTime and Time overloads, each keyed Millisecond$ plus its input
 * type. Time input yields a null column in the base computation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Fixed method for the Millisecond function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class MillisecondMethod : DatePartBase, IPublicMethod
	{
		/// <summary>
		/// The constructor is private, and null formatter and comparer values leave the output
		/// properties unset.
		/// </summary>
		private MillisecondMethod(DataType inputType) : base("Millisecond", inputType, null, null)
		{
		}

		/// <inheritdoc />
		public string Description
		{
			get
			{
				return Resources.MillisecondMethod_Description;
			}
		}

		/// <inheritdoc />
		public string DisplayName
		{
			get
			{
				return Resources.MillisecondMethod_DisplayName;
			}
		}

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new MillisecondMethod(DataType.Date));
            dataMethods.Add(new MillisecondMethod(DataType.DateTime));
            dataMethods.Add(new MillisecondMethod(DataType.Time));
        }
	}
}
