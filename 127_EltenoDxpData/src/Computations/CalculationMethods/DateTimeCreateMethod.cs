/*
 * Defines the DateTime function, which builds a DateTime from seven integer columns: year, month,
 * day, hour, minute, second and millisecond. The base is given RemoveNullValues. Any combination
 * of components that DateTime rejects gives a null row instead of an exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// The fixed method for the DateTime function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DateTimeCreateMethod : RowMethod<DateTime>
	{
		/// <summary>
		/// Constructs a new instance of <see cref="DateTimeCreateMethod"/>.
		/// </summary>
		public DateTimeCreateMethod() : base("DateTime", "Elteno", DataType.DateTime, MethodProperties.RemoveNullValues, SpecifyArgumentTypes())
		{
		}

		/// <inheritdoc />
		public override string Description
		{
			get
			{
				return Resources.DateTimeMethod_Description;
			}
		}

		/// <inheritdoc />
		public override string Section
		{
			get
			{
				// The function is listed among the conversion functions, in the same section as
				// Date, rather than under date and time functions.
				return Sections.ConversionFunctions;
			}
		}

		/// <inheritdoc />
		public override string DisplayName
		{
			get
			{
				return Resources.DateTimeMethod_DisplayName;
			}
		}

		/// <summary>
		/// The key is the bare name DateTime, because only one signature exists.
		/// </summary>
		internal override string QueryOperatorName => Name;

		/// <inheritdoc />
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<DateTime> result)
		{
			try
			{
				var year = arguments[0] as DataValue<int>;
				var month = arguments[1] as DataValue<int>;
				var day = arguments[2] as DataValue<int>;
				var hour = arguments[3] as DataValue<int>;
				var minute = arguments[4] as DataValue<int>;
				var second = arguments[5] as DataValue<int>;
				var millisecond = arguments[6] as DataValue<int>;
				// Each component must be in range for DateTime, for example hour 0 to 23 and
				// millisecond 0 to 999. An hour of 24 throws ArgumentOutOfRangeException, which is
				// caught below.
				result.ValidValue = new DateTime(year.ValidValue, month.ValidValue, day.ValidValue, hour.ValidValue, minute.ValidValue, second.ValidValue, millisecond.ValidValue);
			}
			catch (ArgumentException)
			{
				// Only this row becomes null, and the rest of the column is still computed.
				result.SetNullValue();
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
			Justification = "No-fault code - Parameter is checked by Validation.ThrowIfEmpty.")]
		private static ImmutableList<CalculationType> SpecifyArgumentTypes()
		{
			// The seven integers are in the same order the calculation reads them, indexes 0 to 6.
			return CalculationType.Columns(new[] { DataType.Integer, DataType.Integer , DataType.Integer, 
				DataType.Integer, DataType.Integer, DataType.Integer, DataType.Integer });
		}
	}
}
