using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DraraNor.SB
{
    /// <summary>
    /// This is an in place representation of a tuple, i.e. the serialized tuple is completely stored
    /// in a buffer. Internally accessing fields in the tuple requires parsing however this representation
    /// is more efficient when passing between kernels, since no serialization and deserialization is involved.
    /// </summary>
    /// <seealso cref="TupleRep"/>
    internal class ReadOnlyTupleRep : Tuple, ICloneable
    {
        public const int TUPLEID_OFFSET = 0;

        /* ByteOrder of the buffer. */
        private ByteOrder order;

        /* The buffer holding the serialized tuple. */
        private byte[] data;

        /* The offset where the serialized tuple starts in this.data */
        private int offset;

        /* The length of the serialized tuple */
        private int length;

        /* Per-field byte offsets into this.data. NULL fields are indicated by offset < 0 */
        private int[] valueOffsets;

        /* If we have a nested tuple in a field, cache it here */
        private ReadOnlyTupleRep[] nestedTuples;

        /* If we have a list field, cache it here */
        private IList<object>[] nestedLists;

        /* If we have a function field, cache it here */
        private Function[] nestedFunctions;

        /// <summary>
        /// Constructs a read-only tuple with the specified schema over the specified byte array.
        /// </summary>
        /// <param name="schema">the schema</param>
        /// <param name="bytes">the buffer holding a serialized tuple</param>
        /// <param name="off">the offset to serialized tuple data in the buffer</param>
        /// <exception cref="TupleException">if the serialized tuple is incompatible with the schema</exception>
        public ReadOnlyTupleRep(Schema schema, byte[] bytes, int off, ByteOrder byteOrder)
        {
            this._schema = schema;
            this.Reset(schema, bytes, off, byteOrder);
        }

        /// <inheritdoc/>
        public override bool IsReadOnly()
        {
            return true;
        }

        /// <inheritdoc/>
        protected override bool IsNullImpl(Schema.Field field)
        {
            // Reset stores -1 for every field whose mask bit is clear, so a negative offset means
            // null.
            return valueOffsets[field.Index] < 0;
        }

        /// <inheritdoc/>
        protected override bool GetBooleanImpl(Schema.Field field)
        {
            int offset = CheckTypeAndNonNull(field, DataType.BOOL);
            return data[offset] != 0;
        }

        /// <inheritdoc/>
        protected override int GetIntImpl(Schema.Field field)
        {
            int offset = CheckTypeAndNonNull(field, DataType.INT);
            return ByteOrder.GetInt(data, offset);
        }

        /// <inheritdoc/>
        protected override long GetLongImpl(Schema.Field field)
        {
            int offset = CheckTypeAndNonNull(field, DataType.LONG);
            return ByteOrder.GetLong(data, offset);
        }

        /// <inheritdoc/>
        protected override double GetDoubleImpl(Schema.Field field)
        {
            int offset = CheckTypeAndNonNull(field, DataType.DOUBLE);
            return ByteOrder.GetDouble(data, offset);
        }

        /// <inheritdoc/>
        protected override string GetStringImpl(Schema.Field field)
        {
            int off = CheckTypeAndNonNull(field, DataType.STRING);
            int len = ByteOrder.GetInt(data, off);
            return SBUtil.Encoding.GetString(data, off + 4, len);
        }

        /// <inheritdoc/>
        protected override Timestamp GetTimestampImpl(Schema.Field field)
        {
            int off = CheckTypeAndNonNull(field, DataType.TIMESTAMP);
            long val = ByteOrder.GetLong(data, off);
            return Timestamp.Msecs(Timestamp.INTERVAL & val, val >> 1);
        }

        /// <inheritdoc/>
        protected override ByteArrayView GetBlobBufferImpl(Schema.Field field)
        {
            int off = CheckTypeAndNonNull(field, DataType.BLOB);
            int len = ByteOrder.GetInt(data, off);
            return ByteArrayView.MakeView(data, off + 4, len);
        }

        /// <inheritdoc/>
        protected override Tuple GetTupleImpl(Schema.Field field)
        {
            int offset = CheckTypeAndNonNull(field, DataType.TUPLE);
            // Nested tuples, lists and functions are built once in Reset and returned from these
            // caches, so repeated reads share the same object.
            return nestedTuples[field.Index];
        }

        /// <inheritdoc/>
        protected override IList<object> GetListImpl(Schema.Field field)
        {
            int offset = CheckTypeAndNonNull(field, DataType.LIST);
            return nestedLists[field.Index];
        }

        /// <inheritdoc/>
        protected override Function GetFunctionImpl(Schema.Field field)
        {
            int offset = CheckTypeAndNonNull(field, DataType.FUNCTION);
            return nestedFunctions[field.Index];
        }

        protected override void SetNullImpl(Schema.Field field)
        {
            throw new NotSupportedException("Attempting to modify a read-only tuple");
        }

        protected override void SetBooleanImpl(Schema.Field field, bool value)
        {
            throw new NotSupportedException("Attempting to modify a read-only tuple");
        }

        protected override void SetIntImpl(Schema.Field field, int value)
        {
            throw new NotSupportedException("Attempting to modify a read-only tuple");
        }

        protected override void SetLongImpl(Schema.Field field, long value)
        {
            throw new NotSupportedException("Attempting to modify a read-only tuple");
        }

        protected override void SetDoubleImpl(Schema.Field field, double value)
        {
            throw new NotSupportedException("Attempting to modify a read-only tuple");
        }

        protected override void SetStringImpl(Schema.Field field, string value)
        {
            throw new NotSupportedException("Attempting to modify a read-only tuple");
        }

        protected override void SetTimestampImpl(Schema.Field field, Timestamp value)
        {
            throw new NotSupportedException("Attempting to modify a read-only tuple");
        }

        protected override void SetBlobBufferImpl(Schema.Field field, ByteArrayView value)
        {
            throw new NotSupportedException("Attempting to modify a read-only tuple");
        }

        protected override void SetTupleImpl(Schema.Field field, Tuple value)
        {
            throw new NotSupportedException("Attempting to modify a read-only tuple");
        }

        protected override void SetListImpl(Schema.Field field, IList<object> value)
        {
            throw new NotSupportedException("Attempting to modify a read-only tuple");
        }

        protected override void SetFunctionImpl(Schema.Field field, Function value)
        {
            throw new NotSupportedException("Attempting to modify a read-only tuple");
        }

        /// <inheritdoc/>
        public override void Clear()
        {
            throw new NotSupportedException("Attempting to modify a read-only tuple");
        }

        /// <inheritdoc/>
        public override Tuple CreateWritableTuple()
        {
            // Round trip through a little-endian copy to obtain a writable tuple for this schema.
            return this.Schema.CreateTuple(Serialize(ByteOrder.LITTLE_ENDIAN), 0, ByteOrder.LITTLE_ENDIAN);
        }

        /// <inheritdoc/>
        public override int Serialize(Stream stream, ByteOrder byteOrder)
        {
            // The buffer is written as is; the byteOrder argument does not change bytes already
            // laid out in the stored order.
            stream.Write(data, offset, length);
            return length;
        }

        /// <inheritdoc/>
        public override byte[] Serialize(ByteOrder byteOrder)
        {
            int len = length;
            byte[] buffer = new byte[len];
            Array.Copy(data, offset, buffer, 0, len);

            return buffer;
        }

        /// <inheritdoc/>
        public override void Verify()
        {
        }

        /// <inheritdoc/>
        public override object Clone()
        {
            byte[] origBuf = this.data;
            byte[] buf = new byte[origBuf.Length];
            // Only length bytes from offset are copied, to the start of the new buffer, so the
            // copy starts at offset 0.
            Array.Copy(origBuf, offset, buf, 0, length);

            return new ReadOnlyTupleRep(this.Schema, buf, 0, this.order);
        }

        /// <inheritdoc/>
        public override int GetTupleLength()
        {
            return this.length;
        }

        /*********************  Methods  ***********************/
        /// <summary>
        /// Resets this ReadOnlyTupleRep to hold a different serialized tuple.
        /// <para />
        /// 
        /// This is used to optimize Tuple handling in cases where a tuple is being reused in a loop.
        /// Internal memory blocks allocated for pre-computing offsets and nested tuples are reused
        /// rather than allocated each time a new tuple is needed.
        /// <para />
        /// 
        /// NOTE: The newly specified <param name="newSchema" /> must be equal to this instance's current schema.
        /// </summary>
        /// <param name="newSchema">the new schema of the tuple to look at</param>
        /// <param name="bytes">the buffer holding a serialized tuple</param>
        /// <param name="off">the offset to serialized tuple data in the buffer</param>
        internal void Reset(Schema newSchema, byte[] bytes, int off, ByteOrder byteOrder)
        {
            // The cached arrays are sized by the current schema, so a different schema would not
            // fit them.
            if (!newSchema.Equals(this._schema))
            {
                throw new TupleException(string.Format(
                    "Tuple.reset(), schemas do not match. Expecting hash: {0}, got: {1}",
                    this._schema.GetHash(), newSchema.GetHash()));
            }

            int len = _schema.Fields.Length;
            // The per-field arrays are allocated once and cleared on later calls, so a reused
            // instance does not allocate for each tuple.
            if (valueOffsets == null)
            {
                // First time init of offsets block
                valueOffsets = new int[len];
                nestedTuples = new ReadOnlyTupleRep[len];
                nestedLists = new IList<object>[len];
                nestedFunctions = new Function[len];
            }
            else
            {
                // Just clear everything
                Array.Clear(valueOffsets, 0, len);
                Array.Clear(nestedTuples, 0, len);
                Array.Clear(nestedLists, 0, len);
                Array.Clear(nestedFunctions, 0, len);
            }

            this.data = bytes;
            this.offset = off;
            this.order = byteOrder;

            // skip the C2 tuple size field
            off += 4;

            // compute the start of the null mask, in bits
            int maskOffset = off * 8;

            // skip the mask for reading the rest of the data
            off += _schema.GetNullMaskSize();

            // now iterate over the mask and index the encoded fields
            Schema.Field[] fields = _schema.Fields;
            for (int i = 0; i < fields.Length; ++i)
            {
                if (BitOps.GetBit(data, maskOffset + i) != 0)
                {
                    Schema.Field f = fields[i];

                    // Each present field's offset must lie inside the buffer and not before the
                    // tuple start, otherwise the field is rejected.
                    if (this.offset > off || off >= data.Length)
                        throw new IndexOutOfRangeException(string.Format("Invalid offset for field: {0}", f.Name));

                    valueOffsets[i] = off;

                    // Deserializing the field also moves it forward one spot in the payload
                    off += DeserializeField(f, this.data, off, this, byteOrder);
                }
                else
                {
                    valueOffsets[i] = -1;
                }
            }

            // The length is the bytes actually walked, not the value in the size word.
            length = off - this.offset;
        }

        /*********************  Helper Methods  ***********************/

        private byte[] CopyVarData(Schema.Field field, DataType dataType)
        {
            int off = CheckTypeAndNonNull(field, dataType);
            int dataLength = ByteOrder.GetInt(data, off);

            byte[] retval = new byte[dataLength];
            Array.Copy(data, off + 4, retval, 0, dataLength);

            return retval;
        }

        private int CheckTypeAndNonNull(Schema.Field field, DataType dataType)
        {
            if (field.GetDataType() != dataType)
            {
                throw new TupleException(field.Name
                                         + " Expecting type: " + dataType
                                         + " got type: " + field.DataType);
            }

            int off = valueOffsets[field.Index];
            if (off < 0)
            {
                throw new NullValueException(
                    "Encountered a null value in field \"" + field.Name + "\"");
            }

            return off;
        }

        /// <summary>
        /// Deserializes the specified field from the specified data block and returns
        /// the byte length of the serialized field.
        /// </summary>
        /// <param name="field">the field Schema.Field</param>
        /// <param name="data">the buffer holding the serialized tuple</param>
        /// <param name="offset">the start of the serialized field data in buf</param>
        /// <returns>the length of the serialized field.</returns>
        private static int DeserializeField(Schema.Field field, byte[] data, int offset, ReadOnlyTupleRep tupleRep, ByteOrder byteOrder)
        {
            DataType.EnumVal type = field.DataType.EnumValue;
            switch (type)
            {
                case DataType.EnumVal.INT:
                case DataType.EnumVal.DOUBLE:
                case DataType.EnumVal.TIMESTAMP:
                case DataType.EnumVal.BOOL:
                case DataType.EnumVal.LONG:
                    return field.Size;

                case DataType.EnumVal.STRING:
                case DataType.EnumVal.BLOB:
                    int length = ByteOrder.GetInt(data, offset);
                    // Lengths are checked against the bytes after the 4-byte prefix so reads stay
                    // inside the buffer.
                    if (length < 0 || length > data.Length - offset - 4)
                        throw new IndexOutOfRangeException(string.Format("Invalid size ({0}) in field: {1}", length, field.Name));

                    // 4 bytes for length + length of actual data, aligned to a word
                    return BitOps.RoundToWord(4 + length);

                case DataType.EnumVal.TUPLE:
                    {
                        length = ByteOrder.GetInt(data, offset);
                        if (length < 0 || length > data.Length - offset - 4)
                            throw new IndexOutOfRangeException(string.Format("Invalid size ({0}) in field: {1}",
                                length, field.Name));
                        int index = field.Index;
                        // The nested tuple is parsed immediately, so a malformed nested value
                        // fails while the outer tuple is being reset.
                        tupleRep.nestedTuples[index] = new ReadOnlyTupleRep(field.Schema, data, offset + 4, byteOrder);
                        // 4 bytes for length + length of actual data
                        return 4 + length;
                    }

                case DataType.EnumVal.LIST:
                    {
                        length = ByteOrder.GetInt(data, offset);
                        if (length < 0 || length > data.Length - offset - 4)
                            throw new IndexOutOfRangeException(string.Format("Invalid size ({0}) in field: {1}",
                                length, field.Name));
                        // The list reader is given the offset of the length word, not of the
                        // elements.
                        IList<object> list = ReadOnlyListUtil.CreateReadOnlyList(field.ElementType, data, offset, byteOrder);
                        tupleRep.nestedLists[field.Index] = list;

                        // 4 bytes for length + length of actual data
                        return 4 + length;
                    }

                case DataType.EnumVal.FUNCTION:
                    {
                        length = ByteOrder.GetInt(data, offset);
                        if (length < 0 || length > data.Length - offset - 4)
                            throw new IndexOutOfRangeException(string.Format("Invalid size ({0}) in field: {1}",
                                length, field.Name));
                        string functionJSON = SBUtil.Encoding.GetString(data, offset + 4, length);
                        Function function = JSONUtil.JSONStringToFunction(field.CompleteDataType, functionJSON);
                        tupleRep.nestedFunctions[field.Index] = function;

                        // 4 bytes for length + length of actual data, aligned to a word
                        return BitOps.RoundToWord(4 + length);
                    }

                default:
                    throw new IllegalArgumentException(
                        "DataType " + field.DataType + " is not supported");
            }
        }
    }
}
