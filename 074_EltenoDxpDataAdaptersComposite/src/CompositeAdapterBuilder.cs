using System;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Composite
{
    /// <summary>
    /// Holds the settings of a Data Virtualization (Composite) connection while they are edited.
    /// </summary>
    internal sealed class CompositeAdapterBuilder : DataAdapterBuilder<CompositeAdapter>
    {
        /// <summary>Gets or sets the server, as host or host:port.</summary>
        public string DataSource { get; set; }

        /// <summary>Gets or sets the database (data source of the server) to connect to.</summary>
        public string Database { get; set; }

        /// <summary>Gets or sets the domain of the user.</summary>
        public string Domain { get; set; }

        /// <summary>Gets or sets how the user signs in.</summary>
        public DataAdapterAuthenticationMethod AuthenticationMethod { get; set; } = CompositeAuthenticationMethods.UsernameAndPassword;

        /// <summary>Gets or sets whether the connection is encrypted.</summary>
        public bool Encrypt { get; set; } = true;

        /// <summary>Gets or sets the service principal name for Kerberos.</summary>
        public string Spn { get; set; }

        /// <summary>Gets or sets the OAuth 2.0 identity provider.</summary>
        public Uri Issuer { get; set; }

        /// <summary>Gets or sets the OAuth 2.0 scope; null means <see cref="CompositeAdapter.DefaultScope"/>.</summary>
        public OAuth2Scope Scope { get; set; }

        /// <inheritdoc />
        protected override CompositeAdapter BuildTypedCore()
        {
            return new CompositeAdapter(this.DataSource, this.Database, this.AuthenticationMethod, this.Encrypt, this.Spn, this.Issuer, this.Scope, this.Domain);
        }

        /// <inheritdoc />
        protected override void LoadCore(CompositeAdapter adapter)
        {
            this.DataSource = adapter.DataSource;
            this.Database = adapter.Database;
            this.Domain = adapter.Domain;
            this.AuthenticationMethod = adapter.CompositeAuthenticationMethod;
            this.Encrypt = adapter.Encrypt;
            this.Spn = adapter.Spn;
            this.Issuer = adapter.Issuer;
            this.Scope = adapter.Scope;
        }
    }
}
