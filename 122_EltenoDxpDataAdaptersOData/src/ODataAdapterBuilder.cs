using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.OData
{
    /// <summary>
    /// Holds the settings of an OData adapter while the connection dialog edits them.
    /// </summary>
    internal sealed class ODataAdapterBuilder : DataAdapterBuilder<ODataAdapter>
    {
        /// <summary>
        /// Gets or sets the service address and sign-in settings.
        /// </summary>
        public ODataSetting ServiceSetting { get; set; } = new ODataSetting();

        /// <inheritdoc />
        protected override ODataAdapter BuildTypedCore()
        {
            return new ODataAdapter(Copy(this.ServiceSetting));
        }

        /// <inheritdoc />
        protected override void LoadCore(ODataAdapter adapter)
        {
            this.ServiceSetting = Copy(adapter.ServiceSetting);
        }

        private static ODataSetting Copy(ODataSetting setting)
        {
            // Copied, so that the built adapter and this builder do not share one mutable setting.
            return setting == null ? new ODataSetting() : new ODataSetting
            {
                ServiceUrl = setting.ServiceUrl,
                AuthenticationMethod = setting.AuthenticationMethod,
                UserName = setting.UserName,
                Password = setting.Password,
                AcceptType = setting.AcceptType,
            };
        }
    }
}
