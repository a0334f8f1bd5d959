using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for EssGetCubeInfo, to be serialized when listing the cube information.
    /// </summary>
    internal class CubeInformation
    {
        /// <summary>
        /// Null display strings become empty so WriteOn never writes null.
        /// </summary>
        public CubeInformation(ulong outlineModificationTimestamp, string outlineModificationTime,
                               ulong loadedTimestamp, string loadedTime,
                               ulong calculatedTimestamp, string calculatedTime)
        {
            OutlineModificationTimestamp = outlineModificationTimestamp;
            OutlineModificationTime = outlineModificationTime ?? string.Empty;

            DbLoadedTimestamp = loadedTimestamp;
            DbLoadedTime = loadedTime ?? String.Empty;

            DbCalculatedTimestamp = calculatedTimestamp;
            DbCalculatedTime = calculatedTime ?? String.Empty;
        }

        internal CubeInformation(BinaryReader reader)
        {
            // Each timestamp is read before its display string, in the same pairs that WriteOn
            // writes.
            OutlineModificationTimestamp = reader.ReadUInt64();
            OutlineModificationTime = reader.ReadString();

            DbLoadedTimestamp = reader.ReadUInt64();
            DbLoadedTime = reader.ReadString();

            DbCalculatedTimestamp = reader.ReadUInt64();
            DbCalculatedTime = reader.ReadString();
        }

        /// <summary>
        /// UIC of last outline update.
        /// </summary>
        public ulong OutlineModificationTimestamp { get; private set; }

        /// <summary>
        /// Date of last outline update.
        /// </summary>
        public string OutlineModificationTime { get; private set; }

        /// <summary>
        /// UIC of last load of data.
        /// </summary>
        public ulong DbLoadedTimestamp { get; private set; }

        /// <summary>
        /// Date of last load of data.
        /// </summary>
        public string DbLoadedTime { get; private set; }

        /// <summary>
        /// UIC of last calculation of data.
        /// </summary>
        public ulong DbCalculatedTimestamp { get; private set; }

        /// <summary>
        /// Date of last calculation of data.
        /// </summary>
        public string DbCalculatedTime { get; private set; }

        /// <summary>
        /// Writes no header byte; the enclosing response writes it.
        /// </summary>
        public void WriteOn(BinaryWriter writer)
        {
            // The order must mirror the reading constructor: outline, loaded, then calculated,
            // each as a UInt64 and then a string.
            writer.Write(OutlineModificationTimestamp);
            writer.Write(OutlineModificationTime);

            writer.Write(DbLoadedTimestamp);
            writer.Write(DbLoadedTime);

            writer.Write(DbCalculatedTimestamp);
            writer.Write(DbCalculatedTime);
        }
    }
}
