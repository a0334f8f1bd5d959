/*
 * Checks a URI against a list of allowed URI prefixes, where a pattern may begin its host with
 * "*." to allow any subdomain. Patterns are normalized once in the constructor. A successful check
 * reports the first matching pattern as the base, plus every pattern that parsed to a URI as an
 * alias, whether it matched or not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Preferences
{
    internal class WhitelistedUriPattern
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WhitelistedUriPattern));

        private readonly string[] uriPatterns;

        public WhitelistedUriPattern(IEnumerable<string> uriPatterns)
        {
            this.uriPatterns = uriPatterns.Select(v => v.EndsWithOrdinal("/") || v.ContainsOrdinal("?") ? v : v + "/").ToArray();
        }

        public IEnumerable<string> Patterns
        {
            get { return this.uriPatterns; }
        }

        /// <summary>
        /// The first pattern that matches becomes the base; later matches are only collected as
        /// aliases. match stays null, and the result is false, when nothing matches.
        /// </summary>
        public bool IsAllowed(Uri uri, out WhitelistUriMatch match)
        {
            match = null;

            Uri matched = null;
            List<Uri> baseAliases = new List<Uri>();
            foreach (string uriPattern in this.uriPatterns)
            {
                Uri patternUri;
                if (IsAllowed(uriPattern, uri, out patternUri))
                {
                    if (matched == null) matched = patternUri;
                }
                if (patternUri != null)
                    baseAliases.Add(patternUri);
            }

            if (matched != null)
            {
                match = new WhitelistUriMatch(matched, baseAliases);
            }

            return match != null;
        }

        private static bool IsAllowed(string pattern, Uri uri, out Uri patternUri)
        {
            patternUri = null;

            int schemeSeparatorIndex = pattern.IndexOf("://", StringComparison.Ordinal);
            if (schemeSeparatorIndex == -1)
            {
                log.DebugFormat("Pattern '{0}' is invalid: missing scheme (schemeSeparatorIndex={1})", pattern, schemeSeparatorIndex);
                return false;
            }

            int hostEndIndex = pattern.IndexOf("/", schemeSeparatorIndex + 3, StringComparison.Ordinal);
            if (hostEndIndex < schemeSeparatorIndex || schemeSeparatorIndex == -1 || hostEndIndex == -1)
            {
                log.DebugFormat("Pattern '{0}' is invalid: missing scheme or host part (schemeSeparatorIndex={1}, hostEndIndex={2})", pattern, schemeSeparatorIndex, hostEndIndex);
                return false;
            }

            if (pattern.IndexOf("*.", schemeSeparatorIndex, StringComparison.Ordinal) == schemeSeparatorIndex + 3)
            {
                if (!Uri.TryCreate(pattern.Replace("*.", string.Empty), UriKind.Absolute, out patternUri))
                {
                    log.DebugFormat("Pattern '{0}' is invalid: failed to create URI after removing wildcard", pattern);
                    return false;
                }

                if (uri.Host.EndsWith("." + patternUri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    var builder = new UriBuilder(patternUri) { Host = uri.Host };
                    patternUri = builder.Uri;
                }
                else
                    return false;

                return patternUri.IsBaseOf(uri);
            }
            // Plain patterns are pure prefix checks via Uri.IsBaseOf. patternUri stays set even
            // when this returns false, which is why non-matching patterns still appear as aliases.
            return Uri.TryCreate(pattern, UriKind.Absolute, out patternUri) && (patternUri.IsBaseOf(uri));
        }
    }

    /// <summary>
    /// Result of a successful whitelist check: the base URI that matched and the parsed URIs of all
    /// patterns, exposed both as URIs and as local paths.
    /// </summary>
    internal class WhitelistUriMatch
    {
        readonly Uri[] baseAliases;

        public WhitelistUriMatch(Uri matchedBase, IEnumerable<Uri> baseAliases)
        {
            Robustness.ValidateArgumentNotNull("matchedBase", matchedBase);
            Robustness.ValidateArgumentNotNull("baseAliases", baseAliases);

            this.MatchedBaseUri = matchedBase;
            this.baseAliases = baseAliases.ToArray();
        }

        public IEnumerable<string> AliasPaths
        {
            get { return this.baseAliases.Select(uri => uri.LocalPath); }
        }

        public IEnumerable<Uri> AliasUris
        {
            get { return this.baseAliases; }
        }

        public string MatchedBasePath
        {
            get { return this.MatchedBaseUri.LocalPath; }
        }

        public Uri MatchedBaseUri { get; }
    } 
}
