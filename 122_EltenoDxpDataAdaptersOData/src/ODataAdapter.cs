using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.OData.Properties;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.OData
{
    /// <summary>
    /// A data adapter that reads the entity sets and function imports of an OData service.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class ODataAdapter : DataAdapter
    {
        private const string ServiceUrlXmlLocalName = "ServiceUrl";
        private const string AuthenticationMethodXmlLocalName = "AuthenticationMethod";
        private const string AcceptTypeXmlLocalName = "AcceptType";

        /// <summary>
        /// Initializes a new instance of the <see cref="ODataAdapter"/> class.
        /// </summary>
        /// <param name="serviceSetting">The service address and how to sign in to it.</param>
        public ODataAdapter(ODataSetting serviceSetting)
        {
            this.ServiceSetting = serviceSetting ?? new ODataSetting();
            this.Capabilities = new ODataCapabilities();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ODataAdapter"/> class from its saved
        /// settings, as <see cref="WriteToXmlCore"/> writes them.
        /// </summary>
        /// <param name="adapterElement">The saved settings.</param>
        public ODataAdapter(XmlElement adapterElement)
            : this(new ODataSetting
            {
                ServiceUrl = adapterElement.ReadElementString(ServiceUrlXmlLocalName, string.Empty),
                AuthenticationMethod = ReadEnum(adapterElement, AuthenticationMethodXmlLocalName, ODataAuthenticationMethod.Anonymous),
                AcceptType = ReadEnum(adapterElement, AcceptTypeXmlLocalName, AcceptType.Unspecified),
            })
        {
        }

        /// <summary>
        /// Gets the service address and sign-in settings. A connection writes the credentials it
        /// is given into it, and the service format once it is known.
        /// </summary>
        public ODataSetting ServiceSetting { get; }

        /// <inheritdoc />
        protected override bool UsesCredentialsCore => this.ServiceSetting.AuthenticationMethod != ODataAuthenticationMethod.Anonymous;

        /// <inheritdoc />
        protected override DataAdapterTypeIdentifier TypeIdentifierCore => ODataAdapterFactory.TypeIdSingleton;

        /// <inheritdoc />
        protected override DataSourceInfo ConnectionInfoCore =>
            new DataSourceInfo(new Dictionary<string, string> { [DataSourceInfoKeys.Server] = this.ServiceSetting.ServiceUrl });

        /// <inheritdoc />
        protected override AdapterDisplayInfo AdapterDisplayInfoCore =>
            new AdapterDisplayInfo(new List<LocalizedKeyValuePair> { new LocalizedKeyValuePair(Resources.ServiceUrl, this.ServiceSetting.ServiceUrl) });

        /// <inheritdoc />
        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
        {
            // The test runs on a copy, so a failed attempt leaves the adapter's settings as they were.
            var setting = new ODataSetting
            {
                ServiceUrl = this.ServiceSetting.ServiceUrl,
                AuthenticationMethod = this.ServiceSetting.AuthenticationMethod,
                AcceptType = this.ServiceSetting.AcceptType,
                UserName = credentials?.Username,
                Password = credentials?.Password,
            };
            return ODataAdapterConnection.TryOpenConnection(setting);
        }

        /// <inheritdoc />
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            // The user name and password are kept with the credentials, not with the adapter.
            writer.WriteElementString(ServiceUrlXmlLocalName, this.ServiceSetting.ServiceUrl ?? string.Empty);
            writer.WriteElementString(AuthenticationMethodXmlLocalName, this.ServiceSetting.AuthenticationMethod.ToString());
            writer.WriteElementString(AcceptTypeXmlLocalName, this.ServiceSetting.AcceptType.ToString());
        }

        /// <inheritdoc />
        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
        {
            return new ODataAdapterConnection(this, executionContext, credentials);
        }

        /// <inheritdoc />
        protected override bool HasCustomCredentialsPromptModelCore()
        {
            return true;
        }

        /// <inheritdoc />
        protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
        {
            return new ODataCredentialsPromptModel(executionContext, this, options);
        }

        private static T ReadEnum<T>(XmlElement element, string name, T defaultValue) where T : struct
        {
            string text = element.ReadElementString(name, null);
            return text != null && Enum.TryParse(text, true, out T value) && Enum.IsDefined(typeof(T), value) ? value : defaultValue;
        }
    }
}
