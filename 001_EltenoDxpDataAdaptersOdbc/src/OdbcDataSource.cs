/*
 * Describes one ODBC data source. Its name, driver name and access level are fixed properties, and
 * its connection attributes sit in a private OdbcConnectionStringBuilder, filled either by parsing
 * a connection string or by adding key/value pairs. Keys and the indexer read those attributes,
 * and ConnectionString builds a fresh string in which the driver comes from DriverName and
 * credentials are left out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;

using Elteno.Dxp.Data.Access.Odbc;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal sealed class OdbcDataSource
    {
        private readonly OdbcConnectionStringBuilder builder = new OdbcConnectionStringBuilder();

        public OdbcDataSource(string name, string driverName, DsnAccessLevel accessLevel, string connectionString)
        {
            Name = name;
            DriverName = driverName;
            AccessLevel = accessLevel;
            builder.ConnectionString = connectionString;
        }

        public OdbcDataSource(string name, string driverName, DsnAccessLevel accessLevel, IEnumerable<KeyValuePair<string, string>> attributes)
        {
            Name = name;
            DriverName = driverName;
            AccessLevel = accessLevel;
            attributes.ToList().ForEach(e => builder.Add(e.Key, e.Value));
        }

        /// <summary>
        /// Name, DriverName and AccessLevel stay at their defaults here, so ConnectionString emits
        /// no Driver entry: the parsed DRIVER key is skipped and the null DriverName sets nothing.
        /// </summary>
        public OdbcDataSource(string connectionString)
        {
            builder.ConnectionString = connectionString;
        }

        public string Name { get; }

        public string DriverName { get; }

        public DsnAccessLevel AccessLevel { get; }

        public string ConnectionString
        {
            get
            {
                var tempBuilder = new OdbcConnectionStringBuilder();
                if (DriverName != null)
                {
                    tempBuilder.Driver = DriverName;
                }
                // Matching ignores case, so uid, Pwd or Driver are dropped too; e.g. stored
                // Driver=X;Server=s;UID=u;PWD=p with DriverName X yields Driver and Server only.
                var skip = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "UID", "PWD", "DRIVER" };
                foreach (string key in builder.Keys)
                {
                    if (!skip.Contains(key))
                    {
                        tempBuilder[key] = builder[key];
                    }
                }

                return tempBuilder.ConnectionString;
            }
        }

        public ICollection Keys => builder.Keys;

        public string this[string key]
        {
            get
            {
                // Checked first so that an absent key yields null instead of reaching the
                // builder's own lookup.
                if (!builder.ContainsKey(key))
                {
                    return null;
                }

                return (string)builder[key];
            }
        }

    }
}
