/*
 * Provides the type-dispatch helpers that turn a column's data type into a way of reading its
 * values. For readers it picks delegate getters from CxxReader or CxxArrayReader through DataType
 * visitors and supplies its own getters for binary data, one of which defers reading blob
 * contents. It also builds lazily loaded read-only lists for a column through
 * CxxReaderImmutableList. EnumerateBlock builds a CxxReaderVisitor subclass, runs one Read and
 * hands back a sequence of DataValue objects over the buffer that Read filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cxx
{
    [DoNotUseOutsideAssembly]
    internal static class CxxReaderUtilities
    {
        /// <summary>
        /// Eager binary getter: once bound to a reader, it decodes count values of column ix into
        /// BinaryLargeObject instances through BinaryLargeObject.Create and fills data and valid.
        /// </summary>
        private static readonly ReaderMethodGetter<BinaryLargeObject> binaryMethodReaderGetter = (CxxReader reader) =>
                new ReaderMethod<BinaryLargeObject>((ulong ix, BinaryLargeObject[] data, bool[] valid, ulong count) =>
                    reader.ReadBinary<BinaryLargeObject>(ix, data, valid, count, BinaryLargeObject.Create));

        /// <summary>
        /// Lazy binary getter: only offsets are read, validity comes from CxxReader.IsValidOffset,
        /// and each slot gets a BlobGetter holding the reader, column and offset so the bytes can
        /// be fetched later.
        /// </summary>
        private static readonly ReaderMethodGetter<BlobGetter> binaryMethodReaderGetter2 = (CxxReader reader) =>
                new ReaderMethod<BlobGetter>((ulong ix, BlobGetter[] data, bool[] valid, ulong count) =>
                    {
                        var offsets = reader.ReadBinaryOffsets(ix, count);
                        // count is cast to int here, so the returned offsets and both buffers must
                        // hold at least count entries.
                        for (int i = 0; i < (int)count; ++i)
                        {
                            valid[i] = CxxReader.IsValidOffset(offsets[i]);
                            data[i] = new BlobGetter(reader, ix, offsets[i]);
                        }
                    });

        /// <summary>
        /// Array form: the target array's length sets how many byte arrays the reader fills, and a
        /// builder turns each into a BinaryLargeObject; no validity flags are produced on this
        /// path.
        /// </summary>
        private static readonly ArrayReaderMethodGetter<BinaryLargeObject> binaryMethodArrayReaderGetter =
            (CxxArrayReader reader) =>
                new ArrayReaderMethod<BinaryLargeObject>((data =>
                    {
                        int size = data.Length;
                        byte[][] sizePointers = new byte[size][];
                        reader.ReadBinary(sizePointers);
                        for (int i = 0; i < size; i++)
                        {
                            BinaryLargeObjectBuilder builder = new BinaryLargeObjectBuilder(sizePointers[i]);
                            data[i] = builder.Build();
                        }
                    }));

        /// <summary>
        /// Each of the three properties returns the same static delegate instance on every call.
        /// </summary>
        public static ArrayReaderMethodGetter<BinaryLargeObject> BinaryMethodArrayReaderGetter
        {
            get
            {
                return binaryMethodArrayReaderGetter;
            }
        }

        public static ReaderMethodGetter<BinaryLargeObject> BinaryMethodReaderGetter
        {
            get
            {
                return binaryMethodReaderGetter;
            }
        }

        public static ReaderMethodGetter<BlobGetter> BinaryMethodReaderGetter2
        {
            get
            {
                return binaryMethodReaderGetter2;
            }
        }
        
        /// <summary>
        /// Turns the visitor callbacks into an enumerable: Read on the base class fills a typed
        /// buffer and calls the matching override, which stores a lazy sequence over that buffer in
        /// theEnum.
        /// </summary>
        private class CreateEnumeratorVisitor: CxxReaderVisitor, IEnumerable<DataValue>
        {
            /// <summary>
            /// Null until a Read override has run; EnumerateBlock calls Read before handing the
            /// object out.
            /// </summary>
            private IEnumerable<DataValue> theEnum;

            public CreateEnumeratorVisitor(ulong index, CxxReader reader) : base(index, reader)
            {
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return theEnum.GetEnumerator();
            }

            public IEnumerator<DataValue> GetEnumerator()
            {
                return theEnum.GetEnumerator();
            }

            public override void ReadInt(int[] data, bool[] valid, ulong count)
            {
                theEnum = Enumerate(data, valid, count);
            }

            public override void ReadBool(bool[] data, bool[] valid, ulong count)
            {
                theEnum = Enumerate(data, valid, count);
            }

            public override void ReadDouble(double[] data, bool[] valid, ulong count)
            {
                theEnum = Enumerate(data, valid, count);
            }
            
            public override void ReadFloat(float[] data, bool[] valid, ulong count)
            {
                theEnum = Enumerate(data, valid, count);
            }

            public override void ReadLong(long[] data, bool[] valid, ulong count)
            {
                theEnum = Enumerate(data, valid, count);
            }

            public override void ReadDecimal(decimal[] data, bool[] valid, ulong count)
            {
                theEnum = Enumerate(data, valid, count);
            }

            public override void ReadString(string[] data, bool[] valid, ulong count)
            {
                theEnum = Enumerate(data, valid, count);
            }

            public override void ReadBinary(BinaryLargeObject[] data, bool[] valid, ulong count)
            {
                theEnum = Enumerate(data, valid, count);
            }

            public override void ReadTimeSpan(TimeSpan[] data, bool[] valid, ulong count)
            {
                theEnum = Enumerate(data, valid, count);
            }

            public override void ReadTime(DateTime[] data, bool[] valid, ulong count)
            {
                theEnum = Enumerate(data, valid, count);
            }

            public override void ReadDate(DateTime[] data, bool[] valid, ulong count)
            {
                theEnum = Enumerate(data, valid, count);
            }

            public override void ReadDateTime(DateTime[] data, bool[] valid, ulong count)
            {
                theEnum = Enumerate(data, valid, count);
            }
            /// <summary>
            /// One DataValue is created per enumeration and is overwritten and yielded again at
            /// every step, so a consumer must copy what it needs before advancing. Example: with
            /// valid {true, false}, the first step yields values[0] and the second yields the same
            /// object set to null.
            /// </summary>
            private static IEnumerable<DataValue> Enumerate<T>(T[] values, bool[] valid, ulong count)
            {
                var dataValue = DataValue.Create<T>();
                for (ulong pos = 0; pos < count; pos++)
                {
                    if (valid[pos])
                    {
                        dataValue.ValidValue = values[pos];
                    }
                    else
                    {
                        dataValue.SetNullValue();
                    }
                    yield return dataValue;
                }
            }
        }
        
        /// <summary>
        /// Reads count values of column index in one call and returns the visitor itself as the
        /// sequence; the values stay in the visitor's buffers and are read as the caller
        /// enumerates.
        /// </summary>
        public static IEnumerable<DataValue> EnumerateBlock(CxxReader reader, ulong index, ulong count)
        {
            CreateEnumeratorVisitor result = new CreateEnumeratorVisitor(index, reader);
            result.Read(count);
            return result;
        }

        /// <summary>
        /// Maps a DataType to the CxxReader getter for its element type by double dispatch through
        /// DataType.Accept. Each cast goes through Delegate because the compiler cannot relate the
        /// getter's concrete element type to T; the cast is checked at run time, so T has to be
        /// compatible with the chosen getter.
        /// </summary>
        private sealed class ReaderMethodGetterFinder<T> : IDataTypeVisitor<ReaderMethodGetter<T>>
        {
            /// <summary>
            /// Undefined columns cannot be read, so the lookup throws InvalidOperation instead of
            /// returning a getter.
            /// </summary>
            public ReaderMethodGetter<T> VisitUndefined()
            {
                throw ExceptionHelper.InvalidOperation("Undefined is not a supported datatype");
            }

            public ReaderMethodGetter<T> VisitString()
            {
                return (ReaderMethodGetter<T>)(Delegate)CxxReader.StringMethodGetter;
            }

            public ReaderMethodGetter<T> VisitInteger()
            {
                return (ReaderMethodGetter<T>)(Delegate)CxxReader.IntMethodGetter;
            }

            public ReaderMethodGetter<T> VisitReal()
            {
                return (ReaderMethodGetter<T>)(Delegate)CxxReader.DoubleMethodGetter;
            }

            public ReaderMethodGetter<T> VisitDate()
            {
                return (ReaderMethodGetter<T>)(Delegate)CxxReader.DateMethodGetter;
            }

            public ReaderMethodGetter<T> VisitDateTime()
            {
                return (ReaderMethodGetter<T>)(Delegate)CxxReader.DateTimeMethodGetter;
            }

            public ReaderMethodGetter<T> VisitTime()
            {
                return (ReaderMethodGetter<T>)(Delegate)CxxReader.TimeMethodGetter;
            }

            public ReaderMethodGetter<T> VisitCurrency()
            {
                return (ReaderMethodGetter<T>)(Delegate)CxxReader.DecimalMethodGetter;
            }

            /// <summary>
            /// T picks the binary path: T = BlobGetter gets the lazy offset-based getter, and any
            /// other T gets the one that builds BinaryLargeObject values immediately.
            /// </summary>
            public ReaderMethodGetter<T> VisitBinary()
            {
                if (typeof(T).Equals(typeof(BlobGetter)))
                {
                    return (ReaderMethodGetter<T>)(Delegate)CxxReaderUtilities.BinaryMethodReaderGetter2;
                }

                return (ReaderMethodGetter<T>)(Delegate)CxxReaderUtilities.BinaryMethodReaderGetter;
            }

            public ReaderMethodGetter<T> VisitBoolean()
            {
                return (ReaderMethodGetter<T>)(Delegate)CxxReader.BoolMethodGetter;
            }

            public ReaderMethodGetter<T> VisitLongInteger()
            {
                return (ReaderMethodGetter<T>)(Delegate)CxxReader.LongMethodGetter;
            }

            public ReaderMethodGetter<T> VisitTimeSpan()
            {
                return (ReaderMethodGetter<T>)(Delegate)CxxReader.TimeSpanMethodGetter;
            }

            public ReaderMethodGetter<T> VisitSingleReal()
            {
                return (ReaderMethodGetter<T>)(Delegate)CxxReader.FloatMethodGetter;
            }
        }

        /// <summary>
        /// Chooses the element type from the column's stored CxxDataType and binds the matching
        /// reader method as the list's value reader; a type with no case throws InvalidOperation.
        /// </summary>
        public static IList CreateImmutableList(CxxReader reader, ulong index, int valueCount)
        {
            switch (reader.GetDataType(index))
            {
                case CxxDataType.Integer:
                    return new CxxReaderImmutableList<int>(reader, valueCount, index, reader.ReadInt);
                case CxxDataType.Real:
                    return new CxxReaderImmutableList<double>(reader, valueCount, index, reader.ReadDouble);
                case CxxDataType.String:
                    return new CxxReaderImmutableList<string>(reader, valueCount, index, reader.ReadString);
                case CxxDataType.Boolean:
                    return new CxxReaderImmutableList<bool>(reader, valueCount, index, reader.ReadBool);
                case CxxDataType.LongInteger:
                    return new CxxReaderImmutableList<long>(reader, valueCount, index, reader.ReadLong);
                case CxxDataType.SingleReal:
                    return new CxxReaderImmutableList<float>(reader, valueCount, index, reader.ReadFloat);
                case CxxDataType.Binary:
                    // Binary needs the BinaryLargeObject.Create factory as an extra argument, so
                    // an anonymous delegate adapts ReadBinary to the four-argument shape the list
                    // expects.
                    return new CxxReaderImmutableList<BinaryLargeObject>(reader, valueCount, index, delegate(ulong ix, BinaryLargeObject[] data, bool[] valid, ulong count) { reader.ReadBinary<BinaryLargeObject>(ix, data, valid, count, BinaryLargeObject.Create); });
                case CxxDataType.Currency:
                    return new CxxReaderImmutableList<decimal>(reader, valueCount, index, reader.ReadDecimal);
                // Time, DateTime and Date all produce DateTime elements and differ only in which
                // reader method decodes them.
                case CxxDataType.Time:
                    return new CxxReaderImmutableList<DateTime>(reader, valueCount, index, reader.ReadTime);
                case CxxDataType.DateTime:
                    return new CxxReaderImmutableList<DateTime>(reader, valueCount, index, reader.ReadDateTime);
                case CxxDataType.Date:
                    return new CxxReaderImmutableList<DateTime>(reader, valueCount, index, reader.ReadDate);
                case CxxDataType.TimeSpan:
                    return new CxxReaderImmutableList<TimeSpan>(reader, valueCount, index, reader.ReadTimeSpan);
            }
            throw ExceptionHelper.InvalidOperation("Invalid data type for reader");
        }

        /// <summary>
        /// Creates a new finder for each call and lets the DataType choose which Visit method
        /// supplies the getter.
        /// </summary>
        public static ReaderMethodGetter<T> GetReaderMethodGetter<T>(DataType dataType)
        {
            return dataType.Accept<ReaderMethodGetter<T>>(new ReaderMethodGetterFinder<T>());
        }

        /// <summary>
        /// Counterpart of the reader finder for CxxArrayReader getters; for binary it returns the
        /// BinaryLargeObject array getter whatever T is, since there is no BlobGetter path for
        /// arrays.
        /// </summary>
        private sealed class ArrayReaderMethodGetterFinder<T> : IDataTypeVisitor<ArrayReaderMethodGetter<T>>
        {
            public ArrayReaderMethodGetter<T> VisitUndefined()
            {
                throw ExceptionHelper.InvalidOperation("Undefined is not a supported datatype");
            }

            public ArrayReaderMethodGetter<T> VisitString()
            {
                return (ArrayReaderMethodGetter<T>)(Delegate)CxxArrayReader.StringMethodGetter;
            }

            public ArrayReaderMethodGetter<T> VisitInteger()
            {
                return (ArrayReaderMethodGetter<T>)(Delegate)CxxArrayReader.IntMethodGetter;
            }

            public ArrayReaderMethodGetter<T> VisitReal()
            {
                return (ArrayReaderMethodGetter<T>)(Delegate)CxxArrayReader.DoubleMethodGetter;
            }

            public ArrayReaderMethodGetter<T> VisitDate()
            {
                return (ArrayReaderMethodGetter<T>)(Delegate)CxxArrayReader.DateMethodGetter;
            }

            public ArrayReaderMethodGetter<T> VisitDateTime()
            {
                return (ArrayReaderMethodGetter<T>)(Delegate)CxxArrayReader.DateTimeMethodGetter;
            }

            public ArrayReaderMethodGetter<T> VisitTime()
            {
                return (ArrayReaderMethodGetter<T>)(Delegate)CxxArrayReader.TimeMethodGetter;
            }

            public ArrayReaderMethodGetter<T> VisitCurrency()
            {
                return (ArrayReaderMethodGetter<T>)(Delegate)CxxArrayReader.DecimalMethodGetter;
            }

            public ArrayReaderMethodGetter<T> VisitBinary()
            {
                return (ArrayReaderMethodGetter<T>)(Delegate)CxxReaderUtilities.BinaryMethodArrayReaderGetter;
            }

            public ArrayReaderMethodGetter<T> VisitBoolean()
            {
                return (ArrayReaderMethodGetter<T>)(Delegate)CxxArrayReader.BoolMethodGetter;
            }

            public ArrayReaderMethodGetter<T> VisitLongInteger()
            {
                return (ArrayReaderMethodGetter<T>)(Delegate)CxxArrayReader.LongMethodGetter;
            }

            public ArrayReaderMethodGetter<T> VisitTimeSpan()
            {
                return (ArrayReaderMethodGetter<T>)(Delegate)CxxArrayReader.TimeSpanMethodGetter;
            }

            public ArrayReaderMethodGetter<T> VisitSingleReal()
            {
                return (ArrayReaderMethodGetter<T>)(Delegate)CxxArrayReader.FloatMethodGetter;
            }
        }

        /// <summary>
        /// Same double dispatch as GetReaderMethodGetter, but it returns an array-reader getter.
        /// </summary>
        public static ArrayReaderMethodGetter<T> GetArrayReaderMethodGetter<T>(DataType dataType)
        {
            return dataType.Accept<ArrayReaderMethodGetter<T>>(new ArrayReaderMethodGetterFinder<T>());
        }

    }
}
