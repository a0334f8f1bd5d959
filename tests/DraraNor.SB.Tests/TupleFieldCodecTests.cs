/*
 * Covers tuple fields of compound types: lists, functions and nested tuples. The tests check how
 * such fields are hashed, sized, serialized and filled from JSON. Schemas here are built in code
 * from Schema.Field and CompleteDataType with a null first argument, rather than parsed from XML.
 * Each test reads values back through a second tuple, through the serialized bytes, or by
 * comparing lengths.
 */
using System.Collections.Generic;
using DraraNor.SB;
using Xunit;
using Tuple = DraraNor.SB.Tuple;

namespace DraraNor.SB.Tests
{
    public class TupleFieldCodecTests
    {
        [Fact]
        public void TuplesWithEqualListsHashAlike()
        {
            Schema schema = new Schema(null, new[] { new Schema.Field("Tags", CompleteDataType.ForList(CompleteDataType.ForString())) });
            Tuple a = schema.CreateTuple();
            a.SetList("Tags", new List<object> { "x", "y" });
            Tuple b = schema.CreateTuple();
            b.SetList("Tags", new List<object> { "x", "y" });

            Assert.Equal(a, b);
            // HashSet looks at GetHashCode before Equals, so two separately built lists with the
            // same items must hash alike rather than by list identity.
            Assert.Contains(b, new HashSet<Tuple> { a });
        }

        [Fact]
        public void TupleLengthLeavesOutNullFields()
        {
            // Three fields, but only Id is set below, so Name and Qty stay null.
            Schema schema = new Schema("<schema><field name=\"Id\" type=\"int\"/><field name=\"Name\" type=\"string\"/><field name=\"Qty\" type=\"long\"/></schema>");
            Tuple t = schema.CreateTuple();
            t.SetInt("Id", 4);

            // With two of the three fields null, the reported length must equal exactly what
            // Serialize produces, so a length that reserved room for the null string or long would
            // fail.
            Assert.Equal(t.Serialize(ByteOrder.LITTLE_ENDIAN).Length, t.GetTupleLength());
        }

        [Fact]
        public void FunctionFieldReadsBackFromSerializedTuple()
        {
            Schema args = new Schema(null, new[] { new Schema.Field("a", CompleteDataType.ForInt()) });
            // A function type that takes one int argument a and returns bool.
            CompleteDataType fnType = CompleteDataType.ForFunction(args, CompleteDataType.ForBool());
            Schema schema = new Schema(null, new[] { new Schema.Field("F", fnType) });
            Tuple t = schema.CreateTuple();
            // The Function carries a name, its source text and its type, but only the name is
            // checked after the round trip.
            t.SetFunction("F", new Function("gt1", "function gt1(a int) returns bool { return a > 1; }", fnType));

            // The tuple is serialized and read back in the same byte order.
            Tuple back = schema.CreateTuple(t.Serialize(ByteOrder.LITTLE_ENDIAN), 0, ByteOrder.LITTLE_ENDIAN);

            Assert.Equal("gt1", back.GetFunction("F").Name);
        }

        [Fact]
        public void NestedJsonValuesSetTupleAndListFields()
        {
            Schema inner = new Schema(null, new[] { new Schema.Field("n", CompleteDataType.ForInt()) });
            Schema schema = new Schema(null, new[] { new Schema.Field("T", CompleteDataType.ForTuple(inner)), new Schema.Field("Tags", CompleteDataType.ForList(CompleteDataType.ForString())) });
            Tuple t = schema.CreateTuple();

            // The nested object fills tuple field T and the array fills list field Tags, with the
            // last argument true here.
            JSONUtil.TupleFromJSONString(t, "{\"T\":{\"n\":42},\"Tags\":[\"x\",\"y\"]}", true);

            Assert.Equal(42, t.GetTuple("T").GetInt("n"));
            // The list comes back as objects and is compared item by item.
            Assert.Equal(new List<object> { "x", "y" }, t.GetList("Tags"));
        }

        [Fact]
        public void NestedTupleReadsBackReadOnly()
        {
            Schema inner = new Schema(null, new[] { new Schema.Field("n", CompleteDataType.ForInt()) });
            Schema schema = new Schema(null, new[] { new Schema.Field("T", CompleteDataType.ForTuple(inner)), new Schema.Field("v", CompleteDataType.ForInt()) });
            Tuple t = schema.CreateTuple();
            Tuple it = inner.CreateTuple();
            it.SetInt("n", 42);
            t.SetTuple("T", it);
            t.SetInt("v", 5);

            // Reading v after the nested tuple confirms that fields following a nested tuple are
            // still found in the read-only tuple.
            Tuple back = schema.CreateReadOnlyTuple(t.Serialize(ByteOrder.LITTLE_ENDIAN), 0, ByteOrder.LITTLE_ENDIAN);

            Assert.Equal(42, back.GetTuple("T").GetInt("n"));
            Assert.Equal(5, back.GetInt("v"));
        }
    }
}
