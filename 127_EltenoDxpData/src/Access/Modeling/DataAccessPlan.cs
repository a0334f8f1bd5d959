/*
 * Holds the immutable list of data connections of a data file and reads and writes it as XML. Load
 * parses a stream, requires a DataAccessPlan root element, and hands it to the private
 * constructor. That constructor picks the child element names by version number. Writing always
 * stamps version 1 and uses the current element names. Connections are looked up by Guid with a
 * linear search.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Immutable: the connection list is set once in a constructor and only exposed for reading.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class DataAccessPlan : XmlSerializableObject
    {
        #region Fields

        private readonly ImmutableList<DataConnection> dataConnections;

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the given list as the plan's connections.
        /// </summary>
        public DataAccessPlan(ImmutableList<DataConnection> dataConnections)
        {
            this.dataConnections = dataConnections;
        }

        #endregion

        #region XML

        private const string XmlLocalName = "DataAccessPlan";

        /// <summary>
        /// The preferred element name for the sources element.
        /// </summary>
        /// <remarks>We accept both "Sources" and "DataConnections" to enable cross-version data files.</remarks>
        private const string DataConnectionsXmlLocalName = "DataConnections";

        /// <summary>
        /// The element name for the sources element in pre-5.5 data files.
        /// </summary>
        private const string DataConnectionsXmlLocalNamePre55 = "Sources";

        /// <summary>
        /// Version 0 files store connections under Sources/Source, later files under
        /// DataConnections/DataConnection. Each match is parsed with the same DataConnection
        /// constructor and the same registries, so only the element names differ between the two
        /// branches.
        /// </summary>
        private DataAccessPlan(XmlElement element, GlobalDataAdapterRegistry globalDataAdapterRegistry, LibraryEntryRedirector libraryEntryRedirector, DataAccessClient dataAccessClient)
        {
            var dataSources = new List<DataConnection>();

            // A version number below 1 selects the pre-5.5 layout.
            if (ReadVersionNumber(element) < 1)
            {
                foreach (XmlElement el in element.SelectElements($"{DataConnectionsXmlLocalNamePre55}/{DataConnection.XmlLocalNamePre55}"))
                {
                    var source = new DataConnection(el, globalDataAdapterRegistry, libraryEntryRedirector, dataAccessClient);
                    dataSources.Add(source);
                }
            }
            else
            {
                foreach (XmlElement el in element.SelectElements($"{DataConnectionsXmlLocalName}/{DataConnection.XmlLocalName}"))
                {
                    var source = new DataConnection(el, globalDataAdapterRegistry, libraryEntryRedirector, dataAccessClient);
                    dataSources.Add(source);
                }
            }

            // Connections keep the document order of their elements, and an empty or missing
            // container gives an empty plan.
            dataConnections = new ImmutableList<DataConnection>(dataSources);
        }

        #endregion

        #region Public methods

        public ImmutableList<DataConnection> DataConnections
        {
            get { return dataConnections; }
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// An empty plan has no connections, so TryGetSource returns false for every id and
        /// GetDataConnection throws.
        /// </summary>
        public static DataAccessPlan CreateEmpty()
        {
            return new DataAccessPlan(new ImmutableList<DataConnection>());
        }

        /// <summary>
        /// The stream must hold a document whose root element is DataAccessPlan; the registry,
        /// redirector and client are passed down to every DataConnection that gets parsed.
        /// </summary>
        public static DataAccessPlan Load(Stream stream, GlobalDataAdapterRegistry globalDataAdapterRegistry, LibraryEntryRedirector libraryEntryRedirector, DataAccessClient dataAccessClient)
        {
            XmlDocument doc = SafeXmlHelper.LoadXmlDocument(stream);
            XmlElement element = doc.SelectRequiredElement(DataAccessPlan.XmlLocalName);

            return new DataAccessPlan(element, globalDataAdapterRegistry, libraryEntryRedirector, dataAccessClient);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the first connection whose Id equals sourceId. When ids repeat, the later ones
        /// are never found; when none matches, source is null and the result is false.
        /// </summary>
        public bool TryGetSource(Guid sourceId, out DataConnection source)
        {
            source = this.DataConnections.FirstOrDefault(v => v.Id == sourceId);
            return source != null;
        }

        /// <summary>
        /// Throws InvalidOperationException instead of returning null when no connection has the
        /// id.
        /// </summary>
        public DataConnection GetDataConnection(Guid sourceId)
        {
            if (!TryGetSource(sourceId, out var dataConnection))
            {
                throw new InvalidOperationException("Missing data connection");
            }
            return dataConnection;
        }

        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement(XmlLocalName);
            // Always writes version 1, so a plan loaded from a pre-5.5 file is saved in the newer
            // layout.
            WriteVersionNumber(writer, 1);

            writer.WriteElement(DataConnectionsXmlLocalName, this.dataConnections);

            writer.WriteEndElement();
        }

        #endregion
    }
}
