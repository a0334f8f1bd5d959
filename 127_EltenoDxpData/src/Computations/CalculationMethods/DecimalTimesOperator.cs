using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	[DoNotUseOutsideAssembly]
	internal class DecimalTimesOperator : RowMethod<decimal>, IInsertExpression, IPublicMethod
	{
		/// <summary>
		/// Initializes a new instance of <see cref="DecimalTimesOperator"/>.
		/// </summary>
		public DecimalTimesOperator()
			: this(MethodProperties.RemoveNullValues, "*")
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="DecimalTimesOperator"/>.
		/// </summary>
		/// <param name="methodProperties">The properties for this method.</param>
		/// <param name="name">The name of the method.</param>
		public DecimalTimesOperator(MethodProperties methodProperties, string name)
			: base(name, "Elteno", DataType.Currency, methodProperties, new Framework.ImmutableCollections.ImmutableList<CalculationType>(DataType.Currency.CalculationType, DataType.Currency.CalculationType, DataType.Currency.MultipleArgumentsCalculationType))
		{
		}

		/// <summary>
		/// Multiplies an array of <see cref="decimal"/> values.
		/// </summary>
		/// <param name="arguments">A <see cref="DataValue[]"/> of the arguments to the method.</param>
		/// <param name="result">A <see cref="DataValue{decimal}"/> containing the result of the calculation.</param>
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<decimal> result)
		{
			// Starts at one so that it is the identity for multiplication; arguments that are not
			// valid are skipped rather than zeroing the product.
			decimal value = decimal.One;
			try
			{
				// Tracks whether any argument was valid, so that a call where every argument is
				// null yields null instead of the seed value one.
				bool hasValue = false;
				for (int i = 0; i < arguments.Length; i++)
				{
					if (arguments[i].HasValidValue)
					{
						hasValue = true;
						// Decimal multiplication throws OverflowException when the product exceeds
						// the decimal range; the catch below turns that into a null result.
						value *= ((DataValue<decimal>)arguments[i]).ValidValue;
					}
				}
				if (hasValue)
				{
					result.ValidValue = value;
				}
				else
				{
					result.SetNullValue();
				}
			}
			catch (OverflowException)
			{
				// An overflow on any row gives null for that row instead of failing the whole
				// calculation.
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
				return this.Name;
			}
		}
	}
}
