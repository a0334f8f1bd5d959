using System;
using System.Security.Principal;
using System.Text;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Services {
    [FriendVisible(true)]
    internal static class LogHelper {
        /// <summary>
        /// Returns a string with valuable info from principal.
        /// </summary>
        /// <param name="p">Principal</param>
        /// <param name="where">String to put in beginning of the string returned</param>
        /// <returns>String with principal info</returns>
        public static string GetPrincipalInfo(IPrincipal p, string where) {
            StringBuilder sb = new StringBuilder();
            sb.Append(where);
            // A null principal gives only the prefix followed by this message, and nothing else is
            // read.
            if (p == null) {
                sb.Append("Principal is null.");
            } else {
                if (p.Identity == null) {
                    sb.Append("Identity null.");
                } else {
                    sb.AppendFormat("Identity: ({0}) {1}, ", p.Identity.Name, p.Identity);
                }
                sb.AppendFormat("Principal type: {0}, ", p.GetType().FullName);
                EltenoPrincipal sp = p as EltenoPrincipal;
                if (sp != null) {
                    // Only an EltenoPrincipal carries the display name, the cultures and the
                    // cookie context, so other principal types skip this segment.
                    sb.AppendFormat("Display name {0} Culture {1}, UI Culture: {2}, Server cookie: {3}, ", sp.EltenoIdentity.DisplayName, sp.Culture, sp.UiCulture, sp.CookieContext.GetLogString());
                }
                // This check is independent of the EltenoPrincipal check, so a principal can add
                // both segments. A null Identity simply fails the cast.
                WindowsIdentity wi = p.Identity as WindowsIdentity;
                if (wi != null) {
                    // The Windows details are bracketed and passed an empty prefix, so the
                    // caller's prefix appears only once.
                    sb.AppendFormat("[{0}]", GetWindowsUserInfo(wi, string.Empty));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns a string with valuable info from the WindowsIdentity.
        /// </summary>
        /// <param name="wid">WindowsIdentity</param>
        /// <param name="where">String to put in the start of the string</param>
        /// <returns>String with WindowsIdentity info</returns>
        public static string GetWindowsUserInfo(WindowsIdentity wid, string where) {
            StringBuilder sb = new StringBuilder();
            sb.Append(where);
            if (wid != null) {
                string at;
                try {
                    // Reading AuthenticationType can throw UnauthorizedAccessException. The
                    // exception name is logged in its place, so one unreadable property does not
                    // lose the rest of the report.
                    at = wid.AuthenticationType;
                } catch (UnauthorizedAccessException) {
                    at = "[UnauthorizedAccessException]";
                }
                sb.AppendFormat("WindowsIdentity, Name: {0}, AuthenticationType: {1}, ImpersonationLevel: {2}, ", wid.Name, at, wid.ImpersonationLevel);
                sb.AppendFormat("IsAnonymous: {0}, IsAuthenticated: {1}, IsGuest: {2}, IsSystem: {3}, ", wid.IsAnonymous, wid.IsAuthenticated, wid.IsGuest, wid.IsSystem);
                sb.AppendFormat("Token: {0}, Owner: {1} ({2}), User: {3} ({4})", wid.Token, wid.Owner, GetSidTypes(wid.Owner), wid.User, GetSidTypes(wid.User));
            } else {
                sb.Append("Windows identity is null");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Lists every WellKnownSidType value the SID matches, each followed by ", ", so the result
        /// keeps a trailing separator. A SID that matches none gives an empty string, while a null
        /// SID gives "null".
        /// </summary>
        private static string GetSidTypes(SecurityIdentifier sid) {
            if (sid == null) {
                return "null";
            }
            StringBuilder sb = new StringBuilder();
            foreach (WellKnownSidType type in Enum.GetValues(typeof(WellKnownSidType))) {
                if (sid.IsWellKnown(type)) {
                    sb.Append(type.ToString() + ", ");
                }
            }
            return sb.ToString();
        }
    }
}
