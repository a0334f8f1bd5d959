using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealTimesOperator : RowMethod<double>, IInsertExpression, IPublicMethod
	{
		/// <summary>
		/// Initializes a new instance of <see cref="RealTimesOperator"/>.
		/// </summary>
		public RealTimesOperator()
			: this(MethodProperties.RemoveNullValues, "*")
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="RealTimesOperator"/>.
		/// </summary>
		/// <param name="methodProperties">The properties for this method.</param>
		/// <param name="name">The name of the method.</param>
		public RealTimesOperator(MethodProperties methodProperties, string name)
			: base(name, "Elteno", DataType.Real, methodProperties, new Framework.ImmutableCollections.ImmutableList<CalculationType>(DataType.Real.CalculationType, DataType.Real.CalculationType, DataType.Real.MultipleArgumentsCalculationType))
		{
		}

		/// <summary>
		/// Multiplies an array of <see cref="double"/> values.
		///
		/// Method implemented in C++ for performance reasons.
		/// </summary>
		/// <param name="arguments">A <see cref="DataValue[]"/> of the arguments to the method.</param>
		/// <param name="result">A <see cref="DataValue{double}"/> containing the result of the calculation.</param>
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
		{
			// This row method is not evaluated in managed code; callers must go through a query,
			// which uses QueryOperatorName.
			throw ExceptionHelper.InvalidOperation("Method implemented in C++ - use queries instead");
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
				// With RemoveNullValues the operator is inserted bare, as in "*"; otherwise it is
				// inserted with parentheses, as in "*()".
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
				// An insertion point of -1 is returned when the name is inserted with parentheses,
				// which differs from the 0 used for the bare operator.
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
