/*
 * Keeps a data source whose extension is missing alive in the document by carrying a
 * MissingExtension record through serialization and cloning. That record is written after the base
 * data, read back in the deserialization constructor, and has its references updated after a
 * clone. Connecting to it gives a connection whose query wraps a new TextDataReader. Its overview
 * node, data history and name report the missing extension by name, and its origin is Temporary.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Stand-in for missing extensions.
    /// </summary>
    [Serializable]
    [ExtensionStandIn]
    [PersistenceVersion(2, 0)]
    internal sealed class DataSourceStandIn : DataSource, IExplicitlyClonable
    {
        private readonly MissingExtension missingExtension;

        private DataSourceStandIn()
        {
        }

        internal string MissingExtensionName
        {
            get
            {
                return this.missingExtension.MissingExtensionName;
            }
        }

        /// <summary>
        /// StandInHelper.Deserialize receives base.GetObjectData, so the helper can work with the
        /// base class's serialized data while it restores missingExtension.
        /// </summary>
        private DataSourceStandIn(SerializationInfo info, StreamingContext context)
                : base(info, context)
        {
            this.missingExtension = StandInHelper.Deserialize(info, context, base.GetObjectData);
        }

        /// <summary>
        /// The base data is written first, then the missing extension record, matching what the
        /// deserialization constructor reads back.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            StandInHelper.Serialize(info, context, this.missingExtension);
        }

        object IExplicitlyClonable.Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext)
        {
            return StandInHelper.Clone(this, dict, targetState, sContext, dContext);
        }

        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            // The node shows the unknown-source icon with the name of the missing extension.
            return DataSourceNode.Create("UnknownDataSource.svg", this.MissingExtensionName);
        }

        void IExplicitlyClonable.UpdateReferences(CloneDict dict)
        {
            // After cloning, this redirects references inside the missing extension record to the
            // cloned objects in dict.
            missingExtension.UpdateReferences(dict);
        }

        internal override DataOrigin CreateOrigin()
        {
            return DataOrigin.Temporary;
        }

        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            return new DataSourceStandInConnection(this, serviceProvider);
        }

        protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
        {
            // The history lists the missing extension and its name in place of real source
            // details.
            builder.AddDetail(Properties.Resources.DataTableHistory_Source, Properties.Resources.DataTableHistory_MissingExtension);
            builder.AddDetail(Properties.Resources.DataTableHistory_ExtensionName, this.MissingExtensionName);
        }

        public override bool IsLinkable => true;

        public sealed class DataSourceStandInConnection : DataSourceConnection
        {
            public DataSourceStandInConnection(DataSource dataSource, IServiceProvider serviceProvider)
                    : base(dataSource, serviceProvider)
            {
            }

            protected override DataRowReader ExecuteQueryCore2()
            {
                // When ConnectCore creates this connection, DataSource is the owning instance, so
                // the reader's origin is Temporary.
                return new IDataReaderWrapper(new TextDataReader(), new PartialDataLoadReport(), this.DataSource.CreateOrigin());
            }
        }
    }
}
