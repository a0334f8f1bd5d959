/*
 * Defines DateTimeNow, a function with no arguments that returns the current local date and time
 * as a DateTime. It reports itself as constant through IsConstantCore, and each row evaluation
 * reads the system clock.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// The fixed method for the DateTime Now () function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DateTimeNowMethod : RowMethod<DateTime>
	{
		/// <summary>
		/// Constructs a new instance of <see cref="DateTimeNowMethod"/>.
		/// </summary>
		public DateTimeNowMethod()
			: base("DateTimeNow", "Elteno", DataType.DateTime, MethodProperties.None, ImmutableList<CalculationType>.Empty)
		{
		}

		/// <inheritdoc />
		public override string Description
		{
			get
			{
				return Resources.DateTimeNowMethod_Description;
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

		/// <inheritdoc />
		public override string DisplayName
		{
			get
			{
				return Resources.DateTimeNowMethod_DisplayName;
			}
		}

		internal override string QueryOperatorName => Name;

		/// <summary>
		/// The method reports itself as constant because it has no arguments and does not depend on
		/// any row, even though its value changes from call to call.
		/// </summary>
		internal override bool IsConstantCore()
		{
			return true;
		}

		/// <inheritdoc />
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<DateTime> result)
		{
			// DateTime.Now is the machine's local time, not UTC.
			result.ValidValue = DateTime.Now;
		}
	}
}
