/*
 * Maps each data type reported through the visitor callbacks to a fixed StdfValueType that
 * describes how a column's values are typed. The visitor holds no state, so one instance can be
 * reused. The undefined type is the only case with no mapping, and it raises an exception instead
 * of returning a value.
 */
using Elteno.Dxp.Data.Formats.Sbdf;
using System;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data
{
    /// <summary>
    /// An <see cref="IDataTypeVisitor{T}"/> that converts the visited type to the corresponding
    /// <see cref="StdfValueType"/>.
    /// </summary>
    internal sealed class SbdfValueTypeDataTypeVisitor : IDataTypeVisitor<StdfValueType>
    {
        public StdfValueType VisitBinary()
        {
            return StdfValueType.Binary;
        }

        public StdfValueType VisitBoolean()
        {
            return StdfValueType.Bool;
        }

        /// <summary>
        /// Currency values have no value type of their own here and are carried as Decimal.
        /// </summary>
        public StdfValueType VisitCurrency()
        {
            return StdfValueType.Decimal;
        }

        public StdfValueType VisitDate()
        {
            return StdfValueType.Date;
        }

        public StdfValueType VisitDateTime()
        {
            return StdfValueType.DateTime;
        }

        public StdfValueType VisitInteger()
        {
            return StdfValueType.Int;
        }

        public StdfValueType VisitLongInteger()
        {
            return StdfValueType.Long;
        }

        public StdfValueType VisitReal()
        {
            return StdfValueType.Double;
        }

        /// <summary>
        /// Single-precision reals map to Float, which stays separate from the Double that VisitReal
        /// returns.
        /// </summary>
        public StdfValueType VisitSingleReal()
        {
            return StdfValueType.Float;
        }

        public StdfValueType VisitString()
        {
            return StdfValueType.String;
        }

        public StdfValueType VisitTime()
        {
            return StdfValueType.Time;
        }

        public StdfValueType VisitTimeSpan()
        {
            return StdfValueType.TimeSpan;
        }

        /// <summary>
        /// A concrete type must be resolved before visiting, because an undefined type cannot be
        /// written as any StdfValueType.
        /// </summary>
        public StdfValueType VisitUndefined()
        {
            throw ExceptionHelper.InvalidOperation("Cannot convert undefined type to StdfValueType.");
        }
    }
}
