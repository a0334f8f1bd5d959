/*
 * Holds fixed lookup data for ODBC type conversion. A public TypeCodeMap pairs a source type code
 * with target codes. The static TypeConversionMap maps each supported ODBC type code to its
 * conversion target and also lists the same codes on their own. Both static collections are built
 * once in static initializers and exposed read-only through properties.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Odbc;


namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Represents a map from odbc type to supported versions of odbc conversion.
    /// </summary>
    public class TypeCodeMap
    {
        /// <summary>
        /// Gets or sets type code of a type that is to be converted to other types.
        /// </summary>
        public OdbcTypeCode SourceTypeCode { get; set; }

        /// <summary>
        /// Gets or sets supported odbc conversion version of converting <see cref="SourceTypeCode"/>.
        /// </summary>
        public IReadOnlyList<OdbcTypeCode> TargetTypeCodes { get; set; } = new List<OdbcTypeCode>();
    }

    internal static class TypeConversionMap
    {
        /// <summary>
        /// A code missing from the map has no entry, so reading it with the indexer throws
        /// KeyNotFoundException. Lookups cover only the 19 codes listed below.
        /// </summary>
        internal static IReadOnlyDictionary<OdbcTypeCode, TypeConversionTarget> TypeToConversionTargetMap => TypeToConversionTargetMapValue;

        /// <summary>
        /// Most codes map to the target of the same name. Bit is the exception and maps to BigInt.
        /// </summary>
        private static readonly IReadOnlyDictionary<OdbcTypeCode, TypeConversionTarget> TypeToConversionTargetMapValue =
            new Dictionary<OdbcTypeCode, TypeConversionTarget>
            {
                { OdbcTypeCode.Binary, TypeConversionTarget.Binary },
                { OdbcTypeCode.Bit, TypeConversionTarget.BigInt },
                { OdbcTypeCode.Char, TypeConversionTarget.Char },
                { OdbcTypeCode.Real, TypeConversionTarget.Real },
                { OdbcTypeCode.Float, TypeConversionTarget.Float },
                { OdbcTypeCode.Double, TypeConversionTarget.Double },
                { OdbcTypeCode.BigInt, TypeConversionTarget.BigInt },
                { OdbcTypeCode.Int, TypeConversionTarget.Int },
                { OdbcTypeCode.Decimal, TypeConversionTarget.Decimal },
                { OdbcTypeCode.VarChar, TypeConversionTarget.VarChar },
                { OdbcTypeCode.Numeric, TypeConversionTarget.Numeric },
                { OdbcTypeCode.TinyInt, TypeConversionTarget.TinyInt },
                { OdbcTypeCode.SmallInt, TypeConversionTarget.SmallInt },
                { OdbcTypeCode.Date, TypeConversionTarget.Date },
                { OdbcTypeCode.VarBinary, TypeConversionTarget.VarBinary },
                { OdbcTypeCode.Time, TypeConversionTarget.Time },
                { OdbcTypeCode.LongVarChar, TypeConversionTarget.LongVarChar },
                { OdbcTypeCode.LongVarBinary, TypeConversionTarget.LongVarBinary },
                { OdbcTypeCode.Timestamp, TypeConversionTarget.Timestamp },
            };

        /// <summary>
        /// Holds the same 19 codes as the map's keys, in the same order. A type added to one
        /// collection must also be added to the other to keep them matched.
        /// </summary>
        internal static IReadOnlyList<OdbcTypeCode> AllTypeCodes => AllTypeCodesValue;

        private static readonly IReadOnlyList<OdbcTypeCode> AllTypeCodesValue = new List<OdbcTypeCode>
        {
            OdbcTypeCode.Binary, OdbcTypeCode.Bit, OdbcTypeCode.Char, OdbcTypeCode.Real, OdbcTypeCode.Float,
            OdbcTypeCode.Double, OdbcTypeCode.BigInt, OdbcTypeCode.Int, OdbcTypeCode.Decimal, OdbcTypeCode.VarChar,
            OdbcTypeCode.Numeric, OdbcTypeCode.TinyInt, OdbcTypeCode.SmallInt, OdbcTypeCode.Date,
            OdbcTypeCode.VarBinary, OdbcTypeCode.Time, OdbcTypeCode.LongVarChar, OdbcTypeCode.LongVarBinary,
            OdbcTypeCode.Timestamp
        };

    }
}
