namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Represents a literal containing a boolean value
	/// </summary>
	/// <seealso cref="ConstantValue" />
	internal sealed class TruthValue : ConstantValue
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TruthValue"/> class.
		/// </summary>
		/// <param name="value">if set to <c>true</c> [value].</param>
		public TruthValue(bool value)
		{
			Value = value;
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		public bool Value { get; private set; }

		/// <summary>
		/// Gets the image.
		/// </summary>
		public override string Image { get { return Value ? "(1 = 1)" : "(1 = 0)"; } }

		protected override void AcceptCore(QueryVisitor visitor) { visitor.Visit(this); }

		protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
		{
			var node = LexicalCompareTypeWith(right);
			if (node != 0) { return node; }

			return CompareTo((TruthValue)right);
		}

		/// <summary>
		/// false sorts before true.
		/// </summary>
		private int CompareTo(TruthValue right) { return Value.CompareTo(right.Value); }
	}
}
