/*
 * Holds the file path, SQL statement, data source name and optional password for an Access import,
 * and builds an OLE DB connection string from them on demand. Serialization has two paths.
 * Document persistence never writes the password, and it reads the data source name only from
 * version 18.0 onward. Any other streaming context round-trips all four values.
 * AccessFileDataSource creates instances when its prompt sequence finishes, then reads
 * ConnectionString and SqlStatement when it runs the query.
 */
using Elteno.Dxp.Data.Formats.Sbdf;
using System;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Data.Access.Adapters;
using System.Data.OleDb;
using Elteno.Dxp.Framework.DocumentModel;
using Microsoft.Win32;
using System.Data;
using System.Data.Common;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Framework.ImmutableCollections;
using log4net;
using Elteno.Dxp.Framework.Services;
using System.Text;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// The PersistenceVersion of 18.0 declared here is the threshold the deserialization
    /// constructor compares against before it reads DataSourceName from persisted data.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [Serializable]
    [PersistenceVersion(18, 0)]
    internal class AccessDataSourceSettings : ISerializable
    {
        private string filePath;
        private string dataSourceName;
        private string sqlStatement;

        /// <summary>
        /// Not written by persistence serialization, so after a saved document is loaded this is
        /// null until something assigns it again.
        /// </summary>
        private string password;

        /// <summary>
        /// Key under which the password is added to the connection string, whichever provider is
        /// chosen.
        /// </summary>
        private const string JetOleDbDatabasePassword = "Jet OLEDB:Database Password";

        public AccessDataSourceSettings(string filePath, string sqlStatement, string dataSourceName)
        {
            this.filePath = filePath;
            this.dataSourceName = dataSourceName;
            this.sqlStatement = sqlStatement;
        }

        #region Properties

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        public string DataSourceName
        {
            get { return dataSourceName; }
            set { dataSourceName = value; }
        }

        public string SqlStatement
        {
            get { return sqlStatement; }
            set { sqlStatement = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }



        #endregion

        #region Internal properties
        /// <summary>
        /// Rebuilt on every read, so a changed FilePath or Password takes effect the next time it
        /// is read. The ACE provider is used when it is registered in either registry view, and the
        /// Jet provider otherwise.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
                if (AccessFileDataSourceFactory.IsAceDriverInstalled())
                {
                    builder.Provider = "Microsoft.ACE.OLEDB.12.0";
                }
                else
                {
                    builder.Provider = "Microsoft.Jet.OLEDB.4.0";
                }

                builder.DataSource = FilePath;
                // Only null skips the password key; an empty string passes this check and is still
                // added.
                if (Password != null)
                    builder.Add(JetOleDbDatabasePassword, Password);

                return builder.ToString();
            }
        }
        #endregion

        #region ISerializable

        /// <summary>
        /// Persisted data written before version 18.0 leaves dataSourceName null, and the password
        /// is never read back from persistence. Other contexts read all four values, so the writer
        /// must have used a non-persistence context too.
        /// </summary>
        protected AccessDataSourceSettings(SerializationInfo info, StreamingContext context)
        {
            filePath = info.GetString("FilePath");
            if(StreamingContextExtensions.IsPersistenceSerialization(context))
            {
                if(StreamingContextExtensions.GetPersistedVersion(context, info, typeof(AccessDataSourceSettings)).GreaterThanOrEqual(18, 0))
                {
                    dataSourceName = info.GetString("DataSourceName");
                }
            }
            else
            {
                dataSourceName = info.GetString("DataSourceName");
                password = info.GetString("Password");
            }
            sqlStatement = info.GetString("SqlStatement");
        }

        /// <summary>
        /// DataSourceName is always written but Password only outside persistence. This must stay
        /// in step with the constructor above, which reads the same keys under the same conditions.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("FilePath", filePath);
            info.AddValue("DataSourceName", dataSourceName);
            info.AddValue("SqlStatement", sqlStatement);
            if(!StreamingContextExtensions.IsPersistenceSerialization(context))
            {
                info.AddValue("Password", password);
            }
        }
        #endregion
    }
}
