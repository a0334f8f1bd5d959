using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// An immutable collection of authentication methods that a data adapter supports.
    /// </summary>
    [DataAccessApi]
    public abstract class DataAdapterAuthenticationMethods : IEnumerable<DataAdapterAuthenticationMethod>
    {
        /// <summary>
        /// Uses an empty name, so Get(string.Empty) matches this method only if a collection holds
        /// it; the display name is fixed text rather than a localized default.
        /// </summary>
        internal static readonly DataAdapterAuthenticationMethod NotApplicable = None(string.Empty, () => "N/A");

        /// <summary>
        /// Creates a new instance of the <c>DataAdapterAuthenticationMethods</c> class with the specified methods.
        /// </summary>
        /// <param name="methods">The methods to include in the created instance.</param>
        protected DataAdapterAuthenticationMethods(params DataAdapterAuthenticationMethod[] methods)
        {
            // Copies the array into a new list, so later changes to the caller's array do not show
            // through All. A null array from an explicit null argument makes ToList throw.
            All = methods.ToList();
        }

        /// <summary>
        /// The immutable list of authentication methods in this collection.
        /// </summary>
        public IReadOnlyList<DataAdapterAuthenticationMethod> All { get; }

        /// <summary>
        /// Creates an authentication method for basic authentication (i.e. username - password).
        /// </summary>
        /// <param name="name">A unique and persistent name of the authentication method.</param>
        /// <param name="displayName">A function that returns the name shown to the user.
        /// If null is supplied then a localized default name will be displayed to the user.</param>
        public static DataAdapterAuthenticationMethod Basic(string name, Func<string> displayName = null)
        {
            return DataAdapterAuthenticationMethod.Basic(name, displayName);
        }

        /// <summary>
        /// Creates an authentication method for no authentication.
        /// </summary>
        /// <param name="name">A unique and persistent name of the authentication method.</param>
        /// <param name="displayName">A function that returns the name shown to the user.
        /// If null is supplied then a localized default name will be displayed to the user.</param>
        public static DataAdapterAuthenticationMethod None(string name, Func<string> displayName = null)
        {
            return DataAdapterAuthenticationMethod.None(name, displayName);
        }

        /// <summary>
        /// Creates an authentication method for Windows authentication.
        /// </summary>
        /// <param name="name">A unique and persistent name of the authentication method.</param>
        /// <param name="displayName">A function that returns the name shown to the user.
        /// If null is supplied then a localized default name will be displayed to the user.</param>
        public static DataAdapterAuthenticationMethod Windows(string name, Func<string> displayName = null)
        {
            return DataAdapterAuthenticationMethod.Windows(name, displayName);
        }

        /// <summary>
        /// Creates an authentication method for token based authentication such as OAuth.
        /// </summary>
        /// <param name="name">A unique and persistent name of the authentication method.</param>
        /// <param name="displayName">A function that returns the name shown to the user. It must be provided for token authentication.</param>
        /// <param name="supportsCredentialProfiles">Whether this authentication method supports storing credentials in credential profiles.</param>
        public static DataAdapterAuthenticationMethod Token(string name, Func<string> displayName, bool supportsCredentialProfiles = true)
        {
            return DataAdapterAuthenticationMethod.Token(name, displayName, supportsCredentialProfiles);
        }

        internal static DataAdapterAuthenticationMethod Compatibility(bool usesCredentials, bool useDatabaseCredentials)
        {
            // Every compatibility method shows an empty display name, which also keeps Token's
            // missing-display-name exception out of reach because Token is never produced here.
            string ReturnEmptyString() => string.Empty;

            // Order matters: when credentials are not used, useDatabaseCredentials is ignored.
            // Database credentials map to Basic, and all other credentialed cases map to Windows.
            if (!usesCredentials)
            {
                return None("Compatibility.NoAuthentication", ReturnEmptyString);
            }
            if (useDatabaseCredentials)
            {
                return Basic("Compatibility.Basic", ReturnEmptyString);
            }
            return Windows("Compatibility.Windows", ReturnEmptyString);
        }

        /// <summary>
        /// Returns the <see cref="DataAdapterAuthenticationMethod"/> with the given name in this collection, or throws an exception otherwise.
        /// This method gets called by data adapter implementations to ensure that requests are only accepted using the authentication methods that they support.
        /// </summary>
        /// <param name="name">The name of the authentication method to look for.</param>
        /// <returns>The matching method in this collection, or an exception if no such method exists.</returns>
        public DataAdapterAuthenticationMethod Require(string name)
        {
            // Lookup is an exact, case-sensitive name match, and the first method with that name
            // wins if names repeat.
            DataAdapterAuthenticationMethod method = Get(name);
            if (method != null)
            {
                return method;
            }

            // The detailed message is built in the invariant culture and attached as extra
            // information, while the headline message comes from localized resources with the name
            // formatted in.
            string message =  "The data source was created using an authentication method not supported in this version of Elteno." + Environment.NewLine + Environment.NewLine + "Authentication method name:" +
                              Environment.NewLine + string.Format("'" + name + "'");
            var information = new List<LocalizedKeyValuePair> { new LocalizedKeyValuePair(Resources.DataAdapterInternalError_InternalErrorLabel, Localization.FormatInvariant(message)) };

            throw new DataAdapterMethodException(DataAdapterMethodError.CreateKnownRuntimeError(
                    Localization.FormatInvariant(Resources.AuthenticationMethodNotSupportedMessage, name)
                    , information));
        }

        /// <summary>
        /// Returns the <see cref="DataAdapterAuthenticationMethod"/> with the given name in this collection, or null otherwise.
        /// </summary>
        /// <param name="name">The name of the authentication method to look for.</param>
        /// <returns>The matching method in this collection, or null if no such method exists.</returns>
        public DataAdapterAuthenticationMethod Get(string name)
        {
            // The lookup scans the collection in order, so it is linear in the number of methods.
            // A null name matches only a method whose Name is null.
            return this.FirstOrDefault(m => m.Name == name);
        }

        /// <inheritdoc />
        public IEnumerator<DataAdapterAuthenticationMethod> GetEnumerator()
        {
            return All.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator forwards to the generic one so both walk the same list.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
