/*
 * Identifies a token in one of two shapes: a named profile, or a tuple of protocol, issuer, scope
 * and resource. Handle calls one delegate per shape and throws when neither shape is complete.
 * Matches, Equals, GetHashCode and ToString are all built on Handle. Equals and GetHashCode
 * compare exactly, while Matches lets a tuple key whose scope and resource include another's match
 * that other key.
 */
using System;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using LocalizedStrings = Elteno.Dxp.Data.Access.Properties.Resources;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal sealed class AdapterTokenKey
    {
        private static readonly ILog Logger = LogManager.GetLogger("AdapterTokenKey");

        /// <summary>
        /// The tuple fields are validated only when profileName is null. A profile key keeps them
        /// all null, so ProfileName alone decides the shape.
        /// </summary>
        private AdapterTokenKey(
            string profileName,
            string protocol, Uri issuer, OAuth2Scope scope,
            OAuth2Resource resource)
        {
            if (profileName == null)
            {
                Robustness.ValidateArgumentNotNullOrEmptyString("protocol", protocol);
                Robustness.ValidateArgumentNotNull("issuer", issuer);
                Robustness.ValidateArgumentNotNull("scope", scope);
                Robustness.ValidateArgumentNotNull("resource", resource);
            }

            this.ProfileName = profileName;
            this.Protocol = protocol;
            this.Scope = scope;
            this.Issuer = issuer;
            this.Resource = resource;
        }

        public string ProfileName { get; }

        public bool IsProfile => this.ProfileName != null;

        public string Protocol { get; }

        public OAuth2Scope Scope { get; }

        public Uri Issuer { get; }

        public OAuth2Resource Resource { get; }

        public static AdapterTokenKey CreateProfileKey(string profileName)
        {
            // Only profileName is checked, because the tuple fields stay null for a profile key.
            Robustness.ValidateArgumentNotNull("profileName", profileName);
            return new AdapterTokenKey(profileName, null, null, null, null);
        }

        public static AdapterTokenKey Create(string protocol, Uri issuer, OAuth2Scope scope, OAuth2Resource resource)
        {
            return new AdapterTokenKey(null, protocol, issuer, scope, resource);
        }

        /// <summary>
        /// Action form of Handle. It forwards to the generic overload with object results, so an
        /// invalid key throws the same exception here.
        /// </summary>
        public void Handle(Action<string> profile, Action<string, Uri, OAuth2Scope, OAuth2Resource> protocolIssuerScope)
        {
            this.Handle<object>(
                name =>
                    {
                        profile(name);
                        return null;
                    },
                (protocol, issuer, scope, resource) =>
                    {
                        protocolIssuerScope(protocol, issuer, scope, resource);
                        return null;
                    });
        }

        public T Handle<T>(Func<string, T> profile, Func<string, Uri, OAuth2Scope, OAuth2Resource, T> protocolIssuerScope)
        {
            // The profile shape wins whenever a name is set, whatever the other fields hold.
            if (this.ProfileName != null)
            {
                return profile(this.ProfileName);
            }

            // All four fields must be set for the tuple shape. Otherwise the key is logged and an
            // exception is thrown.
            if (this.Protocol != null && this.Issuer != null && this.Scope != null && this.Resource != null)
            {
                return protocolIssuerScope(this.Protocol, this.Issuer, this.Scope, this.Resource);
            }

            Logger.DebugFormat(
                "Invalid adapter token key. ProfileName='{0}', Protocol='{1}', Issuer='{2}', Scope='{3}'",
                this.ProfileName,
                this.Protocol,
                this.Issuer,
                this.Scope);
            throw new InvalidOperationException("Invalid adapter token key.");
        }

        /// <summary>
        /// Direction matters: x.Matches(y) asks whether x covers y. A profile key matches only a
        /// key with the same name, so never a tuple key. A tuple key never matches a profile key;
        /// it needs an equal protocol and issuer, and its scope and resource must include the
        /// other's. Example: if scope A includes scope B, a key with A matches a key with B and the
        /// same other fields. The reverse holds only if B also includes A.
        /// </summary>
        public bool Matches(AdapterTokenKey other)
        {
            return this.Handle(
                name => name == other.ProfileName,
                (protocol, issuer, scope, resource) =>
                    {
                        return other.Handle(
                            _ => false,
                            (otherProtocol, otherIssuer, otherScope, otherResource) =>
                                {
                                    Logger.Debug("Checking if the keys match...");
                                    if (protocol != otherProtocol)
                                    {
                                        Logger.DebugFormat("Not a match! The protocol differs (protocol: '{0}', other protocol: '{1}').", protocol, otherProtocol);
                                        return false;
                                    }

                                    // Uses the Uri equality operator, which compares values rather
                                    // than references.
                                    if (issuer != otherIssuer)
                                    {
                                        Logger.DebugFormat("Not a match! The issuer differs (issuer: '{0}', other issuer: '{1}').", issuer.OriginalString, otherIssuer.OriginalString);
                                        return false;
                                    }

                                    if (!scope.Includes(otherScope))
                                    {
                                        return false;
                                    }

                                    return resource.Includes(otherResource);
                                });
                    });
        }

        public override bool Equals(object obj)
        {
            var other = obj as AdapterTokenKey;
            // Unlike Matches, every field must be equal, so the result is the same in both
            // directions for valid keys.
            return other != null && this.Handle(
                       name => name == other.ProfileName,
                       (protocol, issuer, scope, resource) =>
                           {
                               return other.Handle(
                                   _ => false,
                                   (otherProtocol, otherIssuer, otherScope, otherResource) => protocol == otherProtocol && issuer == otherIssuer && scope.Equals(otherScope) && resource.Equals(otherResource));
                           });
        }

        public override int GetHashCode()
        {
            // Hashes the same fields that Equals compares, so equal keys get equal hashes. The
            // hash starts at 23, and each field is then added as hash * 37 plus that field's hash.
            return this.Handle(
                name => name.GetHashCode(),
                (protocol, issuer, scope, resource) =>
                    {
                        var hash = 23;

                        hash = (hash * 37) + protocol.GetHashCode();
                        hash = (hash * 37) + issuer.GetHashCode();
                        hash = (hash * 37) + scope.GetHashCode();
                        hash = (hash * 37) + resource.GetHashCode();

                        return hash;
                    });
        }

        public override string ToString()
        {
            return this.Handle(
                name => "profile='" + name + "'",
                (protocol, issuer, scope, resource) => string.Format("protocol='{0}', issuer='{1}', scope='{2}', resource='{3}'", protocol, issuer.OriginalString, scope, resource));
        }
    }
}
