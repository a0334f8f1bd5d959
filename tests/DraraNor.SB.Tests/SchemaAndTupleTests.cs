/*
 * Exercises the schema and tuple layer end to end. An XML schema is parsed into typed fields, and
 * tuples are built from it. Each tuple is written out as bytes in either byte order or as JSON,
 * then read back into a fresh tuple of the same schema that must compare equal to the original.
 * Malformed schema text must throw, and comparators built for a list of key fields must judge
 * tuples by those fields alone. Each test parses its own Schema, so no state is shared between
 * tests.
 */
using System.Collections.Generic;
using DraraNor.SB;
using DraraNor.SB.Util;
using Xunit;
using Tuple = DraraNor.SB.Tuple;

namespace DraraNor.SB.Tests
{
    public class SchemaAndTupleTests
    {
        /// <summary>
        /// The four fields come in the order Id, Symbol, Price, Volume, so Fields[1] is Symbol and
        /// one tuple covers the int, string, double and long encodings.
        /// </summary>
        private const string SchemaXml =
            "<schema name=\"Trade\">" +
            "<field name=\"Id\" type=\"int\"/>" +
            "<field name=\"Symbol\" type=\"string\"/>" +
            "<field name=\"Price\" type=\"double\"/>" +
            "<field name=\"Volume\" type=\"long\"/>" +
            "</schema>";

        [Fact]
        public void SchemaXmlIsParsedIntoNamedTypedFields()
        {
            Schema schema = new Schema(SchemaXml);
            Assert.Equal(4, schema.Fields.Length);
            Assert.Equal("Symbol", schema.Fields[1].Name);
            // GetField looks a field up by name rather than by position, and Price must report
            // DOUBLE.
            Assert.Equal(DataType.DOUBLE, schema.GetField("Price").GetDataType());
        }

        [Fact]
        public void BadSchemaXmlIsRefused()
        {
            // unknown type, duplicate field, wrong root element, size that disagrees with type
            Assert.Throws<DraraNorException>(() => new Schema("<schema><field name=\"a\" type=\"decimal\"/></schema>"));
            // The same name declared twice is refused even though the second declaration gives a
            // different type.
            Assert.Throws<DraraNorException>(() => new Schema("<schema><field name=\"a\" type=\"int\"/><field name=\"a\" type=\"long\"/></schema>"));
            // A document whose root element is not schema is refused even when it is well-formed
            // XML.
            Assert.Throws<DraraNorException>(() => new Schema("<table/>"));
            Assert.Throws<DraraNorException>(() => new Schema("<schema><field name=\"a\" type=\"int\" size=\"8\"/></schema>"));
        }

        [Fact]
        public void TupleSerializedInEitherByteOrderDecodesToTheSameValues()
        {
            Schema schema = new Schema(SchemaXml);
            Tuple t = schema.CreateTuple();
            t.SetInt("Id", 7);
            t.SetString("Symbol", "ABC");
            t.SetDouble("Price", 12.5);
            // Volume is left null so the round trip also checks that the null flag survives, not
            // only the set values.
            t.SetNull("Volume");

            // The same source tuple is written in both orders, and each buffer is read back with
            // the order it was written in.
            foreach (ByteOrder order in new[] { ByteOrder.LITTLE_ENDIAN, ByteOrder.BIG_ENDIAN })
            {
                byte[] bytes = t.Serialize(order);
                // Offset 0 because the buffer holds just this one tuple.
                Tuple back = schema.CreateTuple(bytes, 0, order);
                Assert.Equal(7, back.GetInt("Id"));
                Assert.Equal("ABC", back.GetString("Symbol"));
                Assert.Equal(12.5, back.GetDouble("Price"));
                Assert.True(back.IsNull("Volume"));
                // Whole-tuple equality covers all four fields, including the null one, so it also
                // catches anything the per-field asserts miss.
                Assert.Equal(t, back);
            }
        }

        [Fact]
        public void TupleRoundTripsThroughJson()
        {
            Schema schema = new Schema(SchemaXml);
            Tuple t = schema.CreateTuple();
            t.SetInt("Id", 3);
            // The embedded quote makes the JSON writer escape it and the reader unescape it.
            t.SetString("Symbol", "X\"Y");
            t.SetDouble("Price", 1.25);
            // 9000000000 is beyond the int range, so this checks that a long goes through JSON
            // without being narrowed.
            t.SetLong("Volume", 9000000000L);

            string json = JSONUtil.TupleToJSONString(t, JSONUtil.Options.TYPED);
            Tuple back = schema.CreateTuple();
            // The tuple is read into a blank tuple of the same schema, with the last argument
            // false.
            JSONUtil.TupleFromJSONString(back, json, false);

            Assert.Equal(t, back);
        }

        [Fact]
        public void KeyComparatorsMatchTuplesOnKeyFieldsOnly()
        {
            Schema schema = new Schema(SchemaXml);
            IDictionary<Schema.Field, TupleFieldComparator> comps =
                TupleFieldComparatorRegistry.createComparators(new List<Schema.Field> { schema.GetField("Symbol") });

            Tuple a = schema.CreateTuple();
            a.SetString("Symbol", "ABC");
            a.SetInt("Id", 1);
            Tuple b = schema.CreateTuple();
            b.SetString("Symbol", "ABC");
            b.SetInt("Id", 2);
            Tuple c = schema.CreateTuple();
            c.SetString("Symbol", "XYZ");

            foreach (var kv in comps)
            {
                // a and b share the Symbol ABC but differ in Id, so a comparator that also looked
                // at Id would fail here.
                Assert.True(kv.Value.Equals(kv.Key, a, b));
                // Tuples that are equal on the key must hash alike, or the comparators could not
                // be used for hash lookups.
                Assert.Equal(kv.Value.GetHashCode(kv.Key, a), kv.Value.GetHashCode(kv.Key, b));
                // c differs only in Symbol, so the key comparison must tell it apart from a.
                Assert.False(kv.Value.Equals(kv.Key, a, c));
            }
        }
    }
}
