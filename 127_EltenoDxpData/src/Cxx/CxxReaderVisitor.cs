/*
 * Lets a subclass receive one block of a column's values as a typed array without switching on the
 * type itself. The constructor looks up the column's CxxDataType once and stores an Impl<T>. Its
 * action reads count values of that column from the reader into reusable buffers, then calls the
 * abstract Read method for that type. Read(count) only forwards to that Impl, so each call makes
 * one reader call and one override call.
 */
using System;

namespace Elteno.Dxp.Data.Cxx
{
    internal abstract class CxxReaderVisitor
    {
        /// <summary>
        /// Typed worker chosen in the constructor; unsupported types throw before it is assigned,
        /// so a constructed visitor always has one.
        /// </summary>
        private readonly Impl impl;

        protected CxxReaderVisitor(ulong index, CxxReader reader)
        {
            // The lambdas capture index and reader, so every later Read targets the column chosen
            // here.
            switch (reader.GetDataType(index))
            {
                case CxxDataType.Integer:
                    impl = new Impl<int>((int[] buffer, bool[] valid, ulong count) =>
                    {
                        reader.ReadInt(index, buffer, valid, count);
                        ReadInt(buffer, valid, count);
                    });
                    break;
                case CxxDataType.Real:
                    impl = new Impl<double>((double[] buffer, bool[] valid, ulong count) =>
                    {
                        reader.ReadDouble(index, buffer, valid, count);
                        ReadDouble(buffer, valid, count);
                    });
                    break;
                case CxxDataType.String:
                    impl = new Impl<string>((string[] buffer, bool[] valid, ulong count) =>
                    {
                        reader.ReadString(index, buffer, valid, count);
                        ReadString(buffer, valid, count);
                    });
                    break;
                case CxxDataType.Boolean:
                    impl = new Impl<bool>((bool[] buffer, bool[] valid, ulong count) =>
                    {
                        reader.ReadBool(index, buffer, valid, count);
                        ReadBool(buffer, valid, count);
                    });
                    break;
                case CxxDataType.LongInteger:
                    impl = new Impl<long>((long[] buffer, bool[] valid, ulong count) =>
                    {
                        reader.ReadLong(index, buffer, valid, count);
                        ReadLong(buffer, valid, count);
                    });
                    break;
                case CxxDataType.SingleReal:
                    impl = new Impl<float>((float[] buffer, bool[] valid, ulong count) =>
                    {
                        reader.ReadFloat(index, buffer, valid, count);
                        ReadFloat(buffer, valid, count);
                    });
                    break;
                // Binary reads pass BinaryLargeObject.Create so the reader can build each value
                // object.
                case CxxDataType.Binary:
                    impl = new Impl<BinaryLargeObject>((BinaryLargeObject[] buffer, bool[] valid, ulong count) =>
                    {
                        reader.ReadBinary<BinaryLargeObject>(index, buffer, valid, count, BinaryLargeObject.Create);
                        ReadBinary(buffer, valid, count);
                    });
                    break;
                case CxxDataType.Currency:
                    impl = new Impl<decimal>((decimal[] buffer, bool[] valid, ulong count) =>
                    {
                        reader.ReadDecimal(index, buffer, valid, count);
                        ReadDecimal(buffer, valid, count);
                    });
                    break;
                // Time, DateTime and Date share DateTime buffers but decode through different
                // reader methods and report to different overrides.
                case CxxDataType.Time:
                    impl = new Impl<DateTime>((DateTime[] buffer, bool[] valid, ulong count) =>
                    {
                        reader.ReadTime(index, buffer, valid, count);
                        ReadTime(buffer, valid, count);
                    });
                    break;
                case CxxDataType.DateTime:
                    impl = new Impl<DateTime>((DateTime[] buffer, bool[] valid, ulong count) =>
                    {
                        reader.ReadDateTime(index, buffer, valid, count);
                        ReadDateTime(buffer, valid, count);
                    });
                    break;
                case CxxDataType.Date:
                    impl = new Impl<DateTime>((DateTime[] buffer, bool[] valid, ulong count) =>
                    {
                        reader.ReadDate(index, buffer, valid, count);
                        ReadDate(buffer, valid, count);
                    });
                    break;
                case CxxDataType.TimeSpan:
                    impl = new Impl<TimeSpan>((TimeSpan[] buffer, bool[] valid, ulong count) =>
                    {
                        reader.ReadTimeSpan(index, buffer, valid, count);
                        ReadTimeSpan(buffer, valid, count);
                    });
                    break;
                // Any other stored type is rejected when the visitor is built, with the column
                // index's parameter name.
                default:
                    throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// Reads count values of the column into the buffers and reports them through the override
        /// for the column's type; the other overrides are never called.
        /// </summary>
        internal void Read(ulong count)
        {
            impl.Read(count);
        }

        /// <summary>
        /// Overrides receive buffers that may be longer than count, so only the first count entries
        /// belong to this read; valid[i] tells whether data[i] holds a value.
        /// </summary>
        public abstract void ReadInt(int[] data, bool[] valid, ulong count);

        public abstract void ReadBool(bool[] data, bool[] valid, ulong count);

        public abstract void ReadDouble(double[] data, bool[] valid, ulong count);

        public abstract void ReadFloat(float[] data, bool[] valid, ulong count);

        public abstract void ReadLong(long[] data, bool[] valid, ulong count);

        public abstract void ReadDecimal(decimal[] data, bool[] valid, ulong count);

        public abstract void ReadString(string[] data, bool[] valid, ulong count);

        public abstract void ReadBinary(BinaryLargeObject[] data, bool[] valid, ulong count);

        public abstract void ReadTimeSpan(TimeSpan[] data, bool[] valid, ulong count);

        public abstract void ReadTime(DateTime[] data, bool[] valid, ulong count);

        public abstract void ReadDate(DateTime[] data, bool[] valid, ulong count);

        public abstract void ReadDateTime(DateTime[] data, bool[] valid, ulong count);

        private abstract class Impl
        {
            public abstract void Read(ulong count);
        }

        /// <summary>
        /// Keeps its buffers between calls, so repeated Read calls on the same visitor reuse them
        /// and each read overwrites their contents.
        /// </summary>
        private class Impl<T> : Impl
        {
            private readonly Action<T[], bool[], ulong> action;
            private T[] buffer;
            private bool[] valid;

            public Impl(Action<T[], bool[], ulong> action)
            {
                this.action = action;
            }

            public override void Read(ulong count)
            {
                // Buffers grow only when too small: Read(100) then Read(50) keeps the 100-slot
                // arrays and passes count 50, while a later Read(200) allocates new 200-slot
                // arrays.
                if (buffer == null || buffer.Length < (int)count)
                {
                    buffer = new T[count];
                    valid = new bool[count];
                }
                action(buffer, valid, count);
            }
        }
    }
}
