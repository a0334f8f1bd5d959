/*
 * Shared helpers for the HANA adapter: one builds a table key from a schema name and a table name,
 * one reads a text resource embedded in the assembly, and two translate HANA type names into
 * DataValueType. CreateDataValueType maps a bare type name plus precision and scale.
 * CreateDataValueTypeFromSqlType parses full SQL type text such as DECIMAL(12,2) or NVARCHAR(50),
 * reports the normalized name, length and scale through out parameters, and passes decimal cases
 * to CreateDataValueType so both methods follow the same precision rules. TryGetIntValue supports
 * that parsing by turning regex groups into ints. None of the methods keep state between calls.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Access;
using log4net;

using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Hana
{
    /// <summary>
    /// A set of common functions used for multiple classes.
    /// </summary>
    internal sealed class CommonMethods
    {
        /// <summary>
        /// Generates an invariant unique name of a table in a SAP HANA data source. 
        /// The unique name is independent of IronPython string representation.
        /// </summary>
        /// <param name="dataSchemaName">Data schema name.</param>
        /// <param name="dataTableName">Data table name.</param>
        /// <returns>Table unique name.</returns>
        internal static string CreateInvariantUniqueName(string dataSchemaName, string dataTableName)
        {
            // Each '#' in either name is doubled before the two are joined with a single '#', so
            // schema "A#B" and table "C" give "A##B#C".
            return Strings.ReplaceOrdinal(dataSchemaName, "#", "##") + "#" + Strings.ReplaceOrdinal(dataTableName, "#", "##");
        }

        /// <summary>
        /// Loads an embedded resource such as script files.
        /// </summary>
        /// <param name="fileName">Name of the file holding the content of the resource.</param>
        /// <param name="logger">Logger to be used for debugging (possibly <c>null</c>).</param>
        /// <returns>The resource.</returns>
        internal static string LoadResource(string fileName, ILog logger)
        {
            // Declared outside the try so the catch block can close it when reading fails.
            Stream stream = null;
            // Manifest resource names carry the namespace as a prefix, so a fileName of "x.sql" is
            // looked up as "Elteno.Dxp.Data.Adapters.Hana.x.sql".
            string resourceName = string.Format(CultureInfo.InvariantCulture, "Elteno.Dxp.Data.Adapters.Hana.{0}", fileName);
            try
            {
                stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                // A missing resource comes back as null rather than as an exception, so it is
                // turned into one here; the catch below then logs it a second time and rethrows
                // it.
                if (stream == null)
                {
                    string message = string.Format(CultureInfo.InvariantCulture, "Unable to find embedded resources '{0}'.", resourceName);
                    if (logger != null)
                    {
                        logger.Error(message);
                    }

                    throw new InvalidOperationException(message);
                }

                // Disposing the reader also closes the underlying stream on the success path.
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // On failure the stream may still be open, for example when ReadToEnd throws, so
                // it is closed here before the error propagates.
                if (stream != null)
                {
                    stream.Close();
                }

                if (logger != null)
                {
                    logger.Error(string.Format(CultureInfo.InvariantCulture, "Unable to load resource '{0}'.", resourceName), ex);
                }

                // Rethrows the original exception with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// Maps a HANA type name, matched case-insensitively, to a DataValueType; precision and
        /// scale matter only for DECIMAL and DEC. Spatial and unrecognized names return null, so
        /// callers must be able to handle a missing type.
        /// </summary>
        internal static DataValueType CreateDataValueType(string typeName, int precision, int scale)
        {
            switch (typeName.ToUpperInvariant())
            {
                case "BOOLEAN":
                    return DataValueType.Bool;

                case "BIGINT":
                    return DataValueType.Long;

                // Binary types
                case "BINARY":
                case "VARBINARY":
                    return DataValueType.Binary;

                // Character string types
                case "VARCHAR":
                case "SHORTTEXT":
                case "ALPHANUM":
                case "NVARCHAR":
                case "CHAR":
                case "TEXT":
                case "NCHAR":
                    return DataValueType.String;

                // Datetime types
                case "DATE":
                    return DataValueType.Date;
                case "SECONDDATE": // Maps to DateTime for convenience due to lack of support in Elteno DXP. SAP HANA DataBase uses January 1, 1 as minimum date.
                    return DataValueType.DateTime;
                case "TIMESTAMP":
                    return DataValueType.DateTime;
                case "TIME":
                    return DataValueType.Time;

                // Numeric types
                case "DECIMAL":
                case "DEC":
                    // Precision and scale that are both zero are treated as unconstrained, and the
                    // column stays Decimal.
                    if (precision == 0 && scale == 0)
                    {
                        return DataValueType.Decimal;
                    }

                    // Whole numbers of up to 9 digits fit in Int and up to 18 digits in Long; for
                    // example, DECIMAL(10,0) becomes Long.
                    if (precision <= 9 && scale == 0)
                    {
                        return DataValueType.Int;
                    }

                    if (precision <= 18 && scale == 0)
                    {
                        return DataValueType.Long;
                    }

                    // Max precision for SAP HANA is 38. (Elteno DXP only has support up to 28)
                    if (precision <= 15 || precision >= 29)
                    {
                        // This step is reached only with a nonzero scale or a precision above 18.
                        // A precision up to 15, or from 29 upward, goes to Double, so
                        // DECIMAL(12,2) and DECIMAL(38,0) become Double while DECIMAL(20,2) stays
                        // Decimal. A missing precision and scale passed as -1 also land here as
                        // Double.
                        return DataValueType.Double;
                    }

                    return DataValueType.Decimal;
                case "SMALLDECIMAL":
                    return DataValueType.Decimal;
                case "DOUBLE":
                    return DataValueType.Double;
                case "REAL":
                case "FLOAT":
                    return DataValueType.Float;
                case "INTEGER":
                case "TINYINT":
                case "SMALLINT":
                    return DataValueType.Int;

                // Large object types
                case "BINTEXT":
                case "BLOB":
                    return DataValueType.Binary;
                case "CLOB":
                case "NCLOB":
                    return DataValueType.String;

                // Spatial types
                case "ST_POINT":
                case "ST_GEOMETRY":
                    // Spatial types have no DataValueType counterpart and return null, the same as
                    // the default case.
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Parses full SQL type text, which may carry a length, precision or scale in parentheses.
        /// The length and scale outputs receive the parsed numbers or stay null. typeName is set to
        /// null when no simple name or pattern matches. Each failure logs a warning through logger
        /// before returning null.
        /// </summary>
        internal static DataValueType CreateDataValueTypeFromSqlType(string sqlTypeName, out string typeName, out int? length, out int? scale, ILog logger)
        {
            // These defaults are the upper-cased input as the type name and no length or scale,
            // which is exactly what the simple-name cases below return.
            typeName = sqlTypeName.ToUpperInvariant();
            length = null;
            scale = null;

            // Find simple names first for better performance.
            switch (typeName)
            {
                case "BIGINT":
                    return DataValueType.Long;
                case "DATE":
                    return DataValueType.Date;
                case "TIME":
                    return DataValueType.Time;
                case "REAL":
                    return DataValueType.Float;
                case "TEXT":
                    return DataValueType.String;
                case "INTEGER":
                case "TINYINT":
                case "SMALLINT":
                    return DataValueType.Int;
                case "TIMESTAMP":
                    return DataValueType.DateTime;
                case "SECONDDATE":
                    return DataValueType.DateTime;
                case "SMALLDECIMAL":
                    return DataValueType.Decimal;
                case "DOUBLE":
                // A bare FLOAT maps to Double here, whereas FLOAT(n) below chooses the type
                // according to n.
                case "FLOAT":
                    return DataValueType.Double;
            }

            // Identify complex types
            Match match = Regex.Match(sqlTypeName, @"DECIMAL\s*\((\d+)\s*,\s*(\d+)\)", RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            // The patterns are not anchored and they ignore case, so "decimal(12, 2)" matches with
            // spaces around the comma; for that input, length is 12, scale is 2 and
            // CreateDataValueType returns Double.
            if (match.Success)
            {
                int value;
                // The groups hold only digits, so parsing can fail only when the number overflows
                // int, as with 99999999999.
                if (!TryGetIntValue(match.Groups[1], out value))
                {
                    logger.Warn("Unrecognized SQL type " + sqlTypeName);
                    typeName = null;
                    return null;
                }

                length = value;

                if (!TryGetIntValue(match.Groups[2], out value))
                {
                    logger.Warn("Unrecognized SQL type " + sqlTypeName);
                    typeName = null;
                    return null;
                }

                typeName = "DECIMAL";
                scale = value;

                return CreateDataValueType("DECIMAL", length.Value, scale.Value);
            }

            match = Regex.Match(sqlTypeName, @"DECIMAL\s*\((\d+)\)", RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            if (match.Success)
            {
                int value;
                if (!TryGetIntValue(match.Groups[1], out value))
                {
                    logger.Warn("Unrecognized SQL type " + sqlTypeName);
                    typeName = null;
                    return null;
                }

                typeName = "DECIMAL";
                length = value;
                // A decimal with only a precision is given scale 0, so DECIMAL(5) becomes Int and
                // DECIMAL(15) becomes Long.
                scale = 0;

                return CreateDataValueType("DECIMAL", length.Value, scale.Value);
            }

            match = Regex.Match(sqlTypeName, @"(CHAR|VARCHAR|NVARCHAR|ALPHANUM|SHORTTEXT|TEXT)\s*\((\d+)\)", RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            if (match.Success)
            {
                int value;
                if (!TryGetIntValue(match.Groups[2], out value))
                {
                    logger.Warn("Unrecognized SQL type " + sqlTypeName);
                    return null;
                }

                length = value;
                // Keeps the base name as it was matched, so "nvarchar(50)" yields NVARCHAR with
                // length 50.
                typeName = match.Groups[1].Value.ToUpperInvariant();
                return DataValueType.String;
            }

            match = Regex.Match(sqlTypeName, @"FLOAT\s*\((\d+)\)", RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            if (match.Success)
            {
                int value;
                if (!TryGetIntValue(match.Groups[1], out value))
                {
                    logger.Warn("Unrecognized SQL type " + sqlTypeName);
                    typeName = null;
                    return null;
                }

                // A precision below 25 fits single precision: FLOAT(24) gives FLOAT and Float,
                // while FLOAT(53) gives DOUBLE and Double. In both cases length records the
                // precision.
                typeName = value < 25 ? "FLOAT" : "DOUBLE";
                length = value;

                return value < 25 ? DataValueType.Float : DataValueType.Double;
            }

            match = Regex.Match(sqlTypeName, @"VARBINARY\s*\((\d+)\)", RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            if (match.Success)
            {
                int value;
                if (!TryGetIntValue(match.Groups[1], out value))
                {
                    logger.Warn("Unrecognized SQL type " + sqlTypeName);
                    typeName = null;
                    return null;
                }

                length = value;
                typeName = "VARBINARY";

                return DataValueType.Binary;
            }

            match = Regex.Match(sqlTypeName, @"DATE\s*\((\d+)\)", RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            if (match.Success)
            {
                int value;
                if (!TryGetIntValue(match.Groups[1], out value))
                {
                    logger.Warn("Unrecognized SQL type " + sqlTypeName);
                    typeName = null;
                    return null;
                }

                // The number inside DATE(n) is only checked for parsing; length stays null and the
                // result is a plain Date.
                typeName = "DATE";
                return DataValueType.Date;
            }

            // Reached when no simple name or pattern matched, for example with "ST_POINT".
            logger.Warn("Unrecognized SQL type " + sqlTypeName);
            typeName = null;
            return null;
        }

        /// <summary>
        /// Reads a regex group as an int. It reports false for an unmatched or empty group, or for
        /// text that int.TryParse rejects, and in that case leaves intValue at 0.
        /// </summary>
        private static bool TryGetIntValue(Group group, out int intValue)
        {
            if (group.Success && !string.IsNullOrEmpty(group.Value) && int.TryParse(group.Value, out intValue))
            {
                return true;
            }

            intValue = 0;
            return false;
        }
    }
}
