using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Xml;


namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Immutable representation of the link part of a <see cref="DataConnection"/>.
    /// </summary>
    internal class DataConnectionLink : XmlSerializableObject
    {
        /// <summary>
        /// Library property key for which connection views where present when connection was created
        /// and stored in library.
        /// </summary>
        public const string ViewNamesPropertyName = "Elteno.ConnectionViews";

        /// <summary>
        /// The name of the entry containing content in a library entry.
        /// </summary>
        public const string ZipEntryName = "Content";

        /// <summary>
        /// The root element name when serialized.
        /// </summary>
        public const string XmlLocalName = "DataConnectionLink";

        private readonly DataAccessDataSource dataSource;
        private readonly DataConnectionModelling modelling;
        private readonly CacheSettingsForDataAccessSource cacheSettings;
        private readonly StreamingDataSettings streamingSettings;
        private readonly PerformanceSettings performanceSettings;

        /// <summary>
        /// Creates an instance of the class with cache and streaming settigns defaulted.
        /// </summary>
        /// <param name="dataSource">The data source</param>
        /// <param name="dataConnectionModelling">The data connection modelling</param>
        public DataConnectionLink(DataAccessDataSource dataSource, DataConnectionModelling dataConnectionModelling)
            : this(dataSource, dataConnectionModelling, null, null, null)
        {
        }

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="dataSource">The data source</param>
        /// <param name="dataConnectionModelling">The data connection modelling</param>
        /// <param name="cacheSettings"></param>
        /// <param name="streamingSettings"></param>
        /// <param name="performanceSettings"></param>
        public DataConnectionLink(DataAccessDataSource dataSource, DataConnectionModelling dataConnectionModelling, CacheSettingsForDataAccessSource cacheSettings, StreamingDataSettings streamingSettings, PerformanceSettings performanceSettings)
        {
            // Data source and modelling are stored as given; only the three settings objects fall
            // back to defaults when null.
            this.dataSource = dataSource;
            this.modelling = dataConnectionModelling;
            this.cacheSettings = cacheSettings ?? new CacheSettingsForDataAccessSource();
            this.streamingSettings = streamingSettings ?? new StreamingDataSettings();
            this.performanceSettings = performanceSettings ?? new PerformanceSettings();
        }

        /// <summary>
        /// Creates an instance of the class from XML.
        /// </summary>
        /// <param name="element">The root node for the data connection.</param>
        /// <param name="globalDataAdapterRegistry">The data adapter registry to use.</param>
        /// <param name="libraryEntryRedirector"></param>
        /// <param name="dataAccessClient"></param>
#pragma warning disable ReviewDuplicatedCodeRule // Please refactor to avoid duplicated code blocks.
        public DataConnectionLink(XmlElement element, GlobalDataAdapterRegistry globalDataAdapterRegistry, LibraryEntryRedirector libraryEntryRedirector, DataAccessClient dataAccessClient)
        {
            // Version 0 documents have no DataSource or DataConnectionModelling wrapper elements,
            // so the version picks which XML layout to read below.
            int version = ReadVersionNumber(element);

            // Older documents keep the adapter settings under DataAdapterSettings, while version 1
            // and later store them under DataSource.
            XmlElement dataAdapterSettings = version < 1
                ? element.SelectSingleNode("DataAdapterSettings") as XmlElement
                : element.SelectSingleNode("DataSource") as XmlElement;

            this.dataSource = new DataAccessDataSource(dataAdapterSettings, globalDataAdapterRegistry, libraryEntryRedirector, dataAccessClient);

            bool supportsIterativeSchemaLoading = this.dataSource.DataSourceLink.DataAdapter.Capabilities.SupportsIterativeSchemaLoading;
            DataAdapterTypeIdentifier typeIdentifier = this.dataSource.DataSourceLink.TypeId;
            DataAdapterFactory? factory = globalDataAdapterRegistry.GetDataAdapterFactory(typeIdentifier);

            if (this.dataSource.DataSourceLink.DataAdapter is StandInDataAdapter)
            {
                factory = null;
            }

            if (version < 1)
            {
                // In version 0 the modelling children sit directly under the root element, so the
                // root itself is passed in.
                this.modelling = new DataConnectionModelling(element, factory, typeIdentifier, supportsIterativeSchemaLoading);
            }
            else
            {
                XmlElement dataConnectionModelling = element.SelectSingleNode("DataConnectionModelling") as XmlElement;
                this.modelling = new DataConnectionModelling(dataConnectionModelling, factory, typeIdentifier, supportsIterativeSchemaLoading);
            }

            // Each settings element is optional, and when it is absent the defaults are used,
            // matching what the programmatic constructors do with null.
            XmlElement cacheSettingsElement = element.SelectSingleNode("CacheSettings") as XmlElement;
            this.cacheSettings = cacheSettingsElement == null
                ? new CacheSettingsForDataAccessSource()
                : new CacheSettingsForDataAccessSource(cacheSettingsElement);

            XmlElement streamingSettingsElement = element.SelectSingleNode("StreamingDataSettings") as XmlElement;
            this.streamingSettings = streamingSettingsElement == null
                ? new StreamingDataSettings()
                : new StreamingDataSettings(streamingSettingsElement);

            XmlElement performanceSettingsElement = element.SelectSingleNode("PerformanceSettings") as XmlElement;
            this.performanceSettings = performanceSettingsElement != null ? new PerformanceSettings(performanceSettingsElement) : new PerformanceSettings();
        }
#pragma warning restore ReviewDuplicatedCodeRule // Please refactor to avoid duplicated code blocks.

        /// <summary>
        /// Gets the <see cref="DataAccessDataSource"/> of this <see cref="DataConnectionLink"/>.
        /// </summary>
        public DataAccessDataSource DataSource
        {
            get
            {
                return this.dataSource;
            }
        }

        /// <summary>
        /// Gets the <see cref="DataConnectionModelling"/> of this <see cref="DataConnectionLink"/>.
        /// </summary>
        public DataConnectionModelling Modelling
        {
            get
            {
                return this.modelling;
            }
        }

        /// <summary>
        /// Gets the <see cref="Data.Access.Modeling.CacheSettingsForDataAccessSource"/> of this <see cref="DataConnectionLink"/>.
        /// </summary>
        public CacheSettingsForDataAccessSource CacheSettings
        {
            get
            {
                return this.cacheSettings;
            }
        }

        /// <summary>
        /// Gets the <see cref="Data.Access.Modeling.StreamingDataSettings"/> of this <see cref="DataConnectionLink"/>.
        /// </summary>
        public StreamingDataSettings StreamingSettings
        {
            get
            {
                return this.streamingSettings;
            }
        }

        /// <summary>
        /// Gets the <see cref="Data.Access.Modeling.PerformanceSettings"/> of this <see cref="DataConnectionLink"/>.
        /// </summary>
        public PerformanceSettings PerformanceSettings
        {
            get
            {
                return this.performanceSettings;
            }
        }

        // SECURITY: Library data is untrusted until proven trustworthy.
        public static DataConnectionLink OpenFromLibrary(InternalLibraryManager internalLibraryManager, LibraryEntry libraryEntry, GlobalDataAdapterRegistry globalDataAdapterRegistry)
        {
            ScriptTrustService scriptTrustService = Elteno.Dxp.Framework.ApplicationModel.AnalysisServices.CurrentServiceProvider.GetService<ScriptTrustService>();
            DataAccessClient dataAccessClient = Elteno.Dxp.Framework.ApplicationModel.AnalysisServices.CurrentServiceProvider.GetService<DataAccessClient>();

            return OpenFromLibrary(internalLibraryManager, libraryEntry, globalDataAdapterRegistry, scriptTrustService, dataAccessClient);
        }

        // SECURITY: Library data is untrusted until proven trustworthy.
        public static DataConnectionLink OpenFromLibrary(InternalLibraryManager internalLibraryManager, LibraryEntry libraryEntry, GlobalDataAdapterRegistry globalDataAdapterRegistry, ScriptTrustService scriptTrustService, DataAccessClient dataAccessClient)
        {
            // The content is written to a temporary file that the finally block always deletes,
            // whether loading succeeds, is canceled or fails.
            string filePath = internalLibraryManager.LoadContent(libraryEntry);

            try
            {
                using (ZipReader reader = new ZipReader(filePath))
                {
                    using (Stream stream = reader.Stream4Entry(DataConnectionLink.ZipEntryName))
                    {
                        // The content is parsed through the safe XML loader because library data
                        // is untrusted, and a missing root element throws and is wrapped as a
                        // serialization failure below.
                        XmlElement element = SafeXmlHelper.LoadXmlDocument(stream).SelectRequiredElement(XmlLocalName);
                        // The redirector is tied to this entry's id so references inside the
                        // connection resolve relative to the entry they were loaded from.
                        LibraryEntryRedirector libraryEntryRedirector = LibraryEntryRedirector.CreateForLibraryEntry(internalLibraryManager, libraryEntry.Id);
                        // The link is fully parsed before the trust update, so a document that
                        // fails to parse never reaches the trust service.
                        var dataConnectionLink = new DataConnectionLink(element, globalDataAdapterRegistry, libraryEntryRedirector, dataAccessClient);

                        // SECURITY: Library data is untrusted until proven trustworthy.
                        scriptTrustService.Update(libraryEntry, ScriptTrustService.ScriptType.DataAccessSource);

                        return dataConnectionLink;
                    }
                }
            }
            catch (Framework.ApplicationModel.CanceledException)
            {
                // Cancellation is rethrown unchanged so callers can tell a user cancel from a load
                // failure; every other exception becomes a SerializationException.
                throw;
            }
            catch (Exception ex)
            {
                throw new SerializationException("Failed to open data connection from library.", ex);
            }
            finally
            {
                InternalIOUtilities.TryDeleteFile(filePath);
            }
        }

        internal LibraryEntry SaveToLibrary(InternalLibraryManager internalLibraryManager, ScriptTrustService scriptService, LibraryEntry libraryEntry)
        {
            // Library properties, including view names, custom query trust and dependencies, are
            // set on the entry before its content is saved.
            this.AddLibraryProperties(internalLibraryManager, scriptService, libraryEntry);
            return internalLibraryManager.Save(
                libraryEntry,
                stream =>
                {
                    using (ZipWriter writer = new ZipWriter(stream))
                    {
                        using (Stream xmlStream = writer.Stream4Entry(ZipEntryName))
                        {
                            // The XML is written as indented UTF-8 into the same zip entry name
                            // that OpenFromLibrary reads back.
                            var xmlSettings = new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true };
                            using (XmlWriter xmlWriter = XmlWriter.Create(xmlStream, xmlSettings))
                            {
                                this.WriteToXml(xmlWriter);
                                // Flushing before the zip entry stream is disposed makes sure all
                                // buffered XML reaches the entry.
                                xmlWriter.Flush();
                            }
                        }
                    }
                },
                LibraryEntry.Fields.Data | LibraryEntry.Fields.DataIsDirty,
                true);
        }

        /// <summary>
        /// Creates or updates all library properties for this data connection in the given library entry.
        /// Should only happen during library save.
        /// </summary>
        /// <param name="internalLibraryManager"> The library manager for the calling context.</param>
        /// <param name="scriptService"> The script service for the calling context.</param>
        /// <param name="libraryEntry"> The library entry for this data connection. </param>
        private void AddLibraryProperties(InternalLibraryManager internalLibraryManager, ScriptTrustService scriptService, LibraryEntry libraryEntry)
        {
            this.DataSource.DataSourceLink.SetLibraryProperties(libraryEntry);

            // A sorted set removes duplicate view names and gives a stable order, so the stored
            // property does not depend on view order.
            var viewNames = new SortedSet<string>();
            foreach (VirtualJoinView viewSchema in this.modelling.VirtualJoinViews)
            {
                viewNames.Add(viewSchema.Name);
            }

            libraryEntry.Properties.SetProperty(DataConnectionLink.ViewNamesPropertyName, viewNames.ToList());

            // Each custom query is recorded with its text, display name and approval stamp, so the
            // trust service can see whether a query was edited after it was approved.
            List<IApprovedScriptTrustIdentity> customQueryTrust = new List<IApprovedScriptTrustIdentity>();
            foreach (var table in this.modelling.CustomQueries)
            {
                string customQuery = table.CustomQuery;
                string displayName = table.DisplayName;
                var approvedScriptTrustIdentity = new DefaultScriptTruster(customQuery, displayName, ScriptTrustService.ScriptType.DataAccessSource, table.CustomQueryApprovedStamp);
                customQueryTrust.Add(approvedScriptTrustIdentity);
            }

            scriptService.SetLibraryProperties(internalLibraryManager, libraryEntry, customQueryTrust);

#pragma warning disable Elteno009 // Never use any member whose name contains "Dependenc"
            // Existing dependencies are cleared first, so that afterwards the entry depends on at
            // most the data source's library item.
            libraryEntry.Dependencies = null;
#pragma warning restore Elteno009 // Never use any member whose name contains "Dependenc"

            DataAccessLibraryItem? item = this.DataSource.LibraryItem;
            if (item is not null)
            {
#pragma warning disable Elteno009 // Never use any member whose name contains "Dependenc"
                // NOTE: All adapter sources added as dependends when creating the connection are always saved
                //       with the template, not the data connection. This is by design. This library item is always
                //       declared by a data alias and is only a dependency of the data connection.
                //       Read DataAccessDataSource.SetLibraryProperties for additional document.
                libraryEntry.AddDependency(item.Id, string.Empty, false);
#pragma warning restore Elteno009 // Never use any member whose name contains "Dependenc"
            }
        }

        /// <summary>
        /// Write this <see cref="DataConnectionLink"/> to xml.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter"/> to write to.</param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            this.WriteToXmlImpl(writer, removeCredentials: false);
        }

        /// <summary>
        /// Write this <see cref="DataConnectionLink"/> to xml.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter"/> to write to.</param>
        public void WriteToXmlWithoutCredentials(XmlWriter writer)
        {
            this.WriteToXmlImpl(writer, removeCredentials: true);
        }

        /// <summary>
        /// Element order here is source, modelling, cache, streaming and performance, and it is
        /// always written as version 1, which the XML constructor reads back by element name.
        /// </summary>
        private void WriteToXmlImpl(XmlWriter writer, bool removeCredentials)
        {
            writer.WriteStartElement(XmlLocalName);
            WriteVersionNumber(writer, version: 1);
            if (removeCredentials)
            {
                // The credential-free path changes only the data source output; modelling and the
                // settings are written the same way in both modes.
                this.dataSource.WriteToXmlWithoutCredentials(writer);
            }
            else
            {
                this.dataSource.WriteToXml(writer);
            }

            this.modelling.WriteToXml(writer);
            this.cacheSettings.WriteToXml(writer);
            this.streamingSettings.WriteToXml(writer);
            this.performanceSettings.WriteToXml(writer);
            writer.WriteEndElement();
        }
    }
}
