/*
 * Keeps only the name of a removed data table and persists that name through ISerializable under
 * the key Name.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data {
    /// <summary>
    /// Data stored for a removed data table.
    /// </summary>
    [Immutable]
    [Serializable]
    [PersistenceVersion(3, 0)]
    internal sealed class RemovedDataTable : ISerializable {
        private readonly string name;

        private RemovedDataTable(string name) {
            this.name = name;
        }

        /// <summary>
        /// The deserialization constructor reads the same Name key that GetObjectData writes, so
        /// the two must change together.
        /// </summary>
        private RemovedDataTable(SerializationInfo info, StreamingContext context) {
            this.name = info.GetString("Name");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("Name", name);
        }

        /// <summary>
        /// Copies only the table's name; no other table state is kept.
        /// </summary>
        internal static RemovedDataTable Create(DataTable dataTable) {
            return new RemovedDataTable(dataTable.Name);
        }
    }
}
