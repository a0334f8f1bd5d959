/*
 * Holds a typed literal in a parsed select list: its value, DataType, alias and layout. Cast
 * converts the literal to another DataType. The nested ConstantCreator visitor then picks the
 * generic type argument that matches the target DataType, so the result is a ParsedConstant of the
 * matching CLR type. A null conversion result becomes a ParsedNullConstant instead.
 */
using System;
using System.Text;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable]
	[NotPersisted]
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedConstant<T> : ParsedSelectItem, IParsedConstant
	{
		/// <summary>
		/// DataType visitor whose Visit&lt;TValue&gt; runs with the CLR type of the visited
		/// DataType; it casts the converted value to TValue, so the value must already be of that
		/// type.
		/// </summary>
		private class ConstantCreator : DataTypeVisitorAdapter<ParsedSelectItem>
		{
			private readonly object value;

			private readonly ParsedAlias @alias;

			private readonly ASTLayoutInformation layoutInformation;

			public ConstantCreator(object value, ParsedAlias alias, ASTLayoutInformation layoutInformation)
			{
				this.value = value;
				@alias = alias;
				this.layoutInformation = layoutInformation;
			}

			protected override ParsedSelectItem Visit<TValue>(DataType dataType)
			{
				return new ParsedConstant<TValue>((TValue)value, dataType, @alias, layoutInformation);
			}
		}

		private readonly T value;

		private readonly DataType dataType;

		public T Value => value;

		object IParsedConstant.Value => value;

		public DataType DataType => dataType;

		public override bool IsConstant => true;

		public override bool Composite => false;

		public ParsedConstant(T value, DataType dataType, ParsedAlias alias, ASTLayoutInformation astLayout)
			: base(alias, astLayout, 1)
		{
			Robustness.ValidateArgumentNotNull("dataType", dataType);
			Robustness.ValidateArgumentNotNull("value", value);
			// A constant needs a non-null value and a defined DataType; null literals are
			// represented by ParsedNullConstant instead.
			Robustness.Validate(dataType != DataType.Undefined, "DataType of a constant should never be undefined");
			this.value = value;
			this.dataType = dataType;
		}

		public override TResult Accept<TResult>(IParsedSelectItemVisitor<TResult> visitor)
		{
			return visitor.Visit(this);
		}

		public ParsedSelectItem Cast(DataType newType)
		{
			// Casting to the same DataType returns this node unchanged.
			if (newType == DataType)
			{
				return this;
			}
			// The value is read with this type's formatter and converted for the target's
			// invariant formatter; a null result becomes a ParsedNullConstant that keeps the
			// alias.
			object obj = newType.Converter.ConvertValue(Value, DataType.Formatter, newType.InvariantFormatter);
			if (obj == null)
			{
				return new ParsedNullConstant(Alias, LayoutInformation?.WithoutText());
			}
			return newType.Accept(new ConstantCreator(obj, Alias, LayoutInformation?.WithoutText()));
		}

		public override bool Equals(object obj)
		{
			ParsedConstant<T> other = obj as ParsedConstant<T>;
			// Both the closed generic type and the DataType must match, so a ParsedConstant<int>
			// never equals a ParsedConstant<long>, even when the numbers are equal.
			if (other == null || !DataType.Equals(other.DataType))
			{
				return false;
			}
			return this.value.Equals(other.value);
		}

		public override int GetHashCode()
		{
			// Combines DataType, then value: 23 * 37 = 851, so the result is 37 * (851 + dataType
			// hash) + value hash.
			return (37 * (unchecked(23 * 37) + dataType.GetHashCode())) + this.value.GetHashCode();
		}

		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}

		protected override T2 AcceptCore<T2>(IParsedSqlAstVisitor<T2> visitor)
		{
			return visitor.Visit(this);
		}

		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			AddLineBreaks(context, resultStringBuilder);
			context.AppendValue(resultStringBuilder, value, dataType, LayoutInformation);
		}
	}
}
