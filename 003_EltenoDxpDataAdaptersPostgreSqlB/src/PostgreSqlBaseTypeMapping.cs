/*
 * Keeps a lookup from PostgreSQL type names to a DataValueType, an OdbcType for parameters and a
 * default parameter value. Names are registered as formal names or as aliases of one, and every
 * name, alias or not, gets its own entry under a trimmed, upper-cased key, so lookups ignore case
 * and surrounding spaces. The first registration of a key wins and later ones are refused. Lookups
 * by name accept aliases, while the listings by DataValueType report formal names only, and the
 * parameter listings further keep to entries that CanBeParameter allows.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using Elteno.Dxp.Data.Access;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
    internal class PostgreSqlBaseTypeMapping
    {
        /// <summary>
        /// One instance per registered name; an alias gets its own instance holding copies of the
        /// formal name's values, which is why ModifyTypeMapping has to update both.
        /// </summary>
        private class PostgreSqlBaseTypeMappingItem
        {
            public PostgreSqlBaseTypeMappingItem(string externalTypeName, bool isFormalName, DataValueType dataValueType, OdbcType parameterOdbcType, Object parameterDefaultValue)
            {
                ExternalTypeName = externalTypeName;
                IsFormalName = isFormalName;
                DataValueType = dataValueType;
                ParameterOdbcType = parameterOdbcType;
                ParameterDefaultValue = parameterDefaultValue;
            }

            public string ExternalTypeName
            {
                get;
                private set;
            }

            public bool IsFormalName
            {
                get;
                private set;
            }

            /// <summary>
            /// Settable so that ModifyTypeMapping can change an existing entry in place.
            /// </summary>
            public DataValueType DataValueType
            {
                get;
                set;
            }

            public OdbcType ParameterOdbcType
            {
                get;
                set;
            }

            public Object ParameterDefaultValue
            {
                get;
                private set;
            }

            /// <summary>
            /// An entry can be used for parameters only when it is a formal name, is not Binary and
            /// has a non-null default value, so an alias never qualifies.
            /// </summary>
            public bool CanBeParameter
            {
                get
                {
                    return IsFormalName 
                        && DataValueType != DataValueType.Binary // Binary type cannot be parameter
                        && ParameterDefaultValue != null;
                }
            }
        }

        /// <summary>
        /// Keys come from BuildDictionaryKey, while each item keeps the name as it was first given.
        /// </summary>
        private readonly Dictionary<string, PostgreSqlBaseTypeMappingItem> typeMappingDictionary;

        public PostgreSqlBaseTypeMapping()
        {
            typeMappingDictionary = new Dictionary<string, PostgreSqlBaseTypeMappingItem>();
        }

        /// <summary>
        /// Each DataValueType that has at least one parameter-capable formal name, listed once and
        /// sorted by TypeName.
        /// </summary>
        public IList<DataValueType> DataValueTypesForParameter
        {
            get
            {
                return
                    (from m in typeMappingDictionary
                        let item = m.Value
                        where item.CanBeParameter
                        select item.DataValueType).
                        Distinct().OrderBy(m => m.TypeName).ToList();
            }
        }

        /// <summary>
        /// Registers a formal name; returns false when the name is null, empty or already
        /// registered.
        /// </summary>
        public bool AddTypeMapping(string externalTypeName, DataValueType dataValueType, OdbcType parameterOdbcType, Object parameterDefaultValue)
        {
            return AddTypeMapping(externalTypeName, true, dataValueType, parameterOdbcType, parameterDefaultValue);
        }

        /// <summary>
        /// The alias is added only if the formal name was added, and its own result is ignored, so
        /// an alias that already exists still yields true.
        /// </summary>
        public bool AddTypeMapping(string externalTypeName, string aliasName, DataValueType dataValueType, OdbcType parameterOdbcType, Object parameterDefaultValue)
        {
            if (!AddTypeMapping(externalTypeName, dataValueType, parameterOdbcType, parameterDefaultValue))
            {
                return false;
            }
            AddTypeMapping(aliasName, false, dataValueType, parameterOdbcType, parameterDefaultValue);
            return true;
        }

        /// <summary>
        /// Same as the single-alias overload for a list; a null list just means no aliases.
        /// </summary>
        public bool AddTypeMapping(string externalTypeName, string[] aliasNames, DataValueType dataValueType, OdbcType parameterOdbcType, Object parameterDefaultValue)
        {
            if (!AddTypeMapping(externalTypeName, dataValueType, parameterOdbcType, parameterDefaultValue))
            {
                return false;
            }
            if (aliasNames != null)
            {
                foreach (string aliasName in aliasNames)
                {
                    AddTypeMapping(aliasName, false, dataValueType, parameterOdbcType, parameterDefaultValue);
                }
            }
            return true;
        }

        /// <summary>
        /// Tries every name even after one fails, then returns false if any of them failed.
        /// </summary>
        public bool AddTypeMappings(string[] externalTypeNames, DataValueType dataValueType, OdbcType parameterOdbcType, Object parameterDefaultValue)
        {
            bool ignore = false;
            foreach (string externalTypeName in externalTypeNames)
            {
                if (!AddTypeMapping(externalTypeName, dataValueType, parameterOdbcType, parameterDefaultValue))
                {
                    ignore = true;
                }
            }
            return !ignore;
        }

        /// <summary>
        /// Changes nothing unless both names are already registered; the default value and formal
        /// or alias status stay as they were.
        /// </summary>
        public void ModifyTypeMapping(string externalTypeName, string aliasName, DataValueType dataValueType, OdbcType odbcType)
        {
            PostgreSqlBaseTypeMappingItem mapping = GetTypeMapping(externalTypeName);
            PostgreSqlBaseTypeMappingItem aliasMapping = GetTypeMapping(aliasName);

            if (mapping != null && aliasMapping != null)
            {
                mapping.DataValueType = dataValueType;
                mapping.ParameterOdbcType = odbcType;

                aliasMapping.DataValueType = dataValueType;
                aliasMapping.ParameterOdbcType = odbcType;
            }
        }

        /// <summary>
        /// Returns null for names that are not registered.
        /// </summary>
        public DataValueType GetDataValueType(string externalTypeName)
        {
            PostgreSqlBaseTypeMappingItem mapping = GetTypeMapping(externalTypeName);
            if (mapping == null)
            {
                return null;
            }
            return mapping.DataValueType;
        }

        /// <summary>
        /// Unregistered names give the enum's default value, which cannot be told apart from a
        /// mapping that uses that same value.
        /// </summary>
        public OdbcType GetParameterOdbcType(string externalTypeName)
        {
            PostgreSqlBaseTypeMappingItem mapping = GetTypeMapping(externalTypeName);
            if (mapping == null)
            {
                return default(OdbcType);
            }
            return mapping.ParameterOdbcType;
        }

        public Object GetParameterDefaultValue(string externalTypeName)
        {
            PostgreSqlBaseTypeMappingItem mapping = GetTypeMapping(externalTypeName);
            if (mapping == null)
            {
                return null;
            }
            return mapping.ParameterDefaultValue;
        }

        /// <summary>
        /// Aliases are left out, and the order is that of the dictionary's enumeration.
        /// </summary>
        public IList<string> GetExternalTypeNames(DataValueType dataValueType)
        {
            return
                (from m in typeMappingDictionary
                    let item = m.Value
                    where item.DataValueType == dataValueType && item.IsFormalName
                    select item.ExternalTypeName).ToList();
        }

        public IList<string> GetExternalTypeNamesForParameter(DataValueType dataValueType)
{
            return (from m in typeMappingDictionary
                    let item = m.Value
                    where item.DataValueType == dataValueType && item.CanBeParameter
                    select item.ExternalTypeName).ToList();
        }

        /// <summary>
        /// Returns null when no entry fits; with several matches, the pick follows the dictionary's
        /// enumeration order.
        /// </summary>
        public string GetExternalTypeNameForParameter(DataValueType dataValueType)
        {
            return
                (from m in typeMappingDictionary
                    let item = m.Value
                    where
                        item.DataValueType == dataValueType &&
                        item.CanBeParameter
                    select item.ExternalTypeName).FirstOrDefault();
        }

        /// <summary>
        /// For example " int4 " becomes "INT4"; null or empty gives null and is rejected, while a
        /// name of only spaces trims to an empty key.
        /// </summary>
        private static string BuildDictionaryKey(string externalTypeName)
        {
            return string.IsNullOrEmpty(externalTypeName) ? null : externalTypeName.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// All public registration goes through here; an existing key is never overwritten.
        /// </summary>
        private bool AddTypeMapping(string externalTypeName, bool isFormalName, DataValueType dataValueType, OdbcType parameterOdbcType, Object parameterDefaultValue)
        {
            string key = BuildDictionaryKey(externalTypeName);
            if ((key == null) || typeMappingDictionary.ContainsKey(key))
            {
                return false;
            }
            typeMappingDictionary.Add(key, new PostgreSqlBaseTypeMappingItem(externalTypeName, isFormalName, dataValueType, parameterOdbcType, parameterDefaultValue));
            return true;
        }

        /// <summary>
        /// Returns null for null, empty or unregistered names, so callers check for null instead of
        /// catching a missing-key exception.
        /// </summary>
        private PostgreSqlBaseTypeMappingItem GetTypeMapping(string externalTypeName)
        {
            var key = BuildDictionaryKey(externalTypeName);
            if (key == null || !typeMappingDictionary.ContainsKey(key))
            {
                return null;
            }
            return typeMappingDictionary[key];
        }
    }
}
