/*
 * Turns an HttpStatusCode into a short English phrase for display, using one switch over the
 * status value. Named enum members and a few WebDAV codes matched by number each get fixed text,
 * and any other value gives an empty string, so the result is never null.
 */
using System.Net;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.HttpClient {
    /// <summary>
    /// Translates HttpStatusCode to and from string.
    /// </summary>
    [FriendVisible(false)]
    internal static class HttpStatusCodeTranslator {
        /// <summary>
        /// Converts the enum <see cref="HttpStatusCode"/> variable to a readable string.
        /// </summary>
        /// <param name="statusCode">Status code to convert.</param>
        /// <returns>The string equivalent to the incoming parameter statusCode.</returns>
        public static string GetString(HttpStatusCode statusCode) {
            // Starts empty so the value is already a string before the switch; every case,
            // including the default, then sets it again.
            string byteToStr = string.Empty;
            // The switch compares numeric values, so a case label matches whichever enum name the
            // caller used for that number. Two labels for the same number, such as an alias
            // together with its main name, could not sit in one switch.
            switch (statusCode) {
                #region Information 100 - 199
                case HttpStatusCode.Continue: byteToStr = "Continue"; break;
                case HttpStatusCode.SwitchingProtocols: byteToStr = "Switching Protocols"; break;
                #endregion
                #region Success 200 - 299
                case HttpStatusCode.OK: byteToStr = "OK"; break;
                case HttpStatusCode.Created: byteToStr = "Created"; break;
                case HttpStatusCode.Accepted: byteToStr = "Accepted"; break;
                case HttpStatusCode.NonAuthoritativeInformation: byteToStr = "Non Authoritative Information"; break;
                case HttpStatusCode.NoContent: byteToStr = "No Content"; break;
                case HttpStatusCode.ResetContent: byteToStr = "Reset Content"; break;
                case HttpStatusCode.PartialContent: byteToStr = "Partial Content"; break;
                #endregion
                #region Redirection 300 - 399
                case HttpStatusCode.MultipleChoices: byteToStr = "Multiple Choices"; break;
                // For 301 and 302 the text follows the shorter alias names (Moved, Redirect)
                // rather than the spelled-out member names. Any caller that compares strings must
                // expect exactly "Moved" and "Redirect".
                case HttpStatusCode.MovedPermanently: byteToStr = "Moved"; break;
                case HttpStatusCode.Found: byteToStr = "Redirect"; break;
                // Unlike its neighbours, this text has no space between the words, so 303 gives
                // "SeeOther".
                case HttpStatusCode.SeeOther: byteToStr = "SeeOther"; break;
                case HttpStatusCode.NotModified: byteToStr = "Not Modified"; break;
                case HttpStatusCode.UseProxy: byteToStr = "Use Proxy"; break;
                // Value 306 has no phrase of its own here and is shown as "Unused".
                case HttpStatusCode.Unused: byteToStr = "Unused"; break;
                case HttpStatusCode.TemporaryRedirect: byteToStr = "Temporary Redirect"; break;
                #endregion
                #region Client Error 400 - 499
                case HttpStatusCode.BadRequest: byteToStr = "Bad Request"; break;
                case HttpStatusCode.Unauthorized: byteToStr = "Unauthorized"; break;
                case HttpStatusCode.PaymentRequired: byteToStr = "Payment Required"; break;
                case HttpStatusCode.Forbidden: byteToStr = "Forbidden"; break;
                case HttpStatusCode.NotFound: byteToStr = "Not Found"; break;
                case HttpStatusCode.MethodNotAllowed: byteToStr = "Method Not Allowed"; break;
                case HttpStatusCode.NotAcceptable: byteToStr = "Not Acceptable"; break;
                case HttpStatusCode.ProxyAuthenticationRequired: byteToStr = "Proxy Authentication Required"; break;
                case HttpStatusCode.RequestTimeout: byteToStr = "Request Timeout"; break;
                case HttpStatusCode.Conflict: byteToStr = "Conflict"; break;
                case HttpStatusCode.Gone: byteToStr = "Gone"; break;
                case HttpStatusCode.LengthRequired: byteToStr = "Length Required"; break;
                case HttpStatusCode.PreconditionFailed: byteToStr = "Precondition Failed"; break;
                case HttpStatusCode.RequestEntityTooLarge: byteToStr = "Request Entity Too Large"; break;
                case HttpStatusCode.RequestUriTooLong: byteToStr = "Request Uri Too Long"; break;
                case HttpStatusCode.UnsupportedMediaType: byteToStr = "Unsupported Media Type"; break;
                case HttpStatusCode.RequestedRangeNotSatisfiable: byteToStr = "Requested Range Not Satisfiable"; break;
                case HttpStatusCode.ExpectationFailed: byteToStr = "Expectation Failed"; break;
                //// RFC 2518, WebDAV Added http status codes
                case ((HttpStatusCode)102): byteToStr = "Processing"; break;
                // WebDAV codes 102, 207, 422, 423, 424 and 507 are matched by casting their
                // integers. They sit in the client error region whatever their class, so 102 and
                // 507 appear here too.
                case ((HttpStatusCode)207): byteToStr = "Multi Status"; break;
                case ((HttpStatusCode)422): byteToStr = "Unprocessable Entity"; break;
                case ((HttpStatusCode)423): byteToStr = "Locked"; break;
                case ((HttpStatusCode)424): byteToStr = "Failed Dependency"; break;
                case ((HttpStatusCode)507): byteToStr = "Insufficient Storage"; break;
                #endregion
                #region Server Error 500 - 599
                case HttpStatusCode.InternalServerError: byteToStr = "Internal Server Error"; break;
                case HttpStatusCode.NotImplemented: byteToStr = "Not Implemented"; break;
                case HttpStatusCode.BadGateway: byteToStr = "Bad Gateway"; break;
                case HttpStatusCode.ServiceUnavailable: byteToStr = "Service Unavailable"; break;
                case HttpStatusCode.GatewayTimeout: byteToStr = "Gateway Timeout"; break;
                case HttpStatusCode.HttpVersionNotSupported: byteToStr = "Http Version Not Supported"; break;
                #endregion
                // Any status not listed above falls through to here. For example, 418 or 0 returns
                // an empty string, and 0 is what HttpClient.GetStatusCode returns for a response
                // that is neither HttpWebResponse nor NativeWebResponse.
                default: byteToStr = string.Empty; break;
            }

            // Callers can test the result for emptiness to tell an unmapped code from a mapped
            // one, since no case assigns an empty phrase except the default.
            return byteToStr;
        }
    }
}
