/*
 * Pairs a redirect protocol and host, trimmed and with null stored as empty, and orders pairs by
 * host first, then protocol.
 */
using System;

namespace Elteno.Dxp.Data.Adapters.MicrosoftCommon
{
    internal class RedirectLocation : IComparable<RedirectLocation>
    {
        internal RedirectLocation(string protocol, string host)
        {
            this.Protocol = protocol?.Trim() ?? string.Empty;
            this.Host = host?.Trim() ?? string.Empty;
        }

        internal string Protocol { get; }

        internal string Host { get; }

        public int CompareTo(RedirectLocation other)
        {
            // Ordinal, so case-sensitive; e.g. host "a" sorts before "b" whatever the protocol,
            // and with equal hosts "http:" sorts before "https:".
            int hostComparison = string.Compare(this.Host, other.Host, StringComparison.Ordinal);
            return hostComparison != 0
                ? hostComparison
                : string.Compare(this.Protocol, other.Protocol, StringComparison.Ordinal);
        }
    }
}
