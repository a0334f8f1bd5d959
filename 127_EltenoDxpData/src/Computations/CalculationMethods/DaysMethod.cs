/*
 * Defines Days, which takes one TimeSpan column and returns the whole-days part of each value as
 * an integer. The base is given RemoveNullValues, so the row calculation reads the value directly
 * without a null check.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// The fixed method for the Days(TimeSpan) function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DaysMethod : RowMethod<int>
	{
		/// <summary>
		/// Constructs a new instance of <see cref="DaysMethod"/>.
		/// </summary>
		public DaysMethod() : base("Days", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(new[] { DataType.TimeSpan }))
		{
		}

		/// <inheritdoc />
		public override string DisplayName
		{
			get
			{
				return Resources.DaysMethod_DisplayName;
			}
		}

		/// <inheritdoc />
		public override string Description
		{
			get
			{
				return Resources.DaysMethod_Description;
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
		/// The key is the bare name Days.
		/// </summary>
		internal override string QueryOperatorName => Name;

		/// <inheritdoc />
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
			Justification = "No-fault code - Parameter is checked by Validation.ThrowIfEmpty.")]
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<int> result)
		{
			// This is a direct cast, so an argument that is not a DataValue<TimeSpan> throws
			// InvalidCastException here.
			var timeSpan = (DataValue<TimeSpan>) arguments[0];
			// TimeSpan.Days is the days part, truncated toward zero. One day and 23 hours gives 1,
			// and minus 36 hours gives -1.
			result.ValidValue = timeSpan.ValidValue.Days;
		}
	}
}
