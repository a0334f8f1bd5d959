using System;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data
{
    /// <summary>
    /// An <see cref="IDataTypeVisitor{T}"/> that converts the visited type to the corresponding
    /// <see cref="SbdfValueType"/>.
    /// </summary>
    internal sealed class SbdfValueTypeDataTypeVisitor : IDataTypeVisitor<SbdfValueType>
    {
        /// <summary>
        /// Each Visit method maps one engine data type to the storage value type that holds it; the
        /// mapping is one to one except that undefined has no storage type.
        /// </summary>
        public SbdfValueType VisitBinary()
        {
            return SbdfValueType.Binary;
        }

        public SbdfValueType VisitBoolean()
        {
            return SbdfValueType.Bool;
        }

        /// <summary>
        /// Currency has no storage type of its own and is written as a decimal value.
        /// </summary>
        public SbdfValueType VisitCurrency()
        {
            return SbdfValueType.Decimal;
        }

        public SbdfValueType VisitDate()
        {
            return SbdfValueType.Date;
        }

        public SbdfValueType VisitDateTime()
        {
            return SbdfValueType.DateTime;
        }

        public SbdfValueType VisitInteger()
        {
            return SbdfValueType.Int;
        }

        public SbdfValueType VisitLongInteger()
        {
            return SbdfValueType.Long;
        }

        public SbdfValueType VisitReal()
        {
            return SbdfValueType.Double;
        }

        public SbdfValueType VisitSingleReal()
        {
            return SbdfValueType.Float;
        }

        public SbdfValueType VisitString()
        {
            return SbdfValueType.String;
        }

        public SbdfValueType VisitTime()
        {
            return SbdfValueType.Time;
        }

        public SbdfValueType VisitTimeSpan()
        {
            return SbdfValueType.TimeSpan;
        }

        /// <summary>
        /// An undefined type cannot be stored, so reaching this visitor with it is treated as a
        /// caller error rather than mapped to a default.
        /// </summary>
        public SbdfValueType VisitUndefined()
        {
            throw ExceptionHelper.InvalidOperation("Cannot convert undefined type to SbdfValueType.");
        }
    }
}
