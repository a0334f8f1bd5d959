/*
 * Holds the editable fields of an Analysis Services adapter, seeded from a default
 * SsasConnectionSettings and later overwritten by LoadSettings or LoadCore. BuildTypedCore packs
 * the current fields into new settings and a new adapter, so each built adapter is independent of
 * the builder.
 */
namespace Elteno.Dxp.Data.Adapters.Ssas
{
    using Elteno.Dxp.Data.Adapters.Internals;

    internal sealed class SsasAdapterBuilder : DataAdapterBuilder<SsasAdapter>
    {
        public SsasAdapterBuilder()
        {
            this.LoadSettings(new SsasConnectionSettings());
        }

        public string ServerName { get; private set; }

        public bool IntegratedSecurity { get; private set; }

        public string DatabaseName { get; private set; }

        public string CubeName { get; private set; }

        public int? LocaleIdentifier { get; private set; }

        public int? CommandTimeout { get; private set; }

        public bool MdxAllowSetsInWhere { get; private set; }

        /// <summary>
        /// Copies all seven settings, so loading and then building reproduces the same settings.
        /// </summary>
        public void LoadSettings(SsasConnectionSettings connectionSettings)
        {
            this.CubeName = connectionSettings.CubeName;
            this.DatabaseName = connectionSettings.DatabaseName;
            this.ServerName = connectionSettings.ServerName;
            this.IntegratedSecurity = connectionSettings.IntegratedSecurity;
            this.LocaleIdentifier = connectionSettings.LocaleIdentifier;
            this.CommandTimeout = connectionSettings.CommandTimeout;
            this.MdxAllowSetsInWhere = connectionSettings.MdxAllowSetsInWhere;
        }

        protected override SsasAdapter BuildTypedCore()
        {
            // The argument order must match the SsasConnectionSettings constructor.
            return new SsasAdapter(new SsasConnectionSettings(this.ServerName, this.IntegratedSecurity, this.DatabaseName, this.CubeName, this.LocaleIdentifier, this.CommandTimeout, this.MdxAllowSetsInWhere));
        }

        protected override void LoadCore(SsasAdapter adapter)
        {
            this.LoadSettings(adapter.ConnectionSettings);
        }
    }
}
