/*
 * Defines Hours, which takes one TimeSpan column and returns each value's hours part as an
 * integer. The base is given RemoveNullValues, so the row calculation reads the value directly.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// The fixed method for the Hours(TimeSpan) function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class HoursMethod : RowMethod<int>
	{
		/// <summary>
		/// Constructs a new instance of <see cref="HoursMethod"/>.
		/// </summary>
		public HoursMethod() : base("Hours", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(new[] { DataType.TimeSpan }))
		{
		}

		/// <inheritdoc />
		public override string DisplayName
		{
			get
			{
				return Resources.HoursMethod_DisplayName;
			}
		}

		/// <inheritdoc />
		public override string Description
		{
			get
			{
				return Resources.HoursMethod_Description;
			}
		}

		/// <inheritdoc />
		public override string Section
		{
			get
			{
				return Sections.DateAndTimeFunctions;
			}
		}

		/// <summary>
		/// The key is the bare name Hours.
		/// </summary>
		internal override string QueryOperatorName => Name;

		/// <inheritdoc />
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
			Justification = "No-fault code - Parameter is checked by Validation.ThrowIfEmpty.")]
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<int> result)
		{
			// This is a direct cast, so an argument of any other value type throws
			// InvalidCastException.
			var timeSpan = (DataValue<TimeSpan>) arguments[0];
			// TimeSpan.Hours is the hours part, not the total hours. One day and 5 hours gives 5,
			// not 29, and the range is -23 to 23.
			result.ValidValue = timeSpan.ValidValue.Hours;
		}

    }
}
