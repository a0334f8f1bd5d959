/*
 * Answers driver info queries from fixed, built-in tables instead of asking a driver. Each of the
 * three getters looks up the info type in its own static dictionary and returns the stored value,
 * or Undefined when the type is not listed.
 */
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;

using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Class used for providing default info from the modb table.
    /// </summary>
    internal class DefaultInfo : IInfoProvider
    {
        /// <summary>
        /// This table is empty, so GetInfoBool returns Undefined for every info type.
        /// </summary>
        private static readonly IReadOnlyDictionary<InfoType, bool> BoolValues =
            new Dictionary<InfoType, bool>();

        /// <summary>
        /// Info types not listed here yield Undefined rather than zero.
        /// </summary>
        private static readonly IReadOnlyDictionary<InfoType, int> IntValues =
            new Dictionary<InfoType, int>
            {
                { InfoType.SqlConformance, 1 },
                { InfoType.Sql92StringFunctions, 0 },
                { InfoType.TimeDateFunctions, 0 },
                { InfoType.CatalogLocation, 0 },
                { InfoType.SchemaUsage, 0 }
            };

        /// <summary>
        /// Only the catalog name separator has a string answer.
        /// </summary>
        private static readonly IReadOnlyDictionary<InfoType, string> StringValues =
            new Dictionary<InfoType, string>
            {
                { InfoType.CatalogNameSeparator, "." }
            };

        /// <inheritdoc/>
        public Optional<bool> GetInfoBool(InfoType infoType)
        {
            bool value;
            // The cast wraps a found value as a defined Optional; a missing key gives Undefined,
            // so callers can tell it apart from a stored false.
            return BoolValues.TryGetValue(
                infoType,
                out value) ? (Optional<bool>)value : Optional<bool>.Undefined;
        }

        /// <inheritdoc/>
        public Optional<int> GetInfoInt(InfoType infoType)
        {
            int value;
            return IntValues.TryGetValue(
                infoType,
                out value) ? (Optional<int>)value : Optional<int>.Undefined;
        }

        /// <inheritdoc/>
        public Optional<string> GetInfoString(InfoType infoType)
        {
            string value;
            return StringValues.TryGetValue(
                infoType,
                out value) ? (Optional<string>)value : Optional<string>.Undefined;
        }
    }
}
