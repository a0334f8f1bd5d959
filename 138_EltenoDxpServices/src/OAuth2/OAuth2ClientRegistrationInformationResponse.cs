using System;
using Newtonsoft.Json;

namespace Elteno.Dxp.Services.OAuth2;

/// <summary>
/// Body of a successful dynamic client registration (RFC 7591): the client id and secret the
/// authorization server issued, and the software statement the registration was made with.
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
internal class OAuth2ClientRegistrationInformationResponse
{
    [JsonProperty("client_id")]
    internal string ClientId { get; set; }

    [JsonProperty("client_secret")]
    internal string ClientSecret { get; set; }

    [JsonProperty("software_statement")]
    internal string SoftwareStatement { get; set; }
}
