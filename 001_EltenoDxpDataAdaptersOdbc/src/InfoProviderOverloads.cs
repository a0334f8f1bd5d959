/*
 * Typed extension lookups over an IInfoProvider, each asking for one Info.InfoType and returning
 * the answer wrapped in Optional. Integer answers are reinterpreted as enums or flag types, mostly
 * through the private Get<T> helper or a direct Cast, while name, version and character answers
 * come back as strings. GetConversionTargets(provider) runs one lookup per conversion info type
 * and gathers the results into a dictionary keyed by OdbcTypeCode. GetContext combines the four
 * name and version strings into a Context. The class keeps no state, so the methods can be called
 * in any order.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Elteno.Dxp.Data.Access.Odbc;
using Info = Elteno.Dxp.Data.Access.Odbc.Info;
using Elteno.Dxp.Data.Adapters.Odbc.ConnectionContext;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    static class InfoProviderOverloads
    {
        /// <summary>
        /// Reads the conformance level as an integer and casts it to Info.SqlConformance, the same
        /// path as Get&lt;T&gt; but written inline.
        /// </summary>
        public static Optional<Info.SqlConformance> GetSqlConformanceLevel(this IInfoProvider provider)
        {
            return provider.GetInfoInt(Info.InfoType.SQLConformance).Cast<Info.SqlConformance>();
        }

        public static Optional<Info.Sql92StringFunctions> GetSql92StringFunctions(this IInfoProvider provider)
        {
            return provider.Get<Info.Sql92StringFunctions>(Info.InfoType.SQL92StringFunctions);
        }

        public static Optional<Info.TimeDateFunctions> GetTimeDateFunctions(this IInfoProvider provider)
        {
            return provider.Get<Info.TimeDateFunctions>(Info.InfoType.TimeDateFunctions);
        }

        public static Optional<Info.StringFunctions> GetStringFunctions(this IInfoProvider provider)
        {
            return provider.Get<Info.StringFunctions>(Info.InfoType.StringFunctions);
        }

        public static Optional<Info.AggregateFunctions> GetAggregateFunctions(this IInfoProvider provider)
        {
            return provider.Get<Info.AggregateFunctions>(Info.InfoType.AggregateFunctions);
        }

        public static Optional<Info.NumericFunctions> GetSqlNumericFunctions(this IInfoProvider provider)
        {
            return provider.Get<Info.NumericFunctions>(Info.InfoType.NumericFunctions);
        }

        public static Optional<Info.Sql92ValueExpressions> GetSql92ValueExpressions(this IInfoProvider provider)
        {
            return provider.Get<Info.Sql92ValueExpressions>(Info.InfoType.SQL92ValueExpressions);
        }

        /// <summary>
        /// This and the following string lookups return GetInfoString's answer unchanged, with no
        /// trimming or parsing.
        /// </summary>
        public static Optional<string> GetDbmsName(this IInfoProvider provider)
        {
            return provider.GetInfoString(Info.InfoType.DBMSName);
        }

        public static Optional<string> GetDriverName(this IInfoProvider provider)
        {
            return provider.GetInfoString(Info.InfoType.DriverName);
        }

        public static Optional<string> GetDbmsVersionString(this IInfoProvider provider)
        {
            return provider.GetInfoString(Info.InfoType.DBMSVersion);
        }

        public static Optional<string> GetDriverVersionString(this IInfoProvider provider)
        {
            return provider.GetInfoString(Info.InfoType.DriverVersion);
        }

        public static Optional<string> GetQualifierNameSeparator(this IInfoProvider provider)
        {
            return provider.GetInfoString(Info.InfoType.QualifierNameSeparator);
        }

        public static Optional<string> GetIdentifierQuoteChars(this IInfoProvider provider)
        {
            return provider.GetInfoString(Info.InfoType.IdentifierQuoteChar);
        }

        public static Optional<string> GetSpecialCharacters(this IInfoProvider provider)
        {
            return provider.GetInfoString(Info.InfoType.SpecialCharacters);
        }

        public static Optional<string> GetSearchPatternEscape(this IInfoProvider provider)
        {
            return provider.GetInfoString(Info.InfoType.SearchPatternEscape);
        }

        public static Optional<Info.CatalogLocation> GetCatalogLocation(this IInfoProvider provider)
        {
            return provider.GetInfoInt(Info.InfoType.CatalogLocation).Cast<Info.CatalogLocation>();
        }

        public static Optional<Info.SqlSchemaUsage> GetSchemaUsage(this IInfoProvider provider)
        {
            return provider.GetInfoInt(Info.InfoType.SchemaUsage).Cast<Info.SqlSchemaUsage>();
        }

        public static Optional<Info.OuterJoins> GetOuterJoinCapabilities(this IInfoProvider provider)
        {
            return provider.Get<Info.OuterJoins>(Info.InfoType.OuterJoinCapabilities);
        }

        /// <summary>
        /// Unlike the other enum lookups, the integer is explicitly widened to long before it is
        /// converted to the flag enum, inside Exec rather than through Cast.
        /// </summary>
        public static Optional<Info.Sql92RelationalJoinOperators> GetRelationalJoinOperators(this IInfoProvider provider)
        {
            return provider.GetInfoInt(Info.InfoType.SQL92RelationalJoinOperators)
                .Exec(v => (Info.Sql92RelationalJoinOperators)((long)v));
        }

        /// <summary>
        /// This is the only lookup here that reads a boolean, through GetInfoBool.
        /// </summary>
        public static Optional<bool> SupportsOdbcJoinEscapeClause(this IInfoProvider provider)
        {
            return provider.GetInfoBool(Info.InfoType.OdbcOjCapabilities);
        }

        public static Optional<Info.Sql92Predicates> GetPredicates(this IInfoProvider provider)
        {
            return provider.Get<Info.Sql92Predicates>(Info.InfoType.SQL92Predicates);
        }

        /// <summary>
        /// Returns the keyword list split into an array.
        /// </summary>
        internal static Optional<string[]> GetReservedKeywords(this IInfoProvider provider)
        {
            // Split only on commas and does no trimming, so "ABS, ZONE" yields "ABS" and " ZONE".
            // An empty string yields a one-element array holding an empty string.
            return provider.GetInfoString(Info.InfoType.Keywords).Exec(s => s.Split(',').ToArray());
        }

        /// <summary>
        /// Builds a table of conversion targets by running one lookup per source type code, each
        /// reading its own conversion info type.
        /// </summary>
        internal static IReadOnlyDictionary<OdbcTypeCode, TypeConversionTarget> GetConversionTargets(this IInfoProvider provider)
        {
            // The dictionary is filled only through Exec callbacks, so a type code has an entry
            // only when its lookup's Optional invokes the callback. Callers must expect missing
            // keys.
            var ret = new Dictionary<OdbcTypeCode, TypeConversionTarget>();
            // Each OdbcTypeCode key below is used once. This matters because Dictionary.Add throws
            // on a duplicate key, so adding a line with an existing key would break the whole
            // call.
            provider.GetConversionTargets(Info.InfoType.ConversionBinary).Exec(v => ret.Add(OdbcTypeCode.Binary, v));
            provider.GetConversionTargets(Info.InfoType.ConversionBit).Exec(v => ret.Add(OdbcTypeCode.Bit, v));
            provider.GetConversionTargets(Info.InfoType.ConversionChar).Exec(v => ret.Add(OdbcTypeCode.Char, v));

            provider.GetConversionTargets(Info.InfoType.ConversionReal).Exec(v => ret.Add(OdbcTypeCode.Real, v));
            provider.GetConversionTargets(Info.InfoType.ConversionFloat).Exec(v => ret.Add(OdbcTypeCode.Float, v));
            provider.GetConversionTargets(Info.InfoType.ConversionDouble).Exec(v => ret.Add(OdbcTypeCode.Double, v));
            provider.GetConversionTargets(Info.InfoType.ConversionBigInt).Exec(v => ret.Add(OdbcTypeCode.BigInt, v));
            provider.GetConversionTargets(Info.InfoType.ConversionInteger).Exec(v => ret.Add(OdbcTypeCode.Integer, v));
            provider.GetConversionTargets(Info.InfoType.ConversionDecimal).Exec(v => ret.Add(OdbcTypeCode.Decimal, v));

            provider.GetConversionTargets(Info.InfoType.ConversionVarChar).Exec(v => ret.Add(OdbcTypeCode.VarChar, v));
            provider.GetConversionTargets(Info.InfoType.ConversionNumeric).Exec(v => ret.Add(OdbcTypeCode.Numeric, v));
            provider.GetConversionTargets(Info.InfoType.ConversionTinyInt).Exec(v => ret.Add(OdbcTypeCode.TinyInt, v));
            provider.GetConversionTargets(Info.InfoType.ConversionSmallInt).Exec(v => ret.Add(OdbcTypeCode.SmallInt, v));

            // The date and time info types map to the TypeDate, TypeTime and TypeTimestamp codes,
            // not to codes with the plain names.
            provider.GetConversionTargets(Info.InfoType.ConversionDate).Exec(v => ret.Add(OdbcTypeCode.TypeDate, v));
            provider.GetConversionTargets(Info.InfoType.ConversionVarBinary).Exec(v => ret.Add(OdbcTypeCode.VarBinary, v));
            provider.GetConversionTargets(Info.InfoType.ConversionTime).Exec(v => ret.Add(OdbcTypeCode.TypeTime, v));

            provider.GetConversionTargets(Info.InfoType.ConversionLongVarChar).Exec(v => ret.Add(OdbcTypeCode.LongVarChar, v));
            provider.GetConversionTargets(Info.InfoType.ConversionLongVarBinary).Exec(v => ret.Add(OdbcTypeCode.LongVarBinary, v));
            provider.GetConversionTargets(Info.InfoType.ConversionTimestamp).Exec(v => ret.Add(OdbcTypeCode.TypeTimestamp, v));

            return ret;
        }

        /// <summary>
        /// Overload for one info type. It is the building block that the dictionary version calls
        /// for every source type.
        /// </summary>
        internal static Optional<TypeConversionTarget> GetConversionTargets(this IInfoProvider provider, Info.InfoType infotype)
        {
            return provider.Get<TypeConversionTarget>(infotype);
        }

        /// <summary>
        /// Needs all four of the DBMS name, DBMS version, driver name and driver version strings.
        /// </summary>
        internal static Context GetContext(this IInfoProvider provider)
        {
            // Reading Value on each Optional is the point that can fail. An
            // InvalidOperationException from any of the four reads ends the whole call.
            try
            {
                return new Context(
                    new DbmsInfo(provider.GetDbmsName().Value, provider.GetDbmsVersionString().Value),
                    new DriverInfo(provider.GetDriverName().Value, provider.GetDriverVersionString().Value));
            }
            catch (InvalidOperationException e)
            {
                // Rethrows as ArgumentException, keeping the original as the inner exception, so
                // callers see that the provider could not supply the identification.
                throw new ArgumentException("Unable to read driver/DBMS name/version.", e);
            }
        }

        /// <summary>
        /// Shared path for the integer-valued flag lookups and TypeConversionTarget: it reads the
        /// info type as an integer and lets Optional.Cast convert it to T.
        /// </summary>
        private static Optional<T> Get<T>(this IInfoProvider provider, Info.InfoType type)
        {
            return provider.GetInfoInt(type).Cast<T>();
        }
    }
}
