/*
 * Models one authentication method as an immutable value identified by its persistent name, with a
 * private kind (basic, none, Windows or token) that drives both the default display name and
 * dispatch. The internal factories fix the credential flags per kind: basic allows embedding and
 * profiles, none allows neither, Windows allows only profiles, and token allows profiles only when
 * the caller asks. Handle runs the delegate that matches the kind. Equality and hashing use Name
 * alone. ToJsonBundle and FromJsonBundle carry the kind, name, display name and both flags.
 */
using System;
using System.ComponentModel;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Representation of the <see cref="DataAdapterAuthenticationMethods.All"/> authentication methods. See
    /// <see cref="DataAdapterAuthenticationMethods"/> for further details.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public sealed class DataAdapterAuthenticationMethod
    {
        /// <summary>
        /// The member names are what ToJsonBundle writes and FromJsonBundle parses back, so
        /// renaming a member stops stored bundles that use the old name from loading.
        /// </summary>
        private enum MethodType
        {
            Basic,
            None,
            Windows,
            Token
        }

        private readonly MethodType methodType;
        /// <summary>
        /// Invoked on every DisplayName read rather than once at construction.
        /// </summary>
        private readonly Func<string> displayName;

        private DataAdapterAuthenticationMethod(
            MethodType methodType,
            string name,
            Func<string> displayName,
            bool supportsEmbeddingCredentials,
            bool supportsCredentialProfiles)
        {
            this.methodType = methodType;
            Name = name;
            // The fallback binds to the generic Handle with string results and follows its none,
            // basic, windows, token argument order. A token method built with a null delegate
            // constructs fine but throws InvalidOperationException on the first DisplayName read.
            this.displayName = displayName ?? (() => Handle(
                    () => Resources.NoAuthentication,
                    () => Resources.BasicAuthentication,
                    () => Resources.WindowsAuthentication,
                    () => throw new InvalidOperationException("A display name must be provided for token authentication.")));
            SupportsEmbeddingCredentials = supportsEmbeddingCredentials;
            SupportsCredentialProfiles = supportsCredentialProfiles;
        }

        /// <summary>
        /// Gets a human readable name of the authentication method. If no display name function was supplied, None, Basic and Windows
        /// return a localized default name.
        /// </summary>
        public string DisplayName => displayName();

        /// <summary>
        /// Gets the persistent name of the authentication method.
        /// </summary>
        public string Name { get; }

        internal bool SupportsEmbeddingCredentials { get; }

        internal bool SupportsCredentialProfiles { get; }

        /// <inheritdoc />
        public static bool operator ==(DataAdapterAuthenticationMethod method1, DataAdapterAuthenticationMethod method2)
        {
            if (method1 is null)
            {
                return method2 is null;
            }
            return method1.Equals(method2);
        }

        /// <inheritdoc />
        public static bool operator !=(DataAdapterAuthenticationMethod method1, DataAdapterAuthenticationMethod method2)
        {
            return !(method1 == method2);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Only Name is compared, using ordinal string equality to match the ordinal hash. Two
        /// methods with the same name but different kinds or flags are therefore equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as DataAdapterAuthenticationMethod;
            return !(other is null) && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCodeOrdinal();
        }

        /// <summary>
        /// Wraps each Action in a Func returning null so that the switch in the generic overload is
        /// the single dispatch point. A null action for the current kind does nothing.
        /// </summary>
        internal void Handle(Action none, Action basic, Action windows, Action token)
        {
            Handle<object>(
                () =>
                {
                    none?.Invoke();
                    return null;
                },
                () =>
                {
                    basic?.Invoke();
                    return null;
                },
                () =>
                {
                    windows?.Invoke();
                    return null;
                },
                () =>
                {
                    token?.Invoke();
                    return null;
                });
        }

        /// <summary>
        /// The parameter order differs from the enum's declaration order. A null delegate for the
        /// current kind yields default(T); for example, a Token method with a null token delegate
        /// gives null for T = string.
        /// </summary>
        internal T Handle<T>(Func<T> none, Func<T> basic, Func<T> windows, Func<T> token)
        {
            switch (methodType)
            {
                case MethodType.None:
                    return none != null ? none() : default(T);
                case MethodType.Basic:
                    return basic != null ? basic() : default(T);
                case MethodType.Windows:
                    return windows != null ? windows() : default(T);
                case MethodType.Token:
                    return token != null ? token() : default(T);
                default:
                    throw new EnumNotImplementedException<MethodType>(methodType);
            }
        }

        internal static DataAdapterAuthenticationMethod Basic(string name, Func<string> displayName)
        {
            return new DataAdapterAuthenticationMethod(MethodType.Basic, name, displayName, true, true);
        }

        internal static DataAdapterAuthenticationMethod None(string name, Func<string> displayName)
        {
            return new DataAdapterAuthenticationMethod(MethodType.None, name, displayName, false, false);
        }

        internal static DataAdapterAuthenticationMethod Windows(string name, Func<string> displayName)
        {
            return new DataAdapterAuthenticationMethod(MethodType.Windows, name, displayName, false, true);
        }

        internal static DataAdapterAuthenticationMethod Token(string name, Func<string> displayName, bool supportsCredentialProfiles)
        {
            return new DataAdapterAuthenticationMethod(MethodType.Token, name, displayName, false,
                supportsCredentialProfiles);
        }

        internal Elteno.Dxp.Json.JsonBundle ToJsonBundle()
        {
            // Reading DisplayName here runs the delegate, so serializing a token method that has
            // no display delegate throws.
            return new Elteno.Dxp.Json.JsonBundle()
            {
                ["methodType"] = methodType.ToString(),
                ["Name"] = Name,
                ["DisplayName"] = DisplayName,
                ["SupportsEmbeddingCredentials"] = SupportsEmbeddingCredentials,
                ["SupportsCredentialProfiles"] = SupportsCredentialProfiles,
            };
        }

        internal static DataAdapterAuthenticationMethod FromJsonBundle(Elteno.Dxp.Json.JsonBundle bundle)
        {
            // Enum.Parse is case-sensitive here and throws if the stored kind is missing or is not
            // a MethodType name.
            var methodType = bundle.GetString("methodType");
            var name = bundle.GetString(nameof(Name));
            var displayName = bundle.GetString(nameof(DisplayName));
            // Missing flags read as false, so a bundle that lacks them does not get the values the
            // kind's factory would set.
            var supportsEmbeddingCredentials = bundle.GetBool(nameof(SupportsEmbeddingCredentials), false);
            var supportsCredentialProfiles = bundle.GetBool(nameof(SupportsCredentialProfiles), false);
            // The display name is captured as a fixed string, so the restored method always
            // returns the text that was serialized and never uses the localized fallback.
            return new DataAdapterAuthenticationMethod(
                (MethodType) Enum.Parse(typeof(MethodType), methodType),
                name,
                () => displayName,
                supportsEmbeddingCredentials,
                supportsCredentialProfiles);
        }
    }
}
