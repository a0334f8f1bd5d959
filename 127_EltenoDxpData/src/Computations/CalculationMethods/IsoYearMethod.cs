using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Fixed method for the IsoYear function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class IsoYearMethod : DatePartBase, IPublicMethod
	{
		/// <summary>
		/// Declares the ISOYear function through DatePartBase, with an Integer result that has no
		/// formatter or comparer. AddMethods adds Date, DateTime and Time overloads.
		/// QueryOperatorName is replaced, so the key differs from the default pattern used by the
		/// other date parts.
		/// </summary>
		private IsoYearMethod(DataType inputType) : base("ISOYear", inputType, null, null)
		{
		}

		/// <inheritdoc />
		public string Description
		{
			get
			{
				return Resources.IsoYearMethod_Description;
			}
		}

		/// <inheritdoc />
		public string DisplayName
		{
			get
			{
				return Resources.IsoYearMethod_DisplayName;
			}
		}

        /// <summary>
        /// The prefix is IsoYear rather than the method name ISOYear, followed by the DataType.Name
        /// of the first declared argument.
        /// </summary>
        internal override string QueryOperatorName => "IsoYear$" + ArgumentTypes[0].DataType.Name;

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new IsoYearMethod(DataType.Date));
            dataMethods.Add(new IsoYearMethod(DataType.DateTime));
            dataMethods.Add(new IsoYearMethod(DataType.Time));
        }
    }
}
