/*
 * Holds an OAuth 2.0 authorization server's metadata document, bound from JSON through snake_case
 * names on the constructor parameters and properties, and also round-tripped through .NET
 * ISerializable under the same names as keys. Most members are plain read-only values, but four
 * list properties fall back to shared read-only defaults when the server left them null or empty.
 * Those four keep the raw server value in private fields, and both serialization paths read and
 * write the fields, so stored copies keep what the server sent while the defaults are applied
 * again on every read. AreTheSameServer compares two instances only by issuer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Elteno.Dxp.Services.OAuth2;

[Serializable]
[JsonObject(MemberSerialization.OptIn)]
internal class OAuth2AuthorizationServerMetadata : ISerializable
{
    /// <summary>
    /// Static and wrapped in ReadOnlyCollection, so every instance hands out the same list objects,
    /// and an Add or Remove through IList throws NotSupportedException instead of changing the
    /// fallback for all instances.
    /// </summary>
    internal static readonly IList<string> DefaultResponseModesSupported = new ReadOnlyCollection<string>(new[] {"query", "fragment"});
    internal static readonly IList<string> DefaultGrantTypesSupported = new ReadOnlyCollection<string>(new[] {"authorization_code", "implicit"});
    /// <summary>
    /// The token and revocation endpoint defaults hold the same single method but are separate
    /// lists, so either one can be changed alone.
    /// </summary>
    internal static readonly IList<string> DefaultTokenEndpointAuthMethodsSupported = new ReadOnlyCollection<string>(new[] { "client_secret_basic" });
    internal static readonly IList<string> DefaultRevocationEndpointAuthMethodsSupported = new ReadOnlyCollection<string>(new[] { "client_secret_basic" });

    /// <summary>
    /// Raw values as received, possibly null or empty; the matching properties substitute the
    /// defaults above, and serialization uses these fields so the substitution is never stored.
    /// </summary>
    private IList<string> responseModesSupported;
    private IList<string> grantTypesSupported;
    private IList<string> tokenEndpointAuthMethodsSupported;
    private IList<string> revocationEndpointAuthMethodsSupported;

    /// <summary>
    /// Each parameter carries the same JSON name as its property, which lets Json.NET bind the
    /// document through this constructor; a name absent from the document arrives as null.
    /// </summary>
    public OAuth2AuthorizationServerMetadata(
        [JsonProperty("issuer")]
        Uri issuer,
        [JsonProperty("authorization_endpoint")]
        Uri authorizationEndpoint,
        [JsonProperty("token_endpoint")]
        Uri tokenEndpoint,
        [JsonProperty("jwks_uri")]
        Uri jwksUri,
        [JsonProperty("registration_endpoint")]
        Uri registrationEndpoint,
        [JsonProperty("scopes_supported")]
        IList<string> scopesSupported,
        [JsonProperty("response_types_supported")]
        IList<string> responseTypesSupported,
        [JsonProperty("response_modes_supported")]
        IList<string> responseModesSupported,
        [JsonProperty("grant_types_supported")]
        IList<string> grantTypesSupported,
        [JsonProperty("token_endpoint_auth_methods_supported")]
        IList<string> tokenEndpointAuthMethodsSupported,
        [JsonProperty("token_endpoint_auth_signing_alg_values_supported")]
        IList<string> tokenEndpointAuthSigningAlgValuesSupported,
        [JsonProperty("service_documentation")]
        string serviceDocumentation,
        [JsonProperty("ui_locales_supported")]
        IList<string> uiLocalesSupported,
        [JsonProperty("op_policy_uri")]
        Uri opPolicyUri,
        [JsonProperty("op_tos_uri")]
        Uri opTosUri,
        [JsonProperty("revocation_endpoint")]
        Uri revocationEndpoint,
        [JsonProperty("revocation_endpoint_auth_methods_supported")]
        IList<string> revocationEndpointAuthMethodsSupported,
        [JsonProperty("revocation_endpoint_auth_signing_alg_values_supported")]
        IList<string> revocationEndpointAuthSigningAlgValuesSupported,
        [JsonProperty("introspection_endpoint")]
        Uri introspectionEndpoint,
        [JsonProperty("introspection_endpoint_auth_methods_supported")]
        IList<string> introspectionEndpointAuthMethodsSupported,
        [JsonProperty("introspection_endpoint_auth_signing_alg_values_supported")]
        IList<string> introspectionEndpointAuthSigningAlgValuesSupported,
        [JsonProperty("code_challenge_methods_supported")]
        IList<string> codeChallengeMethodsSupported)
    {
        Issuer = issuer;
        AuthorizationEndpoint = authorizationEndpoint;
        TokenEndpoint = tokenEndpoint;
        JwksUri = jwksUri;
        RegistrationEndpoint = registrationEndpoint;
        ScopesSupported = scopesSupported;
        ResponseTypesSupported = responseTypesSupported;
        // The four defaulted lists go straight into their fields, skipping the property setters,
        // so no copy is made here and the caller's list is held by reference, response modes
        // included.
        this.responseModesSupported = responseModesSupported;
        this.grantTypesSupported = grantTypesSupported;
        this.tokenEndpointAuthMethodsSupported = tokenEndpointAuthMethodsSupported;
        TokenEndpointAuthSigningAlgValuesSupported = tokenEndpointAuthSigningAlgValuesSupported;
        ServiceDocumentation = serviceDocumentation;
        UILocalesSupported = uiLocalesSupported;
        OpPolicyUri = opPolicyUri;
        OpTosUri = opTosUri;
        RevocationEndpoint = revocationEndpoint;
        this.revocationEndpointAuthMethodsSupported = revocationEndpointAuthMethodsSupported;
        RevocationEndpointAuthSigningAlgValuesSupported = revocationEndpointAuthSigningAlgValuesSupported;
        IntrospectionEndpoint = introspectionEndpoint;
        IntrospectionEndpointAuthMethodsSupported = introspectionEndpointAuthMethodsSupported;
        IntrospectionEndpointAuthSigningAlgValuesSupported = introspectionEndpointAuthSigningAlgValuesSupported;
        CodeChallengeMethodsSupported = codeChallengeMethodsSupported;
    }

    [JsonProperty("issuer")]
    internal Uri Issuer { get; private set; }

    [JsonProperty("authorization_endpoint")]
    internal Uri AuthorizationEndpoint { get; private set; }

    [JsonProperty("token_endpoint")]
    internal Uri TokenEndpoint { get; private set; }

    [JsonProperty("jwks_uri")]
    internal Uri JwksUri { get; private set; }

    [JsonProperty("registration_endpoint")]
    internal Uri RegistrationEndpoint { get; private set; }

    [JsonProperty("scopes_supported")]
    internal IList<string> ScopesSupported { get; private set; }

    [JsonProperty("response_types_supported")]
    internal IList<string> ResponseTypesSupported { get; private set; }

    [JsonProperty("response_modes_supported")]
    internal IList<string> ResponseModesSupported
    {
        get
        {
            // Example: a document with "response_modes_supported": [] or without that key leaves
            // the field empty or null, so this returns the default ["query", "fragment"]; a
            // non-empty list such as ["form_post"] is returned as is, with no defaults merged in.
            if (responseModesSupported is null || responseModesSupported.Count == 0)
            {
                return DefaultResponseModesSupported;
            }
            return responseModesSupported;
        }
        // Unlike the other three defaulted setters this one copies, so later changes to the source
        // list are not seen here; a null value makes the List constructor throw
        // ArgumentNullException.
        private set
        {
            // copy the collection so we are not prone to any reference chenges
            responseModesSupported = new List<string>(value);
        }
    }

    [JsonProperty("grant_types_supported")]
    internal IList<string> GrantTypesSupported
    {
        get
        {
            // Same fallback rule: null or empty yields the shared ["authorization_code",
            // "implicit"] list.
            if (grantTypesSupported is null || grantTypesSupported.Count == 0)
            {
                return DefaultGrantTypesSupported;
            }
            return grantTypesSupported;
        }
        // Stores the reference without copying; null is accepted and later read back as the
        // default.
        private set => grantTypesSupported = value;
    }

    [JsonProperty("token_endpoint_auth_methods_supported")]
    internal IList<string> TokenEndpointAuthMethodsSupported
    {
        get
        {
            // Null or empty yields the shared ["client_secret_basic"] list.
            if (tokenEndpointAuthMethodsSupported is null || tokenEndpointAuthMethodsSupported.Count == 0)
            {
                return DefaultTokenEndpointAuthMethodsSupported;
            }
            return tokenEndpointAuthMethodsSupported;
        }
        private set => tokenEndpointAuthMethodsSupported = value;
    }

    [JsonProperty("token_endpoint_auth_signing_alg_values_supported")]
    internal IList<string> TokenEndpointAuthSigningAlgValuesSupported { get; private set; }

    [JsonProperty("service_documentation")]
    internal string ServiceDocumentation { get; private set; }

    [JsonProperty("ui_locales_supported")]
    internal IList<string> UILocalesSupported { get; private set; }

    [JsonProperty("op_policy_uri")]
    internal Uri OpPolicyUri { get; private set; }

    [JsonProperty("op_tos_uri")]
    internal Uri OpTosUri { get; private set; }

    [JsonProperty("revocation_endpoint")]
    internal Uri RevocationEndpoint { get; private set; }

    [JsonProperty("revocation_endpoint_auth_methods_supported")]
    internal IList<string> RevocationEndpointAuthMethodsSupported
    {
        get
        {
            // Falls back to its own ["client_secret_basic"] list, a separate object from the token
            // endpoint default.
            if (revocationEndpointAuthMethodsSupported is null || revocationEndpointAuthMethodsSupported.Count == 0)
            {
                return DefaultRevocationEndpointAuthMethodsSupported;
            }
            return revocationEndpointAuthMethodsSupported;
        }
        private set => revocationEndpointAuthMethodsSupported = value;
    }

    [JsonProperty("revocation_endpoint_auth_signing_alg_values_supported")]
    internal IList<string> RevocationEndpointAuthSigningAlgValuesSupported { get; private set; }

    [JsonProperty("introspection_endpoint")]
    internal Uri IntrospectionEndpoint { get; private set; }

    /// <summary>
    /// Unlike the token and revocation counterparts, introspection auth methods have no default and
    /// can read as null.
    /// </summary>
    [JsonProperty("introspection_endpoint_auth_methods_supported")]
    internal IList<string> IntrospectionEndpointAuthMethodsSupported { get; private set; }

    [JsonProperty("introspection_endpoint_auth_signing_alg_values_supported")]
    internal IList<string> IntrospectionEndpointAuthSigningAlgValuesSupported { get; private set; }

    /// <summary>
    /// No fallback either: a server that omits code challenge methods leaves this null.
    /// </summary>
    [JsonProperty("code_challenge_methods_supported")]
    internal IList<string> CodeChallengeMethodsSupported { get; private set; }

    /// <summary>
    /// Restores an instance from ISerializable data; the keys must match those written in
    /// GetObjectData one for one, since GetValue throws SerializationException for a name that is
    /// missing.
    /// </summary>
    private OAuth2AuthorizationServerMetadata(SerializationInfo info, StreamingContext context)
    {
        Issuer = (Uri)info.GetValue("issuer", typeof(Uri));
        AuthorizationEndpoint = (Uri)info.GetValue("authorization_endpoint", typeof(Uri));
        TokenEndpoint = (Uri)info.GetValue("token_endpoint", typeof(Uri));
        JwksUri = (Uri)info.GetValue("jwks_uri", typeof(Uri));
        RegistrationEndpoint = (Uri)info.GetValue("registration_endpoint", typeof(Uri));
        ScopesSupported = (IList<string>)info.GetValue("scopes_supported", typeof(IList<string>));
        ResponseTypesSupported = (IList<string>)info.GetValue("response_types_supported", typeof(IList<string>));
        // The defaulted lists are read into the raw fields, so a stored null stays null and the
        // getters supply the default again after restore.
        responseModesSupported = (IList<string>)info.GetValue("response_modes_supported", typeof(IList<string>));
        grantTypesSupported = (IList<string>)info.GetValue("grant_types_supported", typeof(IList<string>));
        tokenEndpointAuthMethodsSupported = (IList<string>)info.GetValue("token_endpoint_auth_methods_supported", typeof(IList<string>));
        TokenEndpointAuthSigningAlgValuesSupported = (IList<string>)info.GetValue("token_endpoint_auth_signing_alg_values_supported", typeof(IList<string>));
        ServiceDocumentation = (string)info.GetValue("service_documentation", typeof(string));
        UILocalesSupported = (IList<string>)info.GetValue("ui_locales_supported", typeof(IList<string>));
        OpPolicyUri = (Uri)info.GetValue("op_policy_uri", typeof(Uri));
        OpTosUri = (Uri)info.GetValue("op_tos_uri", typeof(Uri));
        RevocationEndpoint = (Uri)info.GetValue("revocation_endpoint", typeof(Uri));
        revocationEndpointAuthMethodsSupported = (IList<string>)info.GetValue("revocation_endpoint_auth_methods_supported", typeof(IList<string>));
        RevocationEndpointAuthSigningAlgValuesSupported = (IList<string>)info.GetValue("revocation_endpoint_auth_signing_alg_values_supported", typeof(IList<string>));
        IntrospectionEndpoint = (Uri)info.GetValue("introspection_endpoint", typeof(Uri));
        IntrospectionEndpointAuthMethodsSupported = (IList<string>)info.GetValue("introspection_endpoint_auth_methods_supported", typeof(IList<string>));
        IntrospectionEndpointAuthSigningAlgValuesSupported = (IList<string>)info.GetValue("introspection_endpoint_auth_signing_alg_values_supported", typeof(IList<string>));
        CodeChallengeMethodsSupported = (IList<string>)info.GetValue("code_challenge_methods_supported", typeof(IList<string>));
    }

    /// <summary>
    /// Writes all 22 members under their JSON names; a new member has to be added here, in the
    /// serialization constructor and in the JSON constructor, or one of the paths drops it.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("issuer", Issuer, typeof(Uri));
        info.AddValue("authorization_endpoint", AuthorizationEndpoint, typeof(Uri));
        info.AddValue("token_endpoint", TokenEndpoint, typeof(Uri));
        info.AddValue("jwks_uri", JwksUri, typeof(Uri));
        info.AddValue("registration_endpoint", RegistrationEndpoint, typeof(Uri));
        info.AddValue("scopes_supported", ScopesSupported, typeof(IList<string>));
        info.AddValue("response_types_supported", ResponseTypesSupported, typeof(IList<string>));
        // Writes the raw field rather than the property, so the default lists are not written into
        // the stored data.
        info.AddValue("response_modes_supported", responseModesSupported, typeof(IList<string>));
        info.AddValue("grant_types_supported", grantTypesSupported, typeof(IList<string>));
        info.AddValue("token_endpoint_auth_methods_supported", tokenEndpointAuthMethodsSupported, typeof(IList<string>));
        info.AddValue("token_endpoint_auth_signing_alg_values_supported", TokenEndpointAuthSigningAlgValuesSupported, typeof(IList<string>));
        info.AddValue("service_documentation", ServiceDocumentation, typeof(string));
        info.AddValue("ui_locales_supported", UILocalesSupported, typeof(IList<string>));
        info.AddValue("op_policy_uri", OpPolicyUri, typeof(Uri));
        info.AddValue("op_tos_uri", OpTosUri, typeof(Uri));
        info.AddValue("revocation_endpoint", RevocationEndpoint, typeof(Uri));
        info.AddValue("revocation_endpoint_auth_methods_supported", revocationEndpointAuthMethodsSupported, typeof(IList<string>));
        info.AddValue("revocation_endpoint_auth_signing_alg_values_supported", RevocationEndpointAuthSigningAlgValuesSupported, typeof(IList<string>));
        info.AddValue("introspection_endpoint", IntrospectionEndpoint, typeof(Uri));
        info.AddValue("introspection_endpoint_auth_methods_supported", IntrospectionEndpointAuthMethodsSupported, typeof(IList<string>));
        info.AddValue("introspection_endpoint_auth_signing_alg_values_supported", IntrospectionEndpointAuthSigningAlgValuesSupported, typeof(IList<string>));
        info.AddValue("code_challenge_methods_supported", CodeChallengeMethodsSupported, typeof(IList<string>));
    }

    public bool AreTheSameServer(OAuth2AuthorizationServerMetadata other)
    {
        // Two instances match only when both issuers are non-null and equal; Uri's == compares
        // values, not references, so two Uri objects parsed from the same issuer string match,
        // while two instances with null issuers never do.
        return other != null && other.Issuer != null && Issuer != null && Issuer == other.Issuer;
    }
}
