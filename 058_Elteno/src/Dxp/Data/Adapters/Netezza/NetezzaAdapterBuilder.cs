/*
 * Holds editable database, server and port settings. BuildTypedCore creates a NetezzaAdapter from
 * them, and LoadCore copies the same three values back from an existing adapter.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Netezza
{
    internal sealed class NetezzaAdapterBuilder : DataAdapterBuilder<NetezzaAdapter>
    {
        public string Database { get; set; }

        public string Server { get; set; }

        public string Port { get; set; }

        public string Username { get; set; }

        protected override NetezzaAdapter BuildTypedCore()
        {
            return new NetezzaAdapter(Server, Port, Database);
        }

        protected override void LoadCore(NetezzaAdapter adapter)
        {
            Database = adapter.Database;
            Server = adapter.Server;
            Port = adapter.Port;
        }
    }
}
