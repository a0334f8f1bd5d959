/*
 * Describes a GeoJSON file as a data source that can be saved with a document. Connecting supplies
 * CreateReader as a callback. Each reader gets its own freshly opened stream, wrapped in a
 * GeoJsonFileDataRowReader together with the origin the base class builds. The persistence
 * attributes and the serialization constructor let the source be saved and restored with a
 * document.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson
{
    [Serializable]
    [PersistenceVersion(49, 0)]
    [PersistenceCompatibilityTypeAdded(49, 0)]
    [PersistanceCompatibilityDocumentIndependent]
    [DoNotUseOutsideAssembly]
    internal class GeoJsonFileDataSource : FileDataSource
    {
        /// <summary>
        /// Used by the factory's parameterless Create.
        /// </summary>
        public GeoJsonFileDataSource()
        {
        }

        public GeoJsonFileDataSource(string geoJsonFilePath) : base(geoJsonFilePath)
        {
            // no additional processing required
        }

        public GeoJsonFileDataSource(IFileHandle geoJsonFileHandle) : base(geoJsonFileHandle)
        {
            // no additional processing required
        }
        
        /// <summary>
        /// Called by runtime serialization to restore a saved source; the base class restores its
        /// own state.
        /// </summary>
        private GeoJsonFileDataSource(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // no additional processing required
        }

        internal override string FileTypeDescription
        {
            get { return Resources.FileTypeDescription_GeoJsonFiles; }
        }

        internal override bool PassWordRequired
        {
            get { return false; }
        }

        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            return DataSourceConnection.CreateConnection2(this, CreateReader, serviceProvider);
        }

        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            // Clipboard data shows as a clipboard node; otherwise the node carries the file's
            // display name.
            return IsDataFromClipboard ? DataSourceNode.Create("Clipboard.svg", Elteno.Dxp.Data.Properties.Resources.Clipboard) : DataSourceNode.TodoFileDataSource(GetDisplayName());
        }

        private DataRowReader CreateReader(IServiceProvider serviceProvider)
        {
            // Each call opens a new stream, so every reader the connection creates reads the file
            // from its start.
            return new GeoJsonFileDataRowReader(OpenStream(), CreateOrigin());
        }
    }
}
