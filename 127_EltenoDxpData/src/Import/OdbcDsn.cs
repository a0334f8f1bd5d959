using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Encapsulates an Open Data Base Connectivity (ODBC) Data Source Name (DSN).
    /// </summary>
    internal sealed class OdbcDsn
    {
        private string name;
        private string driverName;
        private string description;
        private string serverName;
        private string driverPath;

        private OdbcDsn(string name, string driverName, string description, string serverName,string driverPath)
        {
            this.name = name;
            this.driverName = driverName;
            this.description = description;
            this.serverName = serverName;
            this.driverPath = driverPath;
        }

        /// <summary>
        /// Gets the DSN name.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the OBCD driver's name.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal string DriverName
        {
            get { return driverName; }
        }

        /// <summary>
        /// Gets the DSN's description.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal string Description
        {
            get { return description; }
        }

        /// <summary>
        /// Gets the DSNs Server Name.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal string ServerName
        {
            get { return serverName; }
        }

        /// <summary>
        /// Gets the driver path
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal string DriverPath
        {
            get
            {
                return driverPath;
            }
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            // Lists of DSNs therefore display only the name.
            return this.Name;
        }

        /// <summary>
        /// Convenience method that creates an ODBC DSN object using the output of OdbcConnectionDialog.PickDsn().
        /// </summary>
        /// <param name="name">The name of the OBDC DSN</param>
        /// <param name="driverName">The driver name</param> 
        /// <param name="dsnElements">The string array of DSN elements</param>
        /// <param name="dsnElememtValues">The string array of DSN element values.</param>
        /// <returns>The created DSN, or null if the elements or their values are missing.</returns>
        [DoNotUseOutsideAssembly]
        internal static OdbcDsn CreateOdbcDsn(string name, string driverName, string[] dsnElements, string[] dsnElememtValues)
        {
            // Null is returned when either array is null. Otherwise a DSN is always created, with
            // description, server and driver path left null when their elements are absent.
            OdbcDsn returnvValue = null;
            
            if (dsnElements != null && dsnElememtValues != null)
            {
                var dsnIteration = 0;
                string description = null;
                string serverName = null;
                string driverPath = null;
                // The arrays are parallel: the value for dsnElements[i] is dsnElememtValues[i]. A
                // recognised element past the end of the values array throws
                // IndexOutOfRangeException, and a null element throws NullReferenceException.
                foreach (string dsnElement in dsnElements)
                {
                    // Names are matched case-insensitively. Other elements are ignored, and a
                    // repeated name keeps its last value.
                    if (dsnElement.Equals("description", StringComparison.InvariantCultureIgnoreCase))
                    {
                        description = dsnElememtValues[dsnIteration];
                    }
                    else if (dsnElement.Equals("server", StringComparison.InvariantCultureIgnoreCase))
                    {
                        serverName = dsnElememtValues[dsnIteration];
                    }
                    else if (dsnElement.Equals("driver", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The "driver" element fills DriverPath. DriverName comes from the
                        // driverName argument instead.
                        driverPath = dsnElememtValues[dsnIteration];
                    }
                    dsnIteration += 1;
                }
                returnvValue = new OdbcDsn(name, driverName, description, serverName, driverPath);
            }
            return returnvValue;
        }
    }
}
