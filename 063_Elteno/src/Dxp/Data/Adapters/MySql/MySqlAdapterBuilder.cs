using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.MySql
{
    /// <summary>
    ///  Builder class for the MySql adapter.
    /// </summary>
    internal sealed class MySqlAdapterBuilder : DataAdapterBuilder<MySqlAdapter>
    {
        /// <summary>
        ///  Gets or sets the "Database" value.
        /// </summary>
        public string Database { get; set; }
        /// <summary>
        ///  Gets or sets the "DataSource" value.
        /// </summary>
        public string DataSource { get; set; }
        /// <summary>
        ///  Gets or sets the "AuthenticationMethod" value.
        /// </summary>
        public DataAdapterAuthenticationMethod AuthenticationMethod { get; set; } = MySqlAuthenticationMethods.UsernamePassword;
        /// <summary>
        ///  Gets or sets the "ConvertZeroDateTime" value.
        /// </summary>
        public bool ConvertZeroDateTime { get; set; }
        /// <summary>
        ///  Gets or sets the "CharacterSet" value.
        /// </summary>
        public string CharacterSet { get; set; }
        /// <summary>
        ///  Gets or sets the "ConnectionTimeout" value.
        /// </summary>
        public int ConnectionTimeout { get; set; }
        /// <summary>
        ///  Gets or sets the "DefaultCommandTimeout" value.
        /// </summary>
        public int DefaultCommandTimeout { get; set; }
        /// <summary>
        ///  Gets or sets the "System" value.
        /// </summary>
        public MySqlSystem System { get; set; }
        /// <summary>
        /// SslMode and CaCert have no initialiser, so a fresh builder uses the enum's zero value
        /// and no certificate unless they are set.
        /// </summary>
        public SslModeEnum SslMode { get; set; }
        public EmbeddedCertificateFile CaCert { get; set; }
        /// <summary>
        /// Values pass straight to the adapter constructor, so unset timeouts stay 0 and are not
        /// replaced with the adapter's Default constants.
        /// </summary>
        protected override MySqlAdapter BuildTypedCore()
        {
            return new MySqlAdapter(this.Database, this.DataSource, this.ConvertZeroDateTime, this.CharacterSet, this.ConnectionTimeout, this.DefaultCommandTimeout, this.System, this.SslMode, this.CaCert, this.AuthenticationMethod);
        }
        /// <summary>
        /// Copies every property the constructor takes, so Load followed by Build gives an
        /// equivalent adapter.
        /// </summary>
        protected override void LoadCore(MySqlAdapter adapter)
        {
            this.Database = adapter.Database;
            this.DataSource = adapter.DataSource;
            this.AuthenticationMethod = adapter.AuthenticationMethod;
            this.ConvertZeroDateTime = adapter.ConvertZeroDateTime;
            this.CharacterSet = adapter.CharacterSet;
            this.ConnectionTimeout = adapter.ConnectionTimeout;
            this.DefaultCommandTimeout = adapter.DefaultCommandTimeout;
            this.System = adapter.System;
            this.SslMode = adapter.SslMode;
            this.CaCert = adapter.CaCert;
        }
    }
}
