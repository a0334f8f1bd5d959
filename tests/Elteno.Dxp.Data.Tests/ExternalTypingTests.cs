/*
 * Defines a minimal external type system in which every value type and every SQL type maps to
 * INTEGER, no type is a subtype of another, and a conversion succeeds only between equal types.
 * IntegerArbiter combines this system with a caller's function signatures. The test types an
 * operator whose right operand is NULL and checks that solving gives the node and the NULL operand
 * the type from the operator's signature.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors.Typing;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The typing of SQL expressions against a data source's own types, as a connector supplies
	/// them through its <see cref="ExternalTypeArbiter"/>.
	/// </summary>
	public class ExternalTypingTests
	{
		/// <summary>
		/// A source with one SQL type, INTEGER, for every value type; a type converts only to itself.
		/// </summary>
		private sealed class IntegerMappings : ExternalTypeMappings
		{
			/// <summary>
			/// The one shared type instance. Both the mappings and the assertions compare against
			/// it.
			/// </summary>
			internal static readonly ExternalTypeInfo Integer = new ExternalTypeInfo("INTEGER");

			public override ExternalTypeInfo BinaryDataValueTypeMapping => Integer;
			public override ExternalTypeInfo BoolDataValueTypeMapping => Integer;
			public override ExternalTypeInfo DateDataValueTypeMapping => Integer;
			public override ExternalTypeInfo DateTimeDataValueTypeMapping => Integer;
			public override ExternalTypeInfo DecimalDataValueTypeMapping => Integer;
			public override ExternalTypeInfo DoubleDataValueTypeMapping => Integer;
			public override ExternalTypeInfo FloatDataValueTypeMapping => Integer;
			public override ExternalTypeInfo IntDataValueTypeMapping => Integer;
			public override ExternalTypeInfo LongDataValueTypeMapping => Integer;
			public override ExternalTypeInfo StringDataValueTypeMapping => Integer;
			public override ExternalTypeInfo TimeDataValueTypeMapping => Integer;
			public override ExternalTypeInfo TimeSpanDataValueTypeMapping => Integer;
			public override ExternalTypeInfo ExternalTypeFor(SqlBitType dataType) => Integer;
			public override ExternalTypeInfo ExternalTypeFor(SqlCharType dataType) => Integer;
			public override ExternalTypeInfo ExternalTypeFor(SqlDateTimeType dataType) => Integer;
			public override ExternalTypeInfo ExternalTypeFor(SqlDateType dataType) => Integer;
			public override ExternalTypeInfo ExternalTypeFor(SqlDecimalType dataType) => Integer;
			public override ExternalTypeInfo ExternalTypeFor(SqlDoubleType dataType) => Integer;
			public override ExternalTypeInfo ExternalTypeFor(SqlFloatType dataType) => Integer;
			public override ExternalTypeInfo ExternalTypeFor(SqlIntegerType dataType) => Integer;
			public override ExternalTypeInfo ExternalTypeFor(SqlLongType dataType) => Integer;
			public override ExternalTypeInfo ExternalTypeFor(SqlNumericType dataType) => Integer;
			public override ExternalTypeInfo ExternalTypeFor(SqlTimeSpanType dataType) => Integer;
			public override ExternalTypeInfo ExternalTypeFor(SqlTimeType dataType) => Integer;
			public override ExternalTypeInfo ExternalTypeFor(SqlVarcharType dataType) => Integer;
		}

		private sealed class SameTypeConversions : ExternalTypeConversions
		{
			/// <summary>
			/// No subtyping, so an operand fits a signature only as the exact type or through
			/// TryConvert.
			/// </summary>
			public override bool IsSubtype(ExternalTypeInfo left, ExternalTypeInfo right) => false;

			public override bool ChooseConstantType(DataValueType dataValueType, ExternalTypeInfo wantedType, out ExternalTypeInfo chosenType, out string systemSpecificDataType)
			{
				// Takes the wanted type when one is given, and INTEGER otherwise. This choice
				// never fails.
				chosenType = wantedType ?? IntegerMappings.Integer;
				systemSpecificDataType = null;
				return true;
			}

			public override bool TryConvert(ExternalTypeInfo type, ExternalTypeInfo wantedType, out ExternalTypeInfo chosenType, out string systemSpecificDataType)
			{
				chosenType = wantedType;
				systemSpecificDataType = null;
				// The result is true only when the two types are equal. chosenType is set to the
				// wanted type even when the conversion fails.
				return type.Equals(wantedType);
			}
		}

		private sealed class IntegerArbiter : ExternalTypeArbiter
		{
			/// <summary>
			/// The base class receives the mappings, the caller's signatures and the conversions.
			/// Only the signatures vary from test to test.
			/// </summary>
			public IntegerArbiter(Signatures signatures) : base(new IntegerMappings(), signatures, new SameTypeConversions())
			{
			}
		}

		[Fact]
		public void AnOperatorWithANullOperandTakesTheTypeOfItsSignature()
		{
			// INTEGER + INTEGER gives INTEGER; operators are looked up among these signatures by name.
			var signatures = new Signatures();
			signatures.Function("+").BinaryFunction(IntegerMappings.Integer);
			var nullOperand = new NullNode();
			// The left operand is a type variable of DataValueType.Int, which the mappings turn
			// into INTEGER. The right operand is a NullNode with no type of its own.
			var sum = new OperatorNode("+", new TypeVariableNode(DataValueType.Int), nullOperand);

			// TrySolve is passed null as its first argument. The cast it returns is not checked.
			Assert.True(sum.TrySolve(null, new IntegerArbiter(signatures), out ExternalTypeInfo type, out string cast));
			Assert.Equal(IntegerMappings.Integer, type);
			// Solving fills in the NullNode's ResultType from the signature.
			Assert.Equal(IntegerMappings.Integer, nullOperand.ResultType);
		}
	}
}
