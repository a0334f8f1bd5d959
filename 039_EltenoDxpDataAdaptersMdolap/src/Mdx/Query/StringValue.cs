using System;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Represents an instance of a string value literation, e.g. 'A.str1 = "Some Text"'
	/// </summary>
	/// <seealso cref="ConstantValue" />
	internal sealed class StringValue : ConstantValue
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StringValue"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		public StringValue(string value)
		{
			// Value is stored unquoted and unescaped; Image returns it as is.
			Value = value;
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		public string Value { get; private set; }

		/// <summary>
		/// Gets the image.
		/// </summary>
		public override string Image { get { return Value; } }

		protected override void AcceptCore(QueryVisitor visitor) { visitor.Visit(this); }

		protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
		{
			var lexicalCompare = LexicalCompareTypeWith(right);
			if (lexicalCompare != 0) { return lexicalCompare; }

			return CompareTo((StringValue)right);
		}

		/// <summary>
		/// Ordinal comparison, so the order is case-sensitive and does not depend on culture.
		/// </summary>
		private int CompareTo(StringValue right) { return String.CompareOrdinal(Value, right.Value); }
	}
}
