using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Vertica
{
    /// <summary>
    /// VerticaAdapterBuilder class.
    /// </summary>
    internal sealed class VerticaAdapterBuilder : DataAdapterBuilder<VerticaAdapter>
    {
        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        public string DataSource { get; set; }

        /// <summary>
        /// Gets or sets the database.
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// Gets or sets the load balancing flag.
        /// </summary>
        public bool ConnectionLoadBalancing { get; set; }

        /// <summary>
        /// Builder values pass straight through; no validation happens at this point.
        /// </summary>
        protected override VerticaAdapter BuildTypedCore()
        {
            return new VerticaAdapter(this.Database, this.DataSource, this.ConnectionLoadBalancing);
        }

        /// <summary>
        /// Copies the adapter's settings back so an existing adapter can be edited and rebuilt.
        /// </summary>
        protected override void LoadCore(VerticaAdapter adapter)
        {
            this.Database = adapter.Database;
            this.DataSource = adapter.DataSource;
            this.ConnectionLoadBalancing = adapter.ConnectionLoadBalance;
        }
    }
}
