/*
 * A data source that exists only to be identified and described: it cannot connect or create an
 * origin (both throw NotSupportedException), and it only supplies a data overview node and history
 * text. Its identity is a GUID string made once per new instance and carried through serialization
 * under the key "Id", so equality and hashing agree after a round trip.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Persistence.Compatibility
{
    [Serializable]
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(9, 0)]
    internal class EmbeddedDataSource : DataSource, IEquatable<DataSource>
    {
        /// <summary>
        /// Sole basis of Equals and GetHashCode; assigned once in either constructor and never
        /// changed.
        /// </summary>
        private readonly string id;

        /// <summary>
        /// Returns an instance of this class.
        /// </summary>
        public EmbeddedDataSource()
        {
            this.id = Guid.NewGuid().ToString();
        }

        private EmbeddedDataSource(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData, or deserialization fails to
            // find the value.
            this.id = info.GetString("Id");
        }

        public override bool IsLinkable => false;

        public override bool Equals(object other)
        {
            return this.Equals(other as DataSource);
        }

        public override int GetHashCode()
        {
            // Hashes the same string that Equals compares, keeping equal instances in the same
            // hash bucket.
            return this.id.GetHashCodeOrdinal();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("Id", this.id);
        }

        public bool Equals(DataSource other)
        {
            // Returns false for null and for any other DataSource type, so two embedded sources
            // are equal only when their ids match exactly.
            return other is EmbeddedDataSource e && this.id == e.id;
        }

        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            return DataSourceNode.TodoGeneralDataSource(Properties.Resources.DataTableHistory_EmbeddedDataSourceDisplayName);
        }

        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            throw new NotSupportedException();
        }

        internal override DataOrigin CreateOrigin()
        {
            throw new NotSupportedException();
        }

        protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
        {
            builder.MainInformation = Properties.Resources.DataTableHistory_EmbeddedDataSourceDescription;
            builder.AddDetail(Properties.Resources.DataTableHistory_Type, Properties.Resources.DataTableHistory_EmbeddedDataSourceDescription);
        }
    }
}
