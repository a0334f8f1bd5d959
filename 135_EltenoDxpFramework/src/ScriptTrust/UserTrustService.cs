/*
 * Client for the server's code-trust REST API: it queries, adds and revokes trust for
 * certificates, users and code entities, fetches CA certificates as JWK sets, maps certificates to
 * their signers and sends manifests to be signed. Every call goes through the six-argument
 * PerformHttpCall. That method serializes the payload by content type, runs the request through
 * EltenoHttpClient as the current principal, and decodes the reply as JSON or plain text unless a
 * stream handler takes the body. Any failure leaves it as a UserTrustException, which carries the
 * server's parsed error when the server sent one. The nested classes are the Json.NET request and
 * response shapes for these endpoints.
 */
namespace Elteno.Dxp.Framework.ScriptTrust;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Utilities;
using Newtonsoft.Json;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

internal class UserTrustService {
    /// <summary>
    /// /elteno/rest/codetrust
    /// </summary>
    private const string BaseUri = "/elteno/rest/codetrust";

    private const string DefaultContentType = "application/json;charset=UTF-8";

    private const string DefaultAcceptHeader = "application/json, text/plain, */*";

    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(UserTrustService));
    /// <summary>
    /// One Json.NET serializer with default settings, shared by request bodies, success replies and
    /// error bodies.
    /// </summary>
    private static readonly JsonSerializer Serializer = new();
    private static readonly Uri UsersForCertsUri = new("/elteno/rest/codetrust/v1/users/certs", UriKind.Relative);
    private static readonly Uri AllCaCertsUri = new("/elteno/rest/codetrust/v1/certs/cacerts", UriKind.Relative);

    private static readonly Uri SelfCaCertsUri =
        new("/elteno/rest/codetrust/v1/certs/cacerts/self", UriKind.Relative);

    private static readonly Uri QueryTrustedUriV3 = new("/elteno/rest/codetrust/v3/query/trusted", UriKind.Relative);
    private static readonly Uri TrustedEntitiesUriV3 = new("/elteno/rest/codetrust/v3/users/me/add", UriKind.Relative);
    private static readonly Uri RevokeTrustedUriV3 = new("/elteno/rest/codetrust/v3/users/me/revoke", UriKind.Relative);
    private static readonly Uri SignUri = new("/elteno/rest/codetrust/v1/sign", UriKind.Relative);

    internal UserTrustService() {
    }

    /// <summary>
    /// The server wraps the list in a data envelope, and only its Data is returned.
    /// </summary>
    internal IList<UsersForCertsResponse> GetUsersForCerts(IList<CertificateIdentifier> certificateIdentifiers) =>
        PerformHttpCall<DataEnvelope<IList<UsersForCertsResponse>>, IList<CertificateIdentifier>>(
            UsersForCertsUri, RequestMethod.Post, certificateIdentifiers).Data;

    /// <summary>
    /// GET with no payload. No body is written, because only POST sets one.
    /// </summary>
    internal JwkSet GetAllTrustedCaCerts() =>
        PerformHttpCall<JwkSet, object>(AllCaCertsUri, RequestMethod.Get, null);

    internal JwkSet GetEltenoServerCaCerts() =>
        PerformHttpCall<JwkSet, object>(SelfCaCertsUri, RequestMethod.Get, null);

    internal TrustedIdentifiers Query(Identifiers identifiers) => PerformHttpCall<DataEnvelope<TrustedIdentifiers>, Identifiers>(
        QueryTrustedUriV3, RequestMethod.Post, identifiers).Data;

    /// <summary>
    /// The reply body goes to a handler that does nothing with it, so it is ignored and the call
    /// returns default.
    /// </summary>
    internal void Add(Entities entities) =>
        PerformHttpCall<object, Entities>(
            TrustedEntitiesUriV3, RequestMethod.Post, entities, DefaultContentType, DefaultAcceptHeader,
            VoidResponseStreamHandler);

    internal void Revoke(Identifiers identifiers) =>
        PerformHttpCall<object, Identifiers>(
            RevokeTrustedUriV3, RequestMethod.Post, identifiers, DefaultContentType, DefaultAcceptHeader,
            VoidResponseStreamHandler);

    /// <summary>
    /// Sends the manifest as text/plain. The lambda copies the binary reply into the buffer instead
    /// of letting PerformHttpCall decode it, and the stream comes back rewound.
    /// </summary>
    internal ChunkedMemoryStream Sign(string manifest) {
        ChunkedMemoryStream manifestSignature = new();
        PerformHttpCall<object, string>(
            SignUri, RequestMethod.Post, manifest, "text/plain", "application/octet-stream",
            (headers, response) => {
                if (headers == null) {
                    throw new ArgumentNullException(nameof(headers));
                }

                response.CopyTo(manifestSignature);
            });

        // CopyTo leaves the position at the end; rewinding lets the caller read the signature from
        // its first byte.
        manifestSignature.Position = 0;
        return manifestSignature;
    }

    /// <summary>
    /// Passing this handler makes PerformHttpCall skip content-type decoding and return default.
    /// </summary>
    private static void VoidResponseStreamHandler(EltenoHeaderCollection headers, Stream response) {
    }

    /// <summary>
    /// Shorthand for a JSON request and a JSON reply with no stream handler.
    /// </summary>
    private T PerformHttpCall<T, TK>(Uri uri, RequestMethod method, TK payload) =>
        PerformHttpCall<T, TK>(uri, method, payload, DefaultContentType, DefaultAcceptHeader, null);

    private T PerformHttpCall<T, TK>(
        Uri uri, RequestMethod method, TK payload, string contentType, string acceptHeader,
        Action<EltenoHeaderCollection, Stream>? responseStreamHandler) {
        Log.DebugFormat("{0} {1}", method, uri);

        try {
            // Retries may repeat a request only for GET, so a POST that adds, revokes or signs is
            // not sent twice by a retry.
            return EltenoHttpClient.ExecuteRequestOnAnyEltenoServerWithRetry(
                uri,
                EltenoPrincipal.CurrentNotNull,
                new RetryOptions {
                    AllowRetryToCauseDuplicateRequests = method == RequestMethod.Get
                },
                new RequestOptions {
                    Method = method
                },
                r => {
                    r.Accept = acceptHeader;

                    // Only POST gets a body and a Content-Type, so any payload given with GET is
                    // ignored.
                    if (method == RequestMethod.Post) {
                        r.ContentType = contentType;
                        r.SetBody(writer => {
                            // JSON content types serialize the payload with the shared serializer.
                            // text/plain writes it through TextWriter.Write, which sends the Sign
                            // manifest string as it is. Any other type throws UserTrustException.
                            if (contentType.ContainsOrdinal("application/json")) {
                                using JsonTextWriter jsonWriter = new(writer);
                                Serializer.Serialize(jsonWriter, payload!);
                            } else if (contentType.ContainsOrdinal("text/plain")) {
                                writer.Write(payload);
                            } else {
                                throw new UserTrustException($"Unsupported content type: {contentType}");
                            }
                        }, null);
                    }
                },
                response => {
                    using Stream? body = response.GetBodyAsStream();
                    // A reply without a body yields default(T), which is null for reference types.
                    if (body == null) {
                        return default(T)!;
                    }

                    // When a handler is given, it consumes the body and the typed result is
                    // default(T). The using above disposes the body afterwards.
                    if (responseStreamHandler != null) {
                        responseStreamHandler(response.Headers, body);
                        return default(T)!;
                    }

                    using StreamReader stream = new(body);
                    string? contentResponseType = response.ContentType;
                    // Without a Content-Type the body is not read, and default(T) is returned.
                    if (string.IsNullOrWhiteSpace(contentResponseType)) {
                        return default(T)!;
                    }

                    if (contentResponseType.ContainsOrdinal("application/json")) {
                        using JsonTextReader reader = new(stream);
                        return Serializer.Deserialize<T>(reader)!;
                    }

                    if (contentResponseType.ContainsOrdinal("text/plain")) {
                        // Plain text is converted with Convert.ChangeType, so T must be string or
                        // a type that can be converted from one; for example "42" becomes 42 when
                        // T is int.
                        return (T)Convert.ChangeType(stream.ReadToEnd(), typeof(T));
                    }

                    throw new UserTrustException(
                        $"Unsupported Content-Type header: {contentResponseType}");
                });
        } catch (EltenoHttpClientException e) {
            // HTTP client failures land here, and the body sets the message. An empty body gives
            // "Empty response"; JSON with an error object gives the server's description plus the
            // parsed ErrorResponse; anything else gives the raw body text.
            string responseBody = e.ResponseBody!;
            if (string.IsNullOrEmpty(responseBody)) {
                Log.Warn($"Empty response for {method} {uri}", e);
                throw new UserTrustException("Empty response", e);
            }

            string? contentResponseType = e.GetResponseHeaderValue(HttpResponseHeader.ContentType);
            if (!string.IsNullOrWhiteSpace(contentResponseType) &&
                contentResponseType.ContainsOrdinal("application/json")) {
                using StringReader stream = new(responseBody);
                using JsonTextReader reader = new(stream);
                ErrorResponse apiError = Serializer.Deserialize<ErrorResponse>(reader)!;
                // A JSON body with no error field falls through to the raw-body case below.
                if (apiError?.Error != null) {
                    Log.Warn($"Error response for {method} {uri}: {apiError}", e);
                    throw new UserTrustException(apiError, e);
                }
            }

            Log.Warn($"Error response for {method} {uri}: {responseBody}", e);
            throw new UserTrustException(responseBody, e);
        } catch (JsonSerializationException e) {
            // Malformed JSON in a reply is reported as a deserialization failure.
            throw new UserTrustException("Failed to deserialize response", e);
        } catch (UserTrustException) {
            // Exceptions that are already UserTrustException, such as the unsupported content-type
            // errors thrown above, pass through unchanged and are not wrapped again by the general
            // catch below.
            throw;
        } catch (Exception e) {
            throw new UserTrustException("Unhandled exception", e);
        }
    }

     /// <summary>
     /// Result of Query: for each kind of identifier, the entries the server returns along with
     /// their trust state.
     /// </summary>
     internal class TrustedIdentifiers {
        [JsonProperty("trustedCodeEntities")]
        internal List<TrustedCodeEntity> TrustedCodeEntities { get; set; }

        [JsonProperty("trustedCertificates")]
        internal List<TrustedCertificateIdentifier> TrustedCertificates { get; set; }

        [JsonProperty("trustedUsers")]
        internal List<TrustedUserIdentifier> TrustedUsers { get; set; }
    }

    internal class TrustedCodeEntity : TrustedEntity {
        [JsonProperty("id")]
        internal CodeEntityIdentifier Id { get; set; }
    }

    internal class TrustedCertificateIdentifier : TrustedEntity {
        [JsonProperty("id")]
        internal CertificateIdentifier Id { get; set; }
    }

    /// <summary>
    /// Users come back under the userIdentifier key, unlike the id key used by the other trusted
    /// kinds.
    /// </summary>
    internal class TrustedUserIdentifier : TrustedEntity {
        [JsonProperty("userIdentifier")]
        internal UserIdentifier Id { get; set; }
    }

    internal class CodeEntityIdentifier {
        [JsonProperty("hash")]
        internal string Hash { get; set; }

        [JsonProperty("type")]
        internal string Type { get; set; }
    }

    /// <summary>
    /// Full code entity sent with Add. Its id is the hash-and-type identifier that Query and Revoke
    /// use.
    /// </summary>
    internal class CodeEntity {
        [JsonProperty("id")]
        internal CodeEntityIdentifier Identifier { get; set; }

        [JsonProperty("metadata")]
        internal IDictionary<string, string> Metadata { get; set; }

        [JsonProperty("signatureStatus")]
        internal string SignatureStatus { get; set; }
    }

    internal class TrustedHashIdentifier : TrustedEntity {
        [JsonProperty("hash")]
        internal string Hash { get; set; }

        [JsonProperty("type")]
        internal string Type { get; set; }
    }

    /// <summary>
    /// Identifies a certificate by issuer, serial number and role. Equality and hashing use the
    /// stored serial field, so an identifier can serve as a set or dictionary key.
    /// </summary>
    internal class CertificateIdentifier {
        [JsonProperty("issuer")]
        internal string CertificateIssuer { get; set; }

        /// <summary>
        /// Json.NET reads and writes this field directly, so a serial number deserialized from JSON
        /// keeps its original form and does not pass through the setter below.
        /// </summary>
        [JsonProperty("serialNumber")]
        private string certificateSerialNumber;

        // role is a string because unknown roles should be handled but left unparsed
        [JsonProperty("role")] 
        internal string Role { get; set; }

        internal string CertificateSerialNumber {
            get => certificateSerialNumber;
            // Normalizes to lowercase without leading zeros: "00AB1F" becomes "ab1f", an all-zero
            // serial such as "000" becomes empty, and null stays null.
            set {
                if (!string.IsNullOrWhiteSpace(value) &&
                    value.StartsWith("0", StringComparison.OrdinalIgnoreCase)) {
                    value = value.TrimStart('0');
                }

                certificateSerialNumber = value?.ToLowerInvariant();
            }
        }

        public override bool Equals(object obj) {
            if (obj is not CertificateIdentifier other) {
                return false;
            }

            // Ordinal string comparisons. Role is compared as raw text, so unknown roles still
            // match only exactly.
            return certificateSerialNumber == other.certificateSerialNumber
                   && CertificateIssuer == other.CertificateIssuer
                   && Role == other.Role;
        }

        public override int GetHashCode() {
            // Hashes the same three fields that Equals compares, so equal identifiers hash alike;
            // a null field adds zero.
            return 397 * (CertificateIssuer == null ? 0 : CertificateIssuer.GetHashCodeOrdinal())
                   + 137 * (certificateSerialNumber == null ? 0 : certificateSerialNumber.GetHashCodeOrdinal())
                   + (Role == null ? 0 : Role.GetHashCode());
        }
    }

    internal class UserIdentifier {
        [JsonProperty("guid")]
        internal Guid Guid { get; set; }

        // role is a string because unknown roles should be handled but left unparsed
        [JsonProperty("role")]
        internal string Role { get; set; }

        public override bool Equals(object obj) {
            if (obj is not UserIdentifier other) {
                return false;
            }

            return Guid == other.Guid && Role == other.Role;
        }

        public override int GetHashCode() {
            // Hashes the two fields that Equals compares; a null Role adds zero.
            return 397 * Guid.GetHashCode() + (Role == null ? 0 : Role.GetHashCode());
        }
    }

    /// <summary>
    /// Certificate sent with Add, with its identifier and its DER bytes as base64.
    /// </summary>
    internal class Certificate {
        [JsonProperty("id")]
        internal CertificateIdentifier Identifier { get; set; }

        [JsonProperty("base64DerEncodedCertificate")]
        internal string Base64DerEncodedCertificate { get; set; }
    }

    internal class User {
        [JsonProperty("id")]
        internal UserIdentifier Identifier { get; set; }
    }

    /// <summary>
    /// One entry of GetUsersForCerts: the certificate asked about, the principal that signed with
    /// it, and the PrincipalDeleted flag.
    /// </summary>
    internal class UsersForCertsResponse {
        [JsonProperty("certificateIdentifier")]
        internal CertificateIdentifier CertificateIdentifier { get; set; }

        [JsonProperty("signerPrincipal")]
        internal TrustPrincipal Principal { get; set; }

        [JsonProperty("signerPrincipalDelete")]
        internal bool PrincipalDeleted { get; set; }
    }

    internal class TrustPrincipal {
        [JsonProperty("id")]
        internal string Id { get; set; }

        [JsonProperty("compositeName")]
        internal string CompositeName { get; set; }

        [JsonProperty("displayName")]
        internal string DisplayName { get; set; }

        [JsonProperty("isGroup")]
        internal bool IsGroup { get; set; }

        [JsonProperty("isMe")]
        internal bool IsMe { get; set; }

        [JsonProperty("email")]
        internal string Email { get; set; }
    }

    /// <summary>
    /// CA certificate set returned by the cacerts endpoints, in JSON Web Key Set form.
    /// </summary>
    internal class JwkSet {
        [JsonProperty("keys")] 
        internal List<Jwk> Keys { get; set; }
    }

    internal class Jwk {
        [JsonProperty("kty")]
        internal string KeyType { get; set; }

        [JsonProperty("x5t#S256")]
        internal string X509CertificateSha256Thumbprint { get; set; }

        [JsonProperty("e")]
        internal string E { get; set; }

        [JsonProperty("use")]
        internal string PublicKeyUse { get; set; }

        [JsonProperty("kid")]
        internal string KeyId { get; set; }

        /// <summary>
        /// Chain of one or more PKIX certificates. Contains exactly 1 certificate if it is a leaf CA certificate entry
        /// </summary>
        [JsonProperty("x5c")]
        internal List<string> X5C { get; set; }

        [JsonProperty("n")]
        internal string N { get; set; }
    }

    /// <summary>
    /// Payload of Add. A list left null is written as JSON null under Json.NET's default settings.
    /// </summary>
    internal class Entities {
        [JsonProperty("certificates")]
        internal List<Certificate> Certificates { get; set; }

        [JsonProperty("users")]
        internal List<User> Users { get; set; }

        [JsonProperty("codeEntities")]
        internal List<CodeEntity> CodeEntities { get; set; }
    }

    /// <summary>
    /// Payload of Query and Revoke, naming entities by identifier only.
    /// </summary>
    internal class Identifiers {
        [JsonProperty("certificates")]
        internal List<CertificateIdentifier> Certificates { get; set; }

        [JsonProperty("users")]
        internal List<UserIdentifier> Users { get; set; }

        [JsonProperty("codeEntities")]
        internal List<CodeEntityIdentifier> CodeEntities { get; set; }
    }

    //api response/request objects
    internal abstract class TrustedEntity {
        //only filled in if user has trusted a specific entity
        [JsonProperty("explicitTrust")]
        internal bool ExplicitTrust { get; set; }

        [JsonProperty("inheritedTrust")]
        internal List<TrustPrincipal> InheritedTrust { get; set; }

        [JsonProperty("blocked")]
        internal bool Blocked { get; set; }
    }

    /// <summary>
    /// Wrapper for replies that nest their payload under a data key.
    /// </summary>
    internal class DataEnvelope<T> {
        [JsonProperty("data")]
        internal T Data { get; set; }
    }

    /// <summary>
    /// Error body shape that PerformHttpCall parses on its failure path.
    /// </summary>
    [Serializable]
    internal class ErrorResponse {
        [JsonProperty("error")]
        private Error error;

        internal Error Error {
            get => error;
            set => error = value;
        }

        //for debugging and logging, not meant for showing to the user
        public override string ToString() {
            return $"{this.Error}";
        }
    }

    [Serializable]
    internal class Error {
        [JsonProperty("code")]
        private string code;

        [JsonProperty("description")]
        private string description;

        internal string Code {
            get => code;
            set => code = value;
        }

        internal string Description {
            get => description;
            set => description = value;
        }

        //for debugging and logging, not meant for showing to the user
        public override string ToString() {
            return Description + " (" + Code + ")";
        }
    }

    /// <summary>
    /// Thrown for every failure of a trust call. ApiError is set only by the constructor that takes
    /// an ErrorResponse and is null otherwise.
    /// </summary>
    internal class UserTrustException : InvalidOperationException, ISerializable {
        internal UserTrustException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        internal UserTrustException()
        {
        }
        
        internal UserTrustException(string message) : base(message) {
        }

        internal UserTrustException(string message, Exception innerException)
            : base(message, innerException) {
        }

        /// <summary>
        /// Uses the server's error description as the message, so apiError.Error must not be null;
        /// PerformHttpCall checks this before calling.
        /// </summary>
        internal UserTrustException(ErrorResponse apiError, EltenoHttpClientException httpException)
            : base(apiError.Error.Description, httpException) {
            this.ApiError = apiError;
        }

        internal ErrorResponse ApiError { get; }

        /// <summary>
        /// Stores ApiError under the apiError key, then adds the base exception data.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("apiError", this.ApiError, typeof(ErrorResponse));
            this.GetObjectData(info, context);
        }
    }
}
