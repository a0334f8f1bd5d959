/*
 * Models the error body of a dynamic client registration request: a fixed set of error codes read
 * and written as snake_case strings, plus a free-text description.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Elteno.Dxp.Services.OAuth2;

[JsonObject(MemberSerialization.OptIn)]
internal class OAuth2ClientRegistrationInformationErrorResponse
{
    /// <summary>
    /// StringEnumConverter uses the EnumMember values, so "invalid_client_metadata" maps to
    /// InvalidClientMetadata; a body without "error" leaves Error at its default,
    /// InvalidRedirectUri.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum ErrorCode
    {
        [EnumMember(Value = "invalid_redirect_uri")]
        InvalidRedirectUri,
        [EnumMember(Value = "invalid_client_metadata")]
        InvalidClientMetadata,
        [EnumMember(Value = "invalid_software_statement")]
        InvalidSoftwareStatement,
        [EnumMember(Value = "unapproved_software_statement")]
        UnapprovedSoftwareStatement,
        [EnumMember(Value = "invalid_request")]
        InvalidRequest
    }

    [JsonProperty("error")]
    internal ErrorCode Error { get; set; }

    [JsonProperty("error_description")]
    internal string ErrorDescription { get; set; }
}
