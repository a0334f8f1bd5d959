namespace Elteno.Dxp.Data.Adapters.Odbc.ConnectionContext
{
	using Elteno.Dxp.Data.Adapters.Internals;

	/// <summary>
	/// A reusable abstraction of a predicate over custom exector features.
	/// </summary>
	internal abstract class ContextPredicate
	{
		/// <summary>
		/// Initializes a new instance of the ContextPredicate class.
		/// </summary>
		protected ContextPredicate()
		{
		}

		/// <summary>
		/// Gets a predicate that always evaluates to true no matter the context.
		/// </summary>
		public static ContextPredicate AlwaysTrue => new True();

		/// <summary>
		/// Operator and.
		/// </summary>
		/// <param name="left">First operand.</param>
		/// <param name="right">Second operand.</param>
		/// <returns>A new ContextPredicate.</returns>
		public static ContextPredicate operator &(ContextPredicate left, ContextPredicate right) => new And(left, right);

		/// <summary>
		/// Operator or.
		/// </summary>
		/// <param name="left">First operand.</param>
		/// <param name="right">Second operand.</param>
		/// <returns>A new ContextPredicate.</returns>
		public static ContextPredicate operator |(ContextPredicate left, ContextPredicate right) => new Or(left, right);

		/// <summary>
		/// Operator not.
		/// </summary>
		/// <param name="operand">The operand.</param>
		/// <returns>A new ContextPredicate.</returns>
		public static ContextPredicate operator !(ContextPredicate operand) => new Not(operand);

		/// <summary>
		/// Determines whether or not this predicate holds for the specified functionality.
		/// </summary>
		/// <param name="context">The executor to test the specification against.</param>
		/// <returns>
		/// True if the specification holds and the executor should activate this functionality false otherwise
		/// </returns>
		internal bool Evaluate(Context context)
		{
			// Every composite calls Evaluate on its operands, so a null context is rejected at
			// each level of the tree.
			Robustness.ValidateArgumentNotNull(nameof(context), context);
			return this.EvaluateCore(context);
		}

		/// <summary>
		/// Determines whether or not this predicate holds for the specified functionality.
		/// </summary>
		/// <param name="context">The executor to test the specification against.</param>
		/// <returns>True if the specification holds and the executor should activate this functionality false otherwise</returns>
		protected abstract bool EvaluateCore(Context context);

		/// <summary>
		/// A predicate that performs an <code>and</code> operation on two predicates.
		/// </summary>
		private class And : ContextPredicate
		{
			/// <summary>
			/// Operands are not null-checked, so a null operand fails only when it is evaluated.
			/// </summary>
			private readonly ContextPredicate left;
			private readonly ContextPredicate right;

			/// <summary>
			/// Initializes a new instance of the And class.
			/// </summary>
			/// <param name="left">First operand.</param>
			/// <param name="right">Second operand.</param>
			public And(ContextPredicate left, ContextPredicate right)
			{
				this.left = left;
				this.right = right;
			}

			/// <inheritdoc/>
			protected override bool EvaluateCore(Context context) => this.left.Evaluate(context) && this.right.Evaluate(context);
		}

		/// <summary>
		/// A predicate that performs an <code>or</code> operation on two predicates.
		/// </summary>
		private class Or : ContextPredicate
		{
			private readonly ContextPredicate left;
			private readonly ContextPredicate right;

			/// <summary>
			/// Initializes a new instance of the Or class.
			/// </summary>
			/// <param name="left">First operand.</param>
			/// <param name="right">Second operand.</param>
			public Or(ContextPredicate left, ContextPredicate right)
			{
				this.left = left;
				this.right = right;
			}

			/// <inheritdoc/>
			protected override bool EvaluateCore(Context context) => this.left.Evaluate(context) || this.right.Evaluate(context);
		}

		/// <summary>
		/// A predicate that performs a <code>not</code> operation on a predicate.
		/// </summary>
		private class Not : ContextPredicate
		{
			private readonly ContextPredicate left;

			/// <summary>
			/// Initializes a new instance of the Not class.
			/// </summary>
			/// <param name="left">First operand.</param>
			public Not(ContextPredicate left)
			{
				this.left = left;
			}

			/// <inheritdoc/>
			protected override bool EvaluateCore(Context context) => !this.left.Evaluate(context);
		}

		/// <summary>
		/// An predicate that always evaluates to true no matter the context.
		/// </summary>
		private class True : ContextPredicate
		{
			/// <inheritdoc/>
			protected override bool EvaluateCore(Context context) => true;
		}
	}
}
