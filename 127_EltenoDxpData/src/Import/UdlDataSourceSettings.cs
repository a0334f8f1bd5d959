using Elteno.Dxp.Framework.Persistence;
using System;
using System.Data.OleDb;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Settings for a Universal Data Link (UDL) data source.
    /// </summary>
    [Serializable]
    [PersistenceVersion(18, 0)]
    internal class UdlDataSourceSettings : OleDbDataSourceSettings
    {
        private string filePath;
        private string dataSourceName;

        public UdlDataSourceSettings(string filePath, string sqlStatement, string dataSourceName)
            : base(null, sqlStatement)
        {
            this.filePath = filePath;
            this.dataSourceName = dataSourceName;
        }

        public string FilePath {
            get { return filePath; }
            set { filePath = value; }
        }

        public string DataSourceName {
            get { return dataSourceName; }
            set { dataSourceName = value; }
        }

        /// <summary>
        /// The connection string is rebuilt from the UDL file path on every read, so changes to
        /// User or Password apply to the next connection.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                var builder = new OleDbConnectionStringBuilder();
                builder.FileName = this.filePath;
                // A null credential is left out, so the values in the UDL file apply; an empty
                // string is still added and overrides them.
                if (User != null)
                {
                    builder.Add("User ID", User);
                }
                if (Password != null)
                {
                    builder.Add("Password", Password);
                }
                return builder.ToString();
            }
        }

        #region Serialization

        /// <summary>
        /// Initializes a new instance of the UdlDataSourceSettings class with the supplied SerializationInfo and StreamingContext.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The StreamingContext for this serialization.</param>
        protected UdlDataSourceSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.filePath = info.GetString("FilePath");
            // DataSourceName exists only from persistence version 18 on; older data leaves it
            // null.
            if (context.GetPersistedVersion(info, typeof(UdlDataSourceSettings)).GreaterThanOrEqual(18, 0)) {
                this.dataSourceName = info.GetString("DataSourceName");
            }
        }

        /// <summary>
        /// Implements the ISerializable interface and returns the data needed to serialize the <see cref="UdlDataSourceSettings"/>.
        /// </summary>
        /// <param name="info">An instance of type SerializationInfo that holds the serialized object data.</param>
        /// <param name="context">The streaming context for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // DataSourceName is always written, even when null, so every new save carries it.
            info.AddValue("FilePath", this.filePath);
            info.AddValue("DataSourceName", this.dataSourceName);
        }
        #endregion
    }
}
