namespace Elteno.Dxp.Data.Formats.Sbdf
{
    using Elteno.Dxp.Data.Formats.Stdf;
    using Elteno.Dxp.Data.Formats.Stdf.Private;

    /// <summary>
    /// Sizes of the binary table format and the key under which a too large block reports how
    /// many values fit.
    /// </summary>
    public static class IOHelpers
    {
        /// <summary>
        /// The key of <see cref="System.Exception.Data"/> that holds, on the
        /// <see cref="System.ArgumentException"/> thrown when the values of a column slice take
        /// more than <see cref="MaxBlockSize"/> bytes, the number of values (an int) that fit.
        /// </summary>
        public const string BlockOverFlowKey = "SbdfBlockOverFlow";

        /// <summary>
        /// The most bytes that the values of one column in one slice may take, so that a reader
        /// can hold them in one buffer.
        /// </summary>
        public const long MaxBlockSize = int.MaxValue;

        /// <summary>
        /// Gets the number of bytes of <paramref name="value"/> written as a packed (7 bits a
        /// byte) integer, the form in which string lengths are written.
        /// </summary>
        public static int GetPackedIntLen(int value)
        {
            uint v = (uint)value;
            int length = 1;
            while (v >= 0x80)
            {
                v >>= 7;
                length++;
            }

            return length;
        }

        /// <summary>
        /// Gets the number of bytes of a value of a fixed size type; throws for the types of
        /// variable size (string and binary).
        /// </summary>
        public static int GetTypeSize(StdfValueType valueType)
        {
            Robustness.ValidateNotNull("valueType", valueType);
            switch (valueType.TypeId)
            {
                case StdfValueTypeId.BoolType: return 1;
                case StdfValueTypeId.IntType: return 4;
                case StdfValueTypeId.FloatType: return 4;
                case StdfValueTypeId.LongType:
                case StdfValueTypeId.DoubleType:
                case StdfValueTypeId.DateTimeType:
                case StdfValueTypeId.DateType:
                case StdfValueTypeId.TimeType:
                case StdfValueTypeId.TimeSpanType: return 8;
                case StdfValueTypeId.DecimalType: return 16;
                default:
                    throw Robustness.ArgumentException("The type {0} has no fixed size.", valueType.TypeName);
            }
        }
    }
}
