/*
 * Declares DatePart, which takes a string followed by a date or time value and returns an Integer.
 * There is one instance per input type. The class supplies metadata and a query key that includes
 * the input type. AddMethods registers the Date, DateTime and Time variants.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// The fixed method for the DatePart function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DatePartMethod : NcfeMethodBase, IPublicMethod
	{
		/// <summary>
		/// This field is read only by QueryOperatorName and matches the second declared argument
		/// type.
		/// </summary>
		private readonly DataType inputType;

		/// <summary>
		/// The declared arguments always put the string before the date or time value.
		/// </summary>
		internal DatePartMethod(DataType inputType)
			: base("DatePart", DataType.Integer, CalculationType.Columns(new[] { DataType.String, inputType }))
        {
			this.inputType = inputType;
        }

		/// <inheritdoc />
		public string DisplayName
		{
			get
			{
				return Resources.DatePartMethod_DisplayName;
			}
		}

		/// <inheritdoc />
		public string Description
		{
			get
			{
				return Resources.DatePartMethod_Description;
			}
		}

		/// <inheritdoc />
		public string Section
		{
			get
			{
				return Sections.DateAndTimeFunctions;
			}
		}

		/// <inheritdoc />
		public override bool RowBased
		{
			get { return true; }
		}

		internal override string QueryOperatorName
		{
			// The key is DatePart$ followed by the input type string, giving one key per overload.
			get { return Name + "$" + inputType?.ToString(); }
		}

        /// <summary>
        /// Adds three instances each time it is called. Calling it twice on the same list adds
        /// duplicates.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new DatePartMethod(DataType.Date));
            dataMethods.Add(new DatePartMethod(DataType.DateTime));
            dataMethods.Add(new DatePartMethod(DataType.Time));
        }
	}
}
