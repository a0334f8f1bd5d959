/*
 * Defines Milliseconds, which takes one TimeSpan column and returns each value's milliseconds part
 * as an integer. The base is given RemoveNullValues, so the row calculation reads the value
 * directly.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// The fixed method for the Milliseconds(TimeSpan) function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class MillisecondsMethod : RowMethod<int>
    {
		/// <summary>
		/// Constructs a new instance of <see cref="MillisecondsMethod"/>.
		/// </summary>
		public MillisecondsMethod() : base("Milliseconds", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(new[] { DataType.TimeSpan }))
		{
		}

		/// <inheritdoc />
		public override string DisplayName
		{
			get
			{
				return Resources.MillisecondsMethod_DisplayName;
			}
		}

		/// <inheritdoc />
		public override string Description
		{
			get
			{
				return Resources.MillisecondsMethod_Description;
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
        /// The key is the bare name Milliseconds.
        /// </summary>
        internal override string QueryOperatorName => Name;

        /// <inheritdoc />
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
			Justification = "No-fault code - Parameter is checked by Validation.ThrowIfEmpty.")]
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<int> result)
		{
			// This is a direct cast, so an argument that is not a DataValue<TimeSpan> throws
			// InvalidCastException.
			var timeSpan = (DataValue<TimeSpan>) arguments[0];
			// TimeSpan.Milliseconds is the part below one second, not the total. 1.5 seconds gives
			// 500, and the range is -999 to 999.
			result.ValidValue = timeSpan.ValidValue.Milliseconds;
		}
	}
}
