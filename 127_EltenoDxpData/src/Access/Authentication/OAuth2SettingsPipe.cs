/*
 * Turns a fixed scope, an optional data source and an ordered list of segments into the token
 * settings for the "oauth2" protocol, plus a cache key built from the same scope and source. Each
 * segment's GetSettings receives everything that the earlier segments produced. Its result is
 * folded into one accumulator with Combine, so later segments can build on, or override, what came
 * before. Segment output is never yielded directly. Only the accumulator's final enumeration is
 * emitted, after all segments have run. The work happens lazily, as the caller enumerates
 * ComputeSettingsCore.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Authentication
{
    internal sealed class OAuth2SettingsPipe : TokenSettingsProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OAuth2SettingsPipe));

        private readonly Uri cacheUrl;
        private readonly ITokenSetting<OAuth2Scope> scope;
        private readonly ITokenSetting<string?>? dataSource;
        /// <summary>
        /// Snapshot of the segments, in the order the caller passed them; that order decides which
        /// segment sees which intermediate values.
        /// </summary>
        private readonly IReadOnlyList<IOAuth2SettingsSegment> segments;

        private OAuth2SettingsPipe(Uri cacheUrl, ITokenSetting<OAuth2Scope> scope, ITokenSetting<string?>? dataSource, IEnumerable<IOAuth2SettingsSegment> segments)
        {
            Robustness.ValidateArgumentNotNull(nameof(cacheUrl), cacheUrl);
            Robustness.ValidateArgumentNotNull(nameof(scope), scope);

            this.cacheUrl = cacheUrl;
            this.scope = scope;
            this.dataSource = dataSource;

            // ToList copies the caller's params array, so later changes to that array do not reach
            // the pipe. A null sequence throws here, because only cacheUrl and scope are validated
            // above.
            this.segments = segments.ToList();
        }

        public override TokenAuthenticationSettingsCacheKey CacheKey
        {
            get
            {
                // Example: with a data source the string reads "<cacheUrl> (<scope>) (<source>)";
                // without one, the last group is dropped. The same string is passed as both key
                // parts below. Scope and source values are read on every get, so the key follows
                // their current values.
                var scopeAndDataSource = string.Empty;
                if (dataSource is not null)
                {
                    scopeAndDataSource = string.Format("{0} ({1}) ({2})", cacheUrl, scope.Value, dataSource.Value);
                }
                else
                {
                    scopeAndDataSource = string.Format("{0} ({1})", cacheUrl, scope.Value);
                }

                return TokenAuthenticationSettingsCacheKey.Create(new DataAdapterTypeIdentifier("OAuth2TokenSettingsProvider"), scopeAndDataSource, scopeAndDataSource);
            }
        }

        public static TokenSettingsProvider CreateProvider(Uri cacheUrl, ITokenSetting<OAuth2Scope> scope, ITokenSetting<string?>? dataSource, params IOAuth2SettingsSegment[] segments)
        {
            return new OAuth2SettingsPipe(cacheUrl, scope, dataSource, segments);
        }

        /// <summary>
        /// Iterator: nothing below runs until enumeration starts. The protocol, scope and optional
        /// data source come out before any segment is evaluated.
        /// </summary>
        protected override IEnumerable<ITokenSetting<object?>> ComputeSettingsCore(IDataAdapterExecutionContext executionContext, CancellationToken cancellationToken)
        {
            yield return TokenSetting.Protocol("oauth2", TokenSettingOrigin.Constant);

            Logger.DebugFormat("Materializing settings pipe (number of segments: {0})", segments.Count);
            // Accumulator threaded through the segments; each step replaces it with the combined
            // result.
            var currentInfo = IntermediateOAuth2Settings.Empty;

            yield return scope;
            if (dataSource is not null)
                yield return dataSource;

            foreach (var segment in segments)
            {
                // Cancellation is checked before each segment, so a cancelled run stops between
                // segments and never emits the accumulated settings.
                cancellationToken.ThrowIfCancellationRequested();

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("Processing segment: '{0}'.", segment.GetType().Name);
                }

                // GetLogDetails is only called when trace logging is on; an empty result is logged
                // as "N/A".
                if (TraceLogger.IsTraceEnabled(Logger))
                {
                    var segmentDetails = segment.GetLogDetails();

                    TraceLogger.TraceFormat(Logger, "Segment details [{0}]: {1}", segment.GetType().Name, string.IsNullOrEmpty(segmentDetails) ? "N/A" : segmentDetails);
                }

                var newSettings = segment.GetSettings(executionContext, currentInfo, cancellationToken);
                currentInfo = currentInfo.Combine(newSettings);
            }

            // Only the fully combined state is emitted, so a value that one segment sets and a
            // later segment overrides comes out once.
            foreach (var setting in currentInfo.EnumerateTokenSettings())
            {
                yield return setting;
            }
        }
    }
}
