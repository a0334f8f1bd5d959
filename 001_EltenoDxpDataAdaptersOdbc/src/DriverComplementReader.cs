/*
 * Collects chosen driver information from an open ODBC connection into a DriverComplement model
 * and writes that model to a stream. Read dispatches through the connection's Accept, which calls
 * back the Visit overload for the connection's version. Each newer version casts down and reuses
 * the older handler, so every version ends in the Connection100 overload. Save writes only what
 * earlier Read calls added.
 */
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.JetBrainsAnnotations;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal class DriverComplementReader :
        IConnectionBaseVisitor,
        ConnectionBase.IVisitor<Connection100>,
        ConnectionBase.IVisitor<Connection200>,
        ConnectionBase.IVisitor<Connection300>,
        ConnectionBase.IVisitor<Connection380>
    {
        private readonly DriverComplement model = new DriverComplement();

        public void Visit(Connection100 connection)
        {
            // Every connection version gathers only these three string infos.
            AddString(InfoType.DataSourceReadOnly, connection);
            AddString(InfoType.DataSourceName, connection);
            AddString(InfoType.DataSourceNameLower, connection);
        }

        public void Visit(Connection200 connection)
        {
            // The cast selects the older overload at compile time, which chains the newer versions
            // down to Connection100.
            Visit((Connection100)connection);
        }

        public void Visit(Connection300 connection)
        {
            Visit((Connection200)connection);
        }

        public void Visit(Connection380 connection)
        {
            Visit((Connection300)connection);
        }

        public void Read(ConnectionBase connection)
        {
            connection.Accept(this);
        }

        internal void Save(Stream stream)
        {
            // Values from every Read so far are written together, because nothing clears the model
            // between reads.
            FileInfoProvider.Save(stream, model);
        }

        [UsedImplicitly]
        private void AddBool(InfoType infoType, ConnectionBase connection)
        {
            var value = connection.GetInfoBool(infoType);
            if (value.IsDefined)
            {
                model.BoolValues.Add(new KeyValue<InfoType, bool>(infoType, value.Value));
            }
        }

        private void AddString(InfoType infoType, ConnectionBase connection)
        {
            var value = connection.GetInfoString(infoType);
            // Infos the driver leaves undefined are skipped rather than stored as defaults, so the
            // model holds only reported values.
            if (value.IsDefined)
            {
                model.StringValues.Add(new KeyValue<InfoType, string>(infoType, value.Value));
            }
        }

        [UsedImplicitly]
        private void AddInt(InfoType infoType, ConnectionBase connection)
        {
            var value = connection.GetInfoInt(infoType);
            if (value.IsDefined)
            {
                model.IntValues.Add(new KeyValue<InfoType, int>(infoType, value.Value));
            }
        }
    }
}
