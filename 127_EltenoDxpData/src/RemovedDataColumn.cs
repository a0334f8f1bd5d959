using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Collections;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Represents the name of a data column that has been removed. This is
    /// normally used when a (non-external) data table should be able to recreate
    /// new columns without knowing exactly how the new column should look like.
    /// </summary>
    [Immutable]
    [PersistenceVersion(3, 0)]
    [Serializable]
    internal sealed class RemovedDataColumn : ISerializable
    {
        #region Private fields

        /// <summary>
        /// Only the name is kept and persisted. Nothing else about the removed column survives
        /// serialization.
        /// </summary>
        private readonly string name;

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="name">The name of the data column that has been removed. Cannot be null.</param>
        RemovedDataColumn(string name)
        {
            // The name is stored without a null check. Create passes the column's Name through as
            // is.
            this.name = name;
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Gets the name of the data column that has been removed.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        #endregion Public properties

        #region Serialization and deserialization

        /// <summary>
        /// Creates an object from serialized data.
        /// </summary>
        /// <param name="info">The serialized data.</param>
        /// <param name="context">This parameter is currently not used and should be set to the default value.</param>
        RemovedDataColumn(SerializationInfo info, StreamingContext context)
        {
            // The key "Name" must match the one written in GetObjectData, or older saved documents
            // will fail to load.
            this.name = info.GetString("Name");
        }

        /// <summary>
        /// Adds the contents of this object to the specified 
        /// <see cref="SerializationInfo"/>.
        /// </summary>
        /// <param name="info">The object to be populated with serialization information.</param>
        /// <param name="context">Serialization context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", name);
        }

        #endregion Serialization and deserialization

        #region Factory methods

        /// <summary>
        /// Create a new object from an existing <see cref="DataColumn"/>.
        /// </summary>
        /// <param name="dataColumn">The data column to wrap.</param>
        internal static RemovedDataColumn Create(DataColumn dataColumn)
        {
            return new RemovedDataColumn(dataColumn.Name);
        }

        #endregion Factory methods
    }
}
