using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Joins together two or more data values, removes/ignores nulls
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ConcatOperator : RowMethod<string>, IInsertExpression, IPublicMethod
	{
		/// <summary>
		/// Initializes an instance of <see cref="ConcatOperator"/>.
		/// </summary>
		public ConcatOperator()
			: this(MethodProperties.RemoveNullValues, "&")
		{
		}


		/// <summary>
		/// Initializes an instance of <see cref="ConcatOperator"/>.
		/// </summary>
		/// <param name="methodProperties">The properties for this method.</param>
		/// <param name="name">The name of the method.</param>
		public ConcatOperator(MethodProperties methodProperties, string name)
			: base(name, "Elteno", methodProperties, new Framework.ImmutableCollections.ImmutableList<CalculationType>(DataType.Undefined.CalculationType, DataType.Undefined.CalculationType, DataType.Undefined.MultipleArgumentsCalculationType))
		{
		}

		/// <summary>
		/// Joins together two or more data values.
		///
		/// This method is implemented in C++ for performance.
		/// </summary>
		/// <param name="arguments">A <see cref="DataValue[]"/> of the arguments to the method.</param>
		/// <param name="result">A <see cref="DataValue{string}"/> containing the result of the calculation.</param>
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<string> result)
		{
			// This is never computed here; the query engine evaluates it, which includes handling
			// nulls according to RemoveNullValues.
			throw ExceptionHelper.InvalidOperation("This method is implemented in C++ - use queries.");
		}

		/// <inheritdoc/>
		public override string DisplayName { get { return Properties.Resources.ConcatOperator_DisplayName; } }

		/// <inheritdoc/>
		public override string Description { get { return Properties.Resources.ConcatOperator_Description; } }

		/// <inheritdoc/>
		public override string Section { get { return Sections.Operators; } }

		public string ExpressionString
		{
			get
			{
				// Without RemoveNullValues, which is the case for Concatenate, the name is
				// inserted as a call with parentheses.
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

		/// <summary>
		/// The method is sealed so that Concatenate shares the same scheme. The name includes the
		/// result type and "$row", for example "&amp;$String$row".
		/// </summary>
		internal sealed override string QueryOperatorName
		{
			get
			{
				return this.Name + "$" + this.ResultType.Name + "$row";
			}
		}
	}
}
