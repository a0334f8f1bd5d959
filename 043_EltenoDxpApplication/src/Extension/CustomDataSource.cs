using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// A base implementation of a Elteno data source that is a custom extension.
    /// </summary>
    [Serializable]
    [ApiExtendable]
    [ApiVersion(ApiVersions.Version20)]
    [PersistenceVersion(2, 0)]
    public abstract class CustomDataSource : DataSource
    {
        /// <summary>
        /// Protected default constructor required for derived classes.
        /// </summary>
        [ApiVersion(ApiVersions.Version20)]
        protected CustomDataSource()
        {
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The destination <see cref="SerializationInfo"/> to populate.</param>
        /// <param name="context">The streaming context.</param>
        [ApiVersion(ApiVersions.Version20)]
        protected CustomDataSource(SerializationInfo info, StreamingContext context) : base(info, context)
        {            
        }

        /// <summary>
        /// Indicates if this datasource always has to be loaded on application thread instead of background thread.
        /// Visual data sources and custom data sources using UI components should return true.
        /// This property is not used if DXP.AS.Cef is not installed.
        /// </summary>
        protected virtual bool AlwaysLoadOnApplicationThread
        {
            // False by default, so loading runs on a background thread unless the subclass or the
            // import settings require the application thread.
            [ApiVersion(ApiVersions.Version10100)]
            get => false;
        }

        /// <summary>
        /// Gets the data overview data source node.
        /// </summary>
        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            // The label falls back in order: document title, name, type display name, then
            // ToString(); whitespace-only values count as missing at each step.
            string label = this.DocumentTitle;
            if (string.IsNullOrWhiteSpace(label))
            {
                label = this.Name;
            }

            if (string.IsNullOrWhiteSpace(label))
            {
                // A null TypeId gives an empty string, which then passes on to the ToString()
                // step.
                label = this.TypeId != null ? this.TypeId.DisplayName : string.Empty;
            }

            if (string.IsNullOrWhiteSpace(label))
            {
                label = this.ToString();
            }

            return DataSourceNode.TodoGeneralDataSource(label);
        }

        /// <summary>
        /// Gets a value indicating whether the data source is a custom data source.
        /// </summary>
        internal override bool IsCustomDataSource
        {
            get { return true; }
        }

        internal override DataOrigin CreateOrigin()
        {
            // The origin records the concrete runtime type and the name, so subclasses are told
            // apart.
            return DataOrigin.CustomDataSource(GetType(), Name);
        }

        /// <summary>
        /// Either condition alone forces loading on the application thread.
        /// </summary>
        internal override bool LoadOnApplicationThread(DataImportSettings importSettings)
            => AlwaysLoadOnApplicationThread || importSettings.LoadDataFromCustomDataSourcesOnApplicationThread;
    }
}
