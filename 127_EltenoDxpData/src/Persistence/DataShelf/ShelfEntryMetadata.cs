using System;
using System.Collections.Generic;
using log4net;
using Newtonsoft.Json;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Persistence.DataShelf
{
    /// <summary>
    /// Contains information regarding a cached entry
    /// </summary>
    internal class ShelfEntryMetadata
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ShelfEntryMetadata));

        /// <summary>
        /// Stores both timestamps as ticks so they can be compared directly with DateTime.Ticks
        /// when the entry is reused.
        /// </summary>
        public ShelfEntryMetadata(
            Guid analysisIdentifier,
            DateTime analysisLastModified,
            DateTime validityStart,
            string dataLocation,
            long dataSize,
            string userName,
            Dictionary<string, string> producerDocumentNodeIdToProducerKey)
        {
            AnalysisIdentifier = analysisIdentifier;
            AnalysisLastModified = analysisLastModified.Ticks;
            ValidityStart = validityStart.Ticks;
            DataLocation = dataLocation;
            DataSize = dataSize;
            UserName = userName;
            ProducerDocumentNodeIdToProducerKey = producerDocumentNodeIdToProducerKey;
        }

        /// <summary>
        /// Parameterless constructor used when the entry is deserialized from JSON.
        /// </summary>
        public ShelfEntryMetadata()
        {
        }

        /// <summary>
        /// The unique identifier for the analysis this cache is for
        /// </summary>
        public Guid AnalysisIdentifier { get; set; }

        /// <summary>
        /// References when the analysis was last modified
        /// </summary>
        public long AnalysisLastModified { get; set; }

        /// <summary>
        /// The start timestamp from which the cached data is valid
        /// </summary>
        public long ValidityStart { get; set; }

        /// <summary>
        /// Contains the path of the cached data
        /// </summary>
        public string DataLocation { get; set; }

        /// <summary>
        /// The size of the cached data
        /// </summary>
        public long DataSize { get; set; }

        /// <summary>
        /// The name of the user that cached the data
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Maps producer document node ids, as strings, to producer keys. These are merged into the
        /// load settings when the cache is reused, and may be null in an entry.
        /// </summary>
        public Dictionary<string, string> ProducerDocumentNodeIdToProducerKey { get; set; }

        /// <summary>
        /// Attempts to deserialize the supplied representation of the object, result might be null with improper data
        /// </summary>
        public static ShelfEntryMetadata Deserialize(string json)
        {
            try
            {
                // Only argument and invalid-operation failures are mapped to null; any other
                // exception propagates to the caller, which treats a null result as a cache miss.
                return Json.JsonSerializer.Deserialize<ShelfEntryMetadata>(json);
            }
            catch (ArgumentException xArgument)
            {
                Logger.Error("Failed to deserialize shelf metadata.", xArgument);
                return null;
            }
            catch (InvalidOperationException xFormat)
            {
                Logger.Error("Failed to deserialize shelf metadata.", xFormat);
                return null;
            }
        }

        public string Serialize() => Json.JsonSerializer.Serialize(this);
    }
}
