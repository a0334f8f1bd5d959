/*
 * Keys credentials by data source, with equality and hashing based only on the Guid, so the key
 * works in dictionaries and sets.
 */
using System;

namespace Elteno.Dxp.Data.Import
{
    class InformationModelCredentialsKey
    {
        internal InformationModelCredentialsKey(Guid dataSourceId, string dataSourceName)
        {
            DataSourceId = dataSourceId;
            DataSourceName = dataSourceName;
        }


        /// <summary>
        /// With no name given, the Guid's string form is used as the name.
        /// </summary>
        internal InformationModelCredentialsKey(Guid dataSourceId)
            : this (dataSourceId, dataSourceId.ToString())
        { }


        internal Guid DataSourceId
        {
            get;
            private set;
        }


        internal string DataSourceName
        {
            get;
            private set;
        }


        public override bool Equals(object obj) {
            InformationModelCredentialsKey key = obj as InformationModelCredentialsKey;
            if (key == null) {
                return false;
            }
            // The name is ignored here, so two keys with the same Guid but different names compare
            // equal.
            return DataSourceId.Equals(key.DataSourceId);
        }


        public override int GetHashCode() {
            // Hashes the same Guid that Equals compares, so keys that are equal always share a
            // hash.
            return DataSourceId.GetHashCode();
        }
    }
}
