/*
 * Implements the * operator for a real number times a time span, computed per row on the tick
 * count, with overflow giving null. It also supplies the insert-expression text and a query
 * operator name qualified by both argument types.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealTimesTimeSpanOperator : RowMethod<TimeSpan>, IInsertExpression, IPublicMethod
	{
		public RealTimesTimeSpanOperator()
			: base("*", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real, DataType.TimeSpan))
		{
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<TimeSpan> result)
		{
			try
			{
				double left = ((DataValue<double>)arguments[0]).ValidValue;
				double right = ((DataValue<TimeSpan>)arguments[1]).ValidValue.Ticks;
				// The product is computed as a double, and the checked cast throws
				// OverflowException outside the long range. For example, 2.5 × 4 ticks gives 10.0,
				// stored as 10 ticks. Fractional ticks are truncated toward zero.
				long product = checked((long)(left * right));
				result.ValidValue = new TimeSpan(product);
			}
			catch (OverflowException)
			{
				// Overflow leaves a null result instead of letting the exception escape.
				result.SetNullValue();
			}
		}

		/// <summary>
		/// Gets the plain English description for this method.
		/// </summary>
		public override string Description
		{
			get
			{
				return Properties.Resources.TimesOperator_Description;
			}
		}

		/// <summary>
		/// Gets the section for this method.
		/// </summary>
		public override string Section
		{
			get { return Sections.Operators; }
		}

		/// <summary>
		/// Gets the display name of this method.
		/// </summary>
		public override string DisplayName
		{
			get { return Properties.Resources.TimesOperator_DisplayName; }
		}

		public string ExpressionString
		{
			get
			{
				if (RemoveNullValues)
					return Name;
				else
					return Name + "()";
			}
		}

		public int InsertionPoint
		{
			get
			{
				if (RemoveNullValues)
					return 0;
				else
					return -1;
			}
		}

		internal override string QueryOperatorName
		{
			get
			{
				// Appends the Real and TimeSpan type names, separated by $, so the name differs
				// from the plain "*" name.
				return this.Name + "$" + DataType.Real.ToString() + "$" + DataType.TimeSpan.ToString();
			}
		}
	}
}
