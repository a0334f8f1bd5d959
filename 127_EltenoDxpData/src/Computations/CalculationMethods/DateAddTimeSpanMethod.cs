/*
 * Adds a TimeSpan to a DateTime, Date or Time value and is registered as the + operator for those
 * three pairs, with both operand types written into the operator name. The span is added without
 * further adjustment, and a sum outside DateTime's range gives null.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	[DoNotUseOutsideAssembly]
	internal class DateAddTimeSpanMethod : RowMethod<DateTime>
	{
		private readonly DataType firstArgumentType;
		private readonly DataType secondArgumentType;
		public DateAddTimeSpanMethod(DataType firstArgumentType, DataType secondArgumentType) : base("DateAdd", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(firstArgumentType, secondArgumentType))
		{
			this.firstArgumentType = firstArgumentType;
			this.secondArgumentType = secondArgumentType;
		}
		public override string DisplayName => Properties.Resources.DateAddMethod_DisplayName;
		public override string Description => Properties.Resources.DateAddMethod_Description;
		public override string Section => Sections.DateAndTimeFunctions;
		internal override string QueryOperatorName => "+$" + firstArgumentType?.ToString() + "$" + secondArgumentType?.ToString();
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new DateAddTimeSpanMethod(DataType.DateTime, DataType.TimeSpan));
			dataMethods.Add(new DateAddTimeSpanMethod(DataType.Date, DataType.TimeSpan));
			dataMethods.Add(new DateAddTimeSpanMethod(DataType.Time, DataType.TimeSpan));
		}
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<DateTime> result)
		{
			DateTime date = ((DataValue<DateTime>)arguments[0]).ValidValue;
			TimeSpan span = ((DataValue<TimeSpan>)arguments[1]).ValidValue;
			try
			{
				// DateTime plus TimeSpan throws ArgumentOutOfRangeException when the sum leaves
				// the representable range, and that case returns null.
				result.ValidValue = date + span;
			}
			catch (ArgumentOutOfRangeException)
			{
				result.SetNullValue();
			}
		}
	}
}
