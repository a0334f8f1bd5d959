using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// The origin of a <see cref="ITokenSetting{T}"/>.
    /// </summary>
    [DataAccessApi]
    public sealed class TokenSettingOrigin
    {
        /// <summary>
        /// Private, so the only instances are the predefined fields and whatever Other creates.
        /// </summary>
        private TokenSettingOrigin(string name)
        {
            // An empty name is allowed. Only null is rejected.
            Robustness.ValidateArgumentNotNull(nameof(name), name);
            Name = name;
        }

        /// <summary>
        /// Gets the name of this instance of the <see cref="TokenSettingOrigin"/> class.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The setting has a constant value.
        /// </summary>
        public static readonly TokenSettingOrigin Constant = new TokenSettingOrigin("Constant");

        /// <summary>
        /// The setting was provided by an end user.
        /// </summary>
        public static readonly TokenSettingOrigin UserInput = new TokenSettingOrigin("UserInput");

        /// <summary>
        /// The setting was provided by the adapter secrets.
        /// </summary>
        public static readonly TokenSettingOrigin Secrets = new TokenSettingOrigin("AdapterSecrets");

        /// <summary>
        /// The setting was provided by the application settings.
        /// </summary>
        public static readonly TokenSettingOrigin Settings = new TokenSettingOrigin("ApplicationSettings");

        /// <summary>
        /// The setting was provided by the application preferences.
        /// </summary>
        public static readonly TokenSettingOrigin Preferences = new TokenSettingOrigin("ApplicationPreferences");

        /// <summary>
        /// The setting was provided by the discovery endpoint.
        /// </summary>
        public static readonly TokenSettingOrigin ProviderMetadata = new TokenSettingOrigin("ProviderMetadata");

        /// <summary>
        /// The setting was provided by the dynamic client registration response.
        /// </summary>
        public static readonly TokenSettingOrigin DynamicClientRegistrationResponse = new TokenSettingOrigin("DynamicClientRegistrationResponse");

        /// <summary>
        /// Constructs an origin with the specified name.
        /// </summary>
        /// <param name="name">The name of the origin.</param>
        /// <returns>An origin with the specified name.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="name"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <threadsafety static="true" instance="false"/>
        public static TokenSettingOrigin Other(string name)
        {
            // Returns a new instance on each call. The class does not override Equals, so two
            // origins with the same name are different objects when compared.
            return new TokenSettingOrigin(name);
        }

        /// <summary>
        /// Returns a string that represents the current instance.
        /// </summary>
        /// <returns>A string that represents the current instance.</returns>
        public override string ToString() => Name;
    }
}
