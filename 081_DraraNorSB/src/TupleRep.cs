/*
 * Holds a tuple's field values as objects in an array indexed by schema field position, where a
 * null slot means a null field, and converts them to and from a word-aligned byte layout. That
 * layout is a 4-byte length word, a null mask with one bit per field, then the body of each
 * non-null field in schema order; variable-length values carry a 4-byte length prefix, and each
 * body is padded to a 4-byte boundary. Typed getters and setters share the object array, and
 * setters store the result of Clone or Copy for timestamps, blobs, nested tuples, lists and
 * functions rather than the passed object. Serialize writes the layout through SerializeValue, and
 * deserialization walks it back with a running offset through DeserializeField. GetTupleLength
 * predicts the byte count using the same per-type sizing rules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using DraraNor.SB;

namespace DraraNor.SB
{
    /// <summary>
    /// This is a writable representation of a tuple, the field values are held as objects and
    /// are converted to and from the serialized form when the tuple is serialized or deserialized.
    /// </summary>
    /// <seealso cref="ReadOnlyTupleRep"/>
    internal class TupleRep : Tuple, ICloneable
    {
        public const int TUPLEID_OFFSET = 0;

        /// <summary>
        /// Booleans take a whole 4-byte word whose first byte is 1 for true or 0 for false, so the
        /// field after a bool stays word-aligned.
        /// </summary>
        private static readonly byte[] TRUE_BYTES = { 1, 0, 0, 0 };
        private static readonly byte[] FALSE_BYTES = { 0, 0, 0, 0 };

        /// <summary>
        /// Holds one slot per schema field, indexed by Field.Index; null marks a null field, and
        /// otherwise the slot holds a value of the kind the typed setters store for that field's
        /// type.
        /// </summary>
        protected object[] data;

        /// <summary>
        /// Constructs a new writable tuple for the specified <param name="schema"/>, all the fields
        /// for the tuple are initially null.
        /// </summary>
        internal TupleRep(Schema schema)
        {
            this._schema = schema;
            // The array is sized to the schema's field count, and every field starts null.
            this.data = new object[schema.Fields.Length];
        }

        /// <summary>
        /// This constructor is used internally when deserializing tuples we need to create
        /// a shell tuple then populate it.
        /// </summary>
        internal TupleRep()
        {
            this._schema = new Schema();
            // With zero slots, any field access fails until a schema and a matching data array are
            // put in place.
            this.data = new object[0];
        }

        /// <summary>
        /// Constructs a writable tuple for the specified schema and populated with values
        /// from the specified byte array. Typically the byte array would have been generated
        /// by serializing another tuple.
        /// </summary>
        public TupleRep(Schema schema, byte[] bytes, int offset, ByteOrder order)
        {
            this._schema = schema;
            // data is still null at this point, so Deserialize allocates the slot array before
            // decoding into it.
            Deserialize(bytes, offset, order);
        }

        /// <inheritdoc/>
        protected override bool IsNullImpl(Schema.Field field)
        {
            // A null slot is exactly what a null field means here, so no separate null mask is
            // kept in memory.
            return data[field.GetIndex()] == null;
        }

        /// <inheritdoc/>
        protected override bool GetBooleanImpl(Schema.Field field)
        {
            // Every getter runs the type and null check first, so a wrong field type or a null
            // slot raises TupleException or NullValueException instead of failing in the unboxing
            // cast.
            CheckTypeAndNonNull(field, DataType.BOOL);
            return (bool)data[field.GetIndex()];
        }

        /// <inheritdoc/>
        protected override int GetIntImpl(Schema.Field field)
        {
            CheckTypeAndNonNull(field, DataType.INT);
            return (int)data[field.GetIndex()];
        }

        /// <inheritdoc/>
        protected override long GetLongImpl(Schema.Field field)
        {
            CheckTypeAndNonNull(field, DataType.LONG);
            return (long)data[field.GetIndex()];
        }

        /// <inheritdoc/>
        protected override double GetDoubleImpl(Schema.Field field)
        {
            CheckTypeAndNonNull(field, DataType.DOUBLE);
            return (double)data[field.GetIndex()];
        }

        /// <inheritdoc/>
        protected override string GetStringImpl(Schema.Field field)
        {
            CheckTypeAndNonNull(field, DataType.STRING);
            return (string)data[field.GetIndex()];
        }

        /// <inheritdoc/>
        protected override Timestamp GetTimestampImpl(Schema.Field field)
        {
            CheckTypeAndNonNull(field, DataType.TIMESTAMP);
            return (Timestamp)data[field.GetIndex()];
        }

        /// <inheritdoc/>
        protected override ByteArrayView GetBlobBufferImpl(Schema.Field field)
        {
            CheckTypeAndNonNull(field, DataType.BLOB);
            return (ByteArrayView)data[field.GetIndex()];
        }

        /// <inheritdoc/>
        protected override Tuple GetTupleImpl(Schema.Field field)
        {
            CheckTypeAndNonNull(field, DataType.TUPLE);
            return (Tuple)data[field.GetIndex()];
        }

        /// <inheritdoc/>
        protected override IList<object> GetListImpl(Schema.Field field)
        {
            CheckTypeAndNonNull(field, DataType.LIST);
            return (IList<object>)data[field.GetIndex()];
        }

        /// <inheritdoc/>
        protected override Function GetFunctionImpl(Schema.Field field)
        {
            CheckTypeAndNonNull(field, DataType.FUNCTION);
            return (Function)data[field.GetIndex()];
        }

        /// <inheritdoc/>
        protected override void SetNullImpl(Schema.Field field)
        {
            data[field.GetIndex()] = null;
        }

        /// <inheritdoc/>
        protected override void SetBooleanImpl(Schema.Field field, bool value)
        {
            data[field.GetIndex()] = value;
        }

        /// <inheritdoc/>
        protected override void SetIntImpl(Schema.Field field, int value)
        {
            data[field.GetIndex()] = value;
        }

        /// <inheritdoc/>
        protected override void SetLongImpl(Schema.Field field, long value)
        {
            data[field.GetIndex()] = value;
        }

        /// <inheritdoc/>
        protected override void SetDoubleImpl(Schema.Field field, double value)
        {
            data[field.GetIndex()] = value;
        }

        /// <inheritdoc/>
        protected override void SetStringImpl(Schema.Field field, string value)
        {
            data[field.GetIndex()] = value;
        }

        /// <inheritdoc/>
        protected override void SetTimestampImpl(Schema.Field field, Timestamp value)
        {
            // The slot keeps the clone, not the caller's Timestamp instance.
            data[field.GetIndex()] = value.Clone();
        }

        /// <inheritdoc/>
        protected override void SetBlobBufferImpl(Schema.Field field, ByteArrayView value)
        {
            // The slot keeps the result of Copy, not the caller's view.
            data[field.GetIndex()] = value.Copy();
        }

        /// <inheritdoc/>
        protected override void SetTupleImpl(Schema.Field field, Tuple value)
        {
            Schema s1 = field.Schema;
            Schema s2 = value.Schema;

            // The nested value must have exactly the field's schema, because DeserializeField
            // later decodes nested bytes with that same schema.
            if (!s1.Equals(s2))
            {
                throw new IllegalArgumentException(
                    string.Format("Type of object '{0}' doesn't conform with DraraNor type '{1}'", s2, s1));
            }

            data[field.GetIndex()] = value.Clone();
        }

        /// <inheritdoc/>
        protected override void SetListImpl(Schema.Field field, IList<object> value)
        {
            // A null element type marks a field that is not a list; GetDataType is read only to
            // build the message.
            if (field.GetElementType() == null)
            {
                throw new IllegalArgumentException(string.Format(
                    "Field '{0}' is of type '{1}' but SetList() was called on it", field.Name, field.GetDataType()));
            }

            // Elements are cloned one by one using the element type, so nested lists are rebuilt
            // too and null elements stay null.
            data[field.GetIndex()] = CloneList(value, field.ElementType);
        }

        /// <inheritdoc/>
        protected override void SetFunctionImpl(Schema.Field field, Function value)
        {
            data[field.GetIndex()] = value.Clone();
        }

        /// <inheritdoc/>
        public override Tuple CreateWritableTuple()
        {
            // This tuple is already writable, so the deep copy made by Clone is returned.
            return (Tuple)Clone();
        }

        /// <inheritdoc/>
        public override int Serialize(Stream stream, ByteOrder byteOrder)
        {
            // Position is read here and moved later for padding, so the stream must support
            // seeking; the returned size is measured from this point, not from the stream's start.
            int startPos = (int)stream.Position;

            // Placeholder for the tuple length
            byte[] tupleLen = BitConverter.GetBytes(0x0);
            stream.Write(tupleLen, 0, tupleLen.Length);

            // Compute the null mask
            byte[] nullMask = CreateNullMask();
            // Bit i is set when field i has a value; a reader relies on it to know which field
            // bodies follow.
            stream.Write(nullMask, 0, nullMask.Length);

            // Null fields have no body, so the bodies of present fields follow one another in
            // schema order with no gaps for the missing ones.
            foreach (Schema.Field f in _schema.Fields)
            {
                object fieldValue = data[f.Index];
                if (fieldValue != null)
                {
                    SerializeField(f, fieldValue, stream, byteOrder);
                }
            }

            // Position is used rather than Length, because trailing padding moves Position past
            // the last byte actually written.
            int size = (int)(stream.Position - startPos);
            return size;
        }

        /// <inheritdoc/>
        public override byte[] Serialize(ByteOrder byteOrder)
        {
            MemoryStream stream = new MemoryStream();

            int size = Serialize(stream, byteOrder);

            // All tuples in DraraNor have a multiple of 4 length, make sure the array is large
            // enough for the serialized tuple and it's a multiple of 4 bytes
            byte[] bytes = new byte[BitOps.RoundToWord(size)];
            // The copy is made into a fresh array, so any padding skipped by moving Position, and
            // any rounding beyond size, stays zero.
            stream.Position = 0;
            stream.Read(bytes, 0, size);

            return bytes;
        }

        /// <inheritdoc/>
        public override void Clear()
        {
            // All slots become null, so every field reads as null afterwards; the schema is kept.
            Array.Clear(data, 0, data.Length);
        }

        /// <inheritdoc/>
        public override void Verify()
        {
        }

        /// <inheritdoc/>
        public override object Clone()
        {
            // The copy shares the schema object and gets its own slot array of the same length.
            TupleRep t = new TupleRep(_schema);
            t.data = new object[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                object obj = data[i];
                if (obj != null)
                {
                    // Each non-null value is copied according to its field's complete data type;
                    // null slots stay null in the copy.
                    t.data[i] = CloneField(obj, _schema.Fields[i].CompleteDataType);
                }
            }

            return t;
        }

        /// <inheritdoc/>
        public override int GetTupleLength()
        {
            // Start with tuple length field and the size of the mask
            int len = 4;
            // Example: a schema whose null mask takes 4 bytes, with a single non-null string field
            // holding "abc", gives 4 + 4 + RoundToWord(3 + 4) = 16.
            len += _schema.GetNullMaskSize();

            // Iterate through the fields to compute the size of each one
            foreach (Schema.Field f in _schema.Fields)
            {
                // Null fields add nothing, which matches Serialize writing no body for them.
                if (data[f.Index] == null)
                {
                    continue;
                }

                len += GetFieldLength(this, f);
            }

            // Result should always be aligned to a word
            return len;
        }

        /*********************  Deserialization Methods  ***********************/

        private void Deserialize(byte[] bytes, int off, ByteOrder order)
        {
            int fieldCount = _schema.Fields.Length;

            // data is null only on the byte-array constructor path; otherwise existing slots are
            // cleared, so fields whose mask bit is clear read as null.
            if (this.data == null)
            {
                this.data = new object[fieldCount];
                for (int i = 0; i < fieldCount; ++i)
                    data[i] = null;
            }
            else
            {
                Array.Clear(this.data, 0, fieldCount);
            }

            // skip the c2 tuple size field
            off += 4;

            // compute the start (in bits) of the null mask
            int maskOffset = off * 8;

            // skip the mask for reading the rest of the data
            off += _schema.GetNullMaskSize();

            // now iterate over the mask and decode the encoded fields
            Schema.Field[] fields = _schema.Fields;
            // Example: for a tuple starting at offset 0, the mask begins at byte 4, so the
            // presence bit of field i is bit 32 + i of the buffer.
            for (int i = 0; i < fields.Length; ++i)
            {
                if (BitOps.TestBit(bytes, maskOffset + i))
                {
                    Schema.Field f = fields[i];
                    // DeserializeField moves off past the field and its padding, so the next
                    // present field is read from the right place; absent fields consume no bytes.
                    data[f.Index] = DeserializeField(f.CompleteDataType, bytes, ref off, order);
                }
            }
        }

        /// <summary>
        /// Decodes one value at off and leaves off at the start of the next value; it serves both
        /// tuple fields and, through DeserializeList, list elements.
        /// </summary>
        private object DeserializeField(
            CompleteDataType cdt, byte[] bytes, ref int off, ByteOrder order)
        {
            DataType.EnumVal type = cdt.DataType.EnumValue;
            switch (type)
            {
                case DataType.EnumVal.INT:
                    int intValue = ByteOrder.GetInt(bytes, off);
                    off += DataType.INT.GetSize();
                    return intValue;

                case DataType.EnumVal.DOUBLE:
                    double doubleValue = ByteOrder.GetDouble(bytes, off);
                    off += DataType.DOUBLE.GetSize();
                    return doubleValue;

                case DataType.EnumVal.STRING:
                    int len = ByteOrder.GetInt(bytes, off);
                    off += 4;
                    CheckLength(len, bytes, off);
                    // Example: a length of 5 read at offset 40 puts the text at bytes 44 to 48 and
                    // leaves off at RoundToWord(49) = 52.
                    string strValue = Encoding.UTF8.GetString(bytes, off, len);
                    off = BitOps.RoundToWord(off + len);
                    return strValue;

                case DataType.EnumVal.TIMESTAMP:
                    long val = ByteOrder.GetLong(bytes, off);
                    off += DataType.TIMESTAMP.GetSize();
                    // The long holds the milliseconds shifted left by one with the kind flag ORed
                    // in, as SerializeValue writes it; masking with INTERVAL recovers the flag and
                    // shifting right by one recovers the milliseconds, so 1000 ms is stored as
                    // 2000 before the flag is added.
                    return Timestamp.Msecs(Timestamp.INTERVAL & val, val >> 1);

                case DataType.EnumVal.BOOL:
                    bool boolValue = ByteOrder.GetBool(bytes, off);
                    off += DataType.BOOL.GetSize();
                    return boolValue;

                case DataType.EnumVal.LONG:
                    long longValue = ByteOrder.GetLong(bytes, off);
                    off += DataType.LONG.GetSize();
                    return longValue;

                case DataType.EnumVal.BLOB:
                    len = ByteOrder.GetInt(bytes, off);
                    off += 4;
                    CheckLength(len, bytes, off);

                    // The view over the input buffer is cloned rather than kept as a view into
                    // bytes.
                    object blobValue = ByteArrayView.MakeView(bytes, off, len).Clone();

                    // All DraraNor tuples have a size being a multiple of 4
                    off = BitOps.RoundToWord(off + len);
                    return blobValue;

                case DataType.EnumVal.TUPLE:
                    len = ByteOrder.GetInt(bytes, off);
                    off += 4;
                    CheckLength(len, bytes, off);
                    // The nested bytes begin with their own length word and null mask, which the
                    // nested constructor skips and reads; the outer prefix len is used only to
                    // check bounds and to skip past the nested tuple.
                    TupleRep nested = new TupleRep(cdt.Schema, bytes, off, order);

                    // All tuples are 4 byte padded
                    off = BitOps.RoundToWord(off + len);

                    return nested;

                case DataType.EnumVal.LIST:
                    int length = ByteOrder.GetInt(bytes, off);
                    off += 4;
                    CheckLength(length, bytes, off);

                    // DeserializeList reads the count, the mask and the elements itself and moves
                    // off past them; the prefix length is used only for the bounds check.
                    IList<object> listValue = DeserializeList(cdt.ElementType, bytes, ref off, order);

                    // All tuples are 4 byte padded
                    off = BitOps.RoundToWord(off);

                    return listValue;

                case DataType.EnumVal.FUNCTION:
                    int funLen = ByteOrder.GetInt(bytes, off);
                    off += 4;
                    CheckLength(funLen, bytes, off);
                    string functionJSON = SBUtil.Encoding.GetString(bytes, off, funLen);
                    // A function body is JSON text, decoded with SBUtil.Encoding and rebuilt
                    // against the field's complete data type.
                    Function functionValue = JSONUtil.JSONStringToFunction(cdt, functionJSON);
                    off = BitOps.RoundToWord(off + funLen);
                    return functionValue;

                default:
                    throw new IllegalArgumentException(
                        "DataType " + cdt.DataType + " is not supported");
            }
        }

        /// <summary>
        /// Reads the list body written by SerializeListValue: a 4-byte element count, a word-padded
        /// null mask, then each non-null element in order.
        /// </summary>
        private IList<object> DeserializeList(
            CompleteDataType elementType, byte[] bytes, ref int off, ByteOrder order)
        {
            int numElements = ByteOrder.GetInt(bytes, off);
            off += 4;
            // The mask byte count is computed in long arithmetic, so a count near int.MaxValue
            // cannot overflow before the comparison; a negative count, or a mask longer than the
            // remaining buffer, is rejected.
            if (numElements < 0 || (numElements + 7L) / 8 > (long)bytes.Length - off)
                throw new IndexOutOfRangeException(string.Format("Invalid element count ({0}) in list", numElements));

            // Skip the NULL mask for elements
            int nullMaskOffset = off;
            // Example: 10 elements need 2 mask bytes, padded to 4, so the elements start 4 bytes
            // after the mask begins.
            int nullMaskSize = BitOps.RoundToWord(BitOps.BytesRequiredForBits(numElements));
            int elementsOffset = nullMaskOffset + nullMaskSize;
            off = elementsOffset;

            IList<object> elements = new List<object>(numElements);

            // Deserialize each element
            for (int i = 0; i < numElements; i++)
            {
                // NULL check
                if (BitOps.TestBit(bytes, nullMaskOffset, i))
                {
                    // A set bit means element i has a body; a clear bit gives a null entry that
                    // takes no bytes.
                    object element = DeserializeField(elementType, bytes, ref off, order);
                    elements.Add(element);
                }
                else
                {
                    elements.Add(null);
                }
            }

            return elements;
        }

        private static void CheckLength(int length, byte[] bytes, int off)
        {
            // Rejects negative lengths and lengths that run past the buffer end; for example, with
            // a 64-byte buffer and off at 60, any length over 4 throws.
            if (length < 0 || length > bytes.Length - off)
                throw new IndexOutOfRangeException(string.Format("Invalid size ({0}) at offset {1}", length, off));
        }

        /*********************  Cloning Methods  ***********************/

        /// <summary>
        /// Clones a field value according to its complete data type.
        /// </summary>
        private object CloneField(object obj, CompleteDataType cdt)
        {
            // Lists are checked first, because their contents are copied element by element rather
            // than through ICloneable.
            if (cdt.DataType.Equals(DataType.LIST))
            {
                return CloneList(obj, cdt.ElementType);
            }

            // Values whose data type DataType.IsValueType accepts are returned as the same object,
            // without copying.
            if (DataType.IsValueType(cdt.DataType))
            {
                return obj;
            }
            else
            {
                // Any other value is cast to ICloneable, and its Clone result is used.
                ICloneable cloneable = (ICloneable)obj;
                if (cloneable == null)
                {
                    throw new DraraNorException(
                        "Don't know how to clone field value of type " + cdt.DataType);
                }

                return cloneable.Clone();
            }
        }

        private object CloneList(object obj, CompleteDataType cdt)
        {
            // Only IList<object> is accepted; other list types fail the as-cast and raise
            // DraraNorException.
            IList<object> list = obj as IList<object>;
            if (list == null)
            {
                throw new DraraNorException(string.Format(
                    "Unexpected type {0} for List field value (expected IList<object>)", obj.GetType()));
            }

            IList<object> clone = new List<object>(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                object element = list[i];
                if (element == null)
                {
                    clone.Add(null);
                    continue;
                }

                // Elements go through CloneField with the element type, so a list of lists
                // recurses back into CloneList.
                clone.Add(CloneField(element, cdt));
            }

            return clone;
        }

        /*********************  Length Computation  ***********************/

        /// <summary>
        /// Compute the size in bytes of the specified field in the tuple.
        /// </summary>
        /// <param name="tuple">the owning TupleRep</param>
        /// <param name="fld">the field</param>
        /// <returns>number of bytes needed for the field</returns>
        private int GetFieldLength(TupleRep tuple, Schema.Field fld)
        {
            int len;
            // Mirrors SerializeValue for one tuple field: fixed-size types use the field size, and
            // variable-length types add a 4-byte length prefix and round up to a word.
            DataType.EnumVal type = fld.GetDataType().EnumValue;
            switch (type)
            {
                case DataType.EnumVal.INT:
                case DataType.EnumVal.DOUBLE:
                case DataType.EnumVal.TIMESTAMP:
                case DataType.EnumVal.BOOL:
                case DataType.EnumVal.LONG:
                    len = fld.Size;
                    break;

                case DataType.EnumVal.STRING:
                    // UTF-8 bytes are counted, not characters, because bytes are what
                    // SerializeValue writes; a 5-character string with one two-byte character is 6
                    // bytes, plus 4 for the prefix, rounded to 12.
                    len = BitOps.RoundToWord(Encoding.UTF8.GetBytes(GetStringImpl(fld)).Length + 4);
                    break;

                case DataType.EnumVal.BLOB:
                    len = BitOps.RoundToWord(GetBlobBufferImpl(fld).Length + 4);
                    break;

                case DataType.EnumVal.TUPLE:
                    // A nested tuple costs its own full length plus the outer 4-byte prefix.
                    len = BitOps.RoundToWord(GetTupleImpl(fld).GetTupleLength() + 4);
                    break;

                case DataType.EnumVal.LIST:
                    // The list length already includes its prefix and padding, so it is not
                    // rounded again here.
                    len = GetListLength(fld.GetElementType(), tuple.GetList(fld));
                    break;

                case DataType.EnumVal.FUNCTION:
                    // IncludeNulls is the same option SerializeValue uses, so the JSON counted
                    // here matches the JSON that is written.
                    string functionJSON = JSONUtil.FunctionToJSONString(tuple.GetFunction(fld), JSONUtil.Options.IncludeNulls);
                    len = BitOps.RoundToWord(4 /* length */ + SBUtil.Encoding.GetByteCount(functionJSON));
                    break;

                default:
                    throw new DraraNorException("Unsupported data type: " + fld.GetDataType());
            }

            return len;
        }

        private int GetValueLength(CompleteDataType cdt, object val)
        {
            int len;
            // Applies the same rules as GetFieldLength but works from a value and a complete data
            // type, so it can size list elements, which have no Schema.Field.
            DataType.EnumVal type = cdt.DataType.EnumValue;
            switch (type)
            {
                case DataType.EnumVal.INT:
                case DataType.EnumVal.DOUBLE:
                case DataType.EnumVal.TIMESTAMP:
                case DataType.EnumVal.BOOL:
                case DataType.EnumVal.LONG:
                    len = cdt.DataType.GetSize();
                    break;

                case DataType.EnumVal.STRING:
                    len = BitOps.RoundToWord(SBUtil.Encoding.GetByteCount((string)val) + 4);
                    break;

                case DataType.EnumVal.BLOB:
                    len = BitOps.RoundToWord(((ByteArrayView)val).Length + 4);
                    break;

                case DataType.EnumVal.TUPLE:
                    len = BitOps.RoundToWord(((Tuple)val).GetTupleLength() + 4);
                    break;

                case DataType.EnumVal.LIST:
                    len = GetListLength(cdt, (IList<object>)val);
                    break;

                case DataType.EnumVal.FUNCTION:
                    string functionJSON = JSONUtil.FunctionToJSONString((Function)val, JSONUtil.Options.IncludeNulls);
                    len = BitOps.RoundToWord(4 /* length */ + SBUtil.Encoding.GetByteCount(functionJSON));
                    break;

                default:
                    throw new DraraNorException("Unsupported data type: " + cdt.DataType);
            }

            return len;
        }

        /// <summary>
        /// Sums a list body: the outer length word, the element count, the word-padded null mask
        /// and the bodies of the non-null elements. Example: three elements with one null give 4 +
        /// 4 + RoundToWord(1) = 12, plus the sizes of the two present elements.
        /// </summary>
        private int GetListLength(CompleteDataType elementType, IList<object> list)
        {
            // 4 bytes each for length and number of elements
            int len = 4 + 4 + BitOps.RoundToWord(BitOps.BytesRequiredForBits(list.Count));

            foreach (var e in list)
            {
                // NULL elements don't count
                if (e == null)
                {
                    continue;
                }

                len += GetValueLength(elementType, e);
            }

            return len;
        }

        /*********************  Serialization Methods  ***********************/

        private void SerializeField(Schema.Field fld, object obj, Stream stream, ByteOrder byteOrder)
        {
            // The value is read again from the slot by field index and encoded with the field's
            // complete data type.
            SerializeValue(fld.GetCompleteDataType(), data[fld.Index], stream, byteOrder);
        }

        private void SerializeValue(CompleteDataType cdt, object val, Stream stream, ByteOrder byteOrder)
        {
            // Stays null for blob and list values, which write their own bytes directly; for other
            // types it holds the payload written after the switch.
            byte[] bytes = null;

            switch (cdt.DataType.EnumValue)
            {
                case DataType.EnumVal.INT:
                    bytes = BitConverter.GetBytes((int)val);
                    break;

                case DataType.EnumVal.DOUBLE:
                    bytes = BitConverter.GetBytes(BitConverter.DoubleToInt64Bits((double)val));
                    break;

                case DataType.EnumVal.STRING:
                    string str = (string)val;
                    bytes = Encoding.UTF8.GetBytes(str);
                    // Variable-length values write a 4-byte prefix before the payload, and that
                    // prefix is the encoded byte count, not the character count.
                    byte[] strLen = BitConverter.GetBytes(bytes.Length);
                    stream.Write(strLen, 0, strLen.Length);
                    break;

                case DataType.EnumVal.TIMESTAMP:
                    Timestamp t = (Timestamp)val;
                    // The milliseconds are doubled, a one-bit left shift, and the kind flag is
                    // ORed in; this is the inverse of the decoding in DeserializeField.
                    bytes = BitConverter.GetBytes(t.ToMsecs() * 2 | (t.IsInterval() ? Timestamp.INTERVAL : Timestamp.TIMESTAMP));
                    break;

                case DataType.EnumVal.BOOL:
                    bytes = (bool)val ? TRUE_BYTES : FALSE_BYTES;
                    break;

                case DataType.EnumVal.LONG:
                    bytes = BitConverter.GetBytes((long)val);
                    break;

                case DataType.EnumVal.BLOB:
                    ByteArrayView blob = (ByteArrayView)val;
                    byte[] blobLen = BitConverter.GetBytes(blob.Length);
                    stream.Write(blobLen, 0, blobLen.Length);
                    stream.Write(blob.Array, blob.Offset, blob.Length);
                    break;

                case DataType.EnumVal.TUPLE:
                    // The nested tuple serializes itself, including its own length word and mask,
                    // and the outer prefix records the size of that whole array.
                    bytes = ((Tuple)val).Serialize(byteOrder);
                    byte[] tupLen = BitConverter.GetBytes(bytes.Length);
                    stream.Write(tupLen, 0, tupLen.Length);
                    break;

                case DataType.EnumVal.LIST:
                    // SerializeListValue writes its own length word and padding, so bytes stays
                    // null for lists.
                    SerializeListValue((IList<object>)val, cdt.ElementType, stream, byteOrder);
                    break;

                case DataType.EnumVal.FUNCTION:
                    string json = JSONUtil.FunctionToJSONString((Function)val, JSONUtil.Options.IncludeNulls);
                    bytes = SBUtil.Encoding.GetBytes(json);
                    byte[] len = BitConverter.GetBytes(bytes.Length);
                    stream.Write(len, 0, len.Length);
                    break;

                default:
                    throw new DraraNorException("Unsupported data type: " + cdt.DataType);
            }

            // This step is skipped for blobs and lists, whose bodies are already in the stream;
            // the padding step after it runs for every type.
            if (bytes != null)
            {
                // Write it out
                stream.Write(bytes, 0, bytes.Length);
            }

            // Pad the field out to a word boundary regardless of their native length
            stream.Position = BitOps.RoundToWord((int)stream.Position);
        }

        /// <summary>
        /// Writes a list body as a 4-byte total length, the element count, a word-padded null mask
        /// and each non-null element; the length and the mask are reserved first and filled in once
        /// the element bytes are known.
        /// </summary>
        private void SerializeListValue(IList<object> list, CompleteDataType cdt, Stream stream, ByteOrder byteOrder)
        {
            int valueCount = list.Count;

            // Store the position of the length so we can fix it up later
            int lengthPos = (int)stream.Position;
            // The length slot is skipped rather than written, since the total is known only after
            // the elements have been written.
            stream.Position += 4;

            byte[] lengthBuf = BitConverter.GetBytes(valueCount);
            stream.Write(lengthBuf, 0, lengthBuf.Length);

            // Save the position of the NULL mask, space has already been reserved for it
            int nullMaskOffset = (int)stream.Position;
            int nullMaskSize = BitOps.RoundToWord(BitOps.BytesRequiredForBits(list.Count));
            byte[] nullMask = new byte[nullMaskSize];
            // The mask bytes are skipped for now; bits are collected in nullMask and written back
            // after the elements.
            stream.Position += nullMaskSize;

            // Serialize the elements as the correct native type
            for (int i = 0; i < valueCount; i++)
            {
                object element = list[i];
                if (element == null)
                {
                    continue;
                }

                // A bit is set only for a present element, matching the TestBit check in
                // DeserializeList.
                BitOps.SetBit(nullMask, 0, i);
                SerializeValue(cdt, element, stream, byteOrder);
            }

            // Compute the final length taking into account the 4 byte value length at the beginning
            int end = (int)stream.Position;
            // The length covers the count, the mask and the elements but not the length word
            // itself; a list starting at position 100 and ending at 120 records 16.
            int length = end - lengthPos - 4;

            // Fix up the size of the list now that we have value length
            stream.Position = lengthPos;
            lengthBuf = BitConverter.GetBytes(length);
            stream.Write(lengthBuf, 0, lengthBuf.Length);

            // Write the NULL mask into it's placeholder
            stream.Position = nullMaskOffset;
            // Both placeholders are filled by seeking back, and Position is then restored to the
            // word-rounded end so the next field follows the list.
            stream.Write(nullMask, 0, nullMaskSize);

            // Make sure we're still aligned on an word boundary.
            stream.Position = BitOps.RoundToWord(end);
        }

        /// <summary>
        /// Verifies that the specified schema field is of the correct type and contains a non null value.
        /// </summary>
        private void CheckTypeAndNonNull(Schema.Field field, DataType dataType)
        {
            if (field.GetDataType() != dataType)
            {
                throw new TupleException(field.Name
                                         + ": Expecting type: " + dataType
                                         + " got type: " + field.GetDataType());
            }

            // An index of -1 marks a field that did not come from this tuple's schema; checking it
            // first keeps the slot lookup below from indexing with -1.
            if (field.Index == -1)
            {
                throw new TupleException(
                    "Field " + field.Name + " does not belong to this tuple's schema");
            }

            // Null is tested last, so type and membership errors are reported even when the slot
            // is empty.
            if (data[field.Index] == null)
            {
                throw new NullValueException(
                    "Encountered a null value in field \"" + field.Name + "\"");
            }
        }

        /// <summary>
        /// Builds the bit layout that Deserialize reads: the bit at Field.Index is set for each
        /// non-null field, in an array sized by the schema's null mask size.
        /// </summary>
        private byte[] CreateNullMask()
        {
            byte[] mask = new byte[_schema.GetNullMaskSize()];

            foreach (Schema.Field value in _schema.Fields)
            {
                if (data[value.Index] != null)
                {
                    BitOps.SetBit(mask, value.Index);
                }
            }

            return mask;
        }
    }
}
