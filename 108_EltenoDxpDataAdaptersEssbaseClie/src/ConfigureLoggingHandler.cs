/*
 * Applies a logging configuration to the native layer: a default level plus per-logger levels,
 * each converted from the protocol enum to the native LogLevel. All levels are validated before
 * anything changes, so a bad value leaves the current logging untouched and answers ProtocolError.
 * If the ELTENO_ESS_TRACE environment variable holds any non-blank value, logging is then reset to
 * Trace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    internal sealed class ConfigureLoggingHandler : CommandHandler
    {
        internal ConfigureLoggingHandler(ConfigureLoggingRequest request)
        {
            this.request = request;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Elteno.Dxp.Data.Adapters.Essbase.Client.Log.Logger.Warn(System.String)", Justification = "Logging message do require localization")]
        internal override Response Run()
        {
            if (!TryConvertToLogLevel(request.DefaultLogLevel, out LogLevel defaultLogLevel))
            {
                Logger.Warn("Incorrect log level " + request.DefaultLogLevel);
                return new ErrorResponse((long)ErrorCode.ProtocolError);
            }

            // Collects the converted levels first; if a logger name repeats, the last level given
            // for it wins.
            var nativeLoggingConfig = new Dictionary<string, LogLevel>();

            foreach (var configEntry in request.LogLevelConfiguration)
            {
                if (!TryConvertToLogLevel(configEntry.Value, out var loggerLogLevel))
                {
                    Logger.Warn("Incorrect log level " + configEntry.Value);
                    return new ErrorResponse((long)ErrorCode.ProtocolError);
                }

                nativeLoggingConfig[configEntry.Key] = loggerLogLevel;
            }

            // The reset with the new default runs before the per-logger levels, so each override
            // is set after the default.
            NativeMethods.Instance.ResetLogging(defaultLogLevel);

            foreach (var configEntry in nativeLoggingConfig)
            {
                NativeMethods.Instance.SetEssbaseLogLevel(configEntry.Key, configEntry.Value);
            }

            // Checked after the overrides, so when the variable is set, its reset to Trace is the
            // last logging call made.
            string? sdkTraceLogs = System.Environment.GetEnvironmentVariable("ELTENO_ESS_TRACE");

            if (!string.IsNullOrWhiteSpace(sdkTraceLogs))
            {
                NativeMethods.Instance.ResetLogging(LogLevel.Trace);
            }

            return new TrueResponse();
        }

        /// <summary>
        /// Maps each of the seven protocol levels to the native level of the same name. Any other
        /// value, such as an out-of-range cast integer, sets Off as a placeholder and returns
        /// false, which Run turns into ProtocolError.
        /// </summary>
        private static bool TryConvertToLogLevel(LogLevelEnum level, out LogLevel cxxLevel)
        {
            if (level == LogLevelEnum.Trace)
            {
                cxxLevel = LogLevel.Trace;
            }
            else if (level == LogLevelEnum.Debug)
            {
                cxxLevel = LogLevel.Debug;
            }
            else if (level == LogLevelEnum.Info)
            {
                cxxLevel = LogLevel.Info;
            }
            else if (level == LogLevelEnum.Warning)
            {
                cxxLevel = LogLevel.Warning;
            }
            else if (level == LogLevelEnum.Error)
            {
                cxxLevel = LogLevel.Error;
            }
            else if (level == LogLevelEnum.Fatal)
            {
                cxxLevel = LogLevel.Fatal;
            }
            else if (level == LogLevelEnum.Off)
            {
                cxxLevel = LogLevel.Off;
            }
            else
            {
                cxxLevel = LogLevel.Off;
                return false;
            }

            return true;
        }

        private readonly ConfigureLoggingRequest request;
    }
}
