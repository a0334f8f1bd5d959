/*
 * Holds setting keys for data function definitions and decides whether a function runs on the
 * local engine, combining the user preset, the definition's flag keys and an optional run location
 * override.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataFunctions;

internal class DataFunctionConstants
{
    public const string ScriptKey = "script";

    public const string ForceLocalEngineKey = "forcelocalengine";

    public const string ForceServerEngineKey = "forceserverengine";

    public const string DefaultEngineKey = "defaultengine";

    public const string RunLocationKey = "runlocation";

    public const string AlwaysRunInSeparateSessionKey = "alwaysruninseparatesession";

    public const string AlwaysRunInSeparateSessionTrue = "true";

    [DoNotUseOutsideAssembly]
    internal static bool DetermineUseLocalEngine(bool useLocalEnginePrefset, DataFunctionDefinition functionDefinition, IDictionary<string, string> additionalSettings, out bool forceLocalEngineFlagSet)
    {
        // Only the presence of each key counts; its value is not read.
        forceLocalEngineFlagSet = functionDefinition.Settings.ContainsKey(ForceLocalEngineKey);
        bool forceServerEngineFlagSet = functionDefinition.Settings.ContainsKey(ForceServerEngineKey);

        if (additionalSettings != null && additionalSettings.TryGetValue(RunLocationKey, out var settingValue))
        {
            if (settingValue.EqualsOrdinal(ForceLocalEngineKey))
            {
                // Force local engine execution and skip preset value.
                forceLocalEngineFlagSet = true;
            }
            else if (settingValue.EqualsOrdinal(ForceServerEngineKey))
            {
                forceServerEngineFlagSet = true;
            }
        }

        // Applied after the override, so it clears a local flag from either source; the preset
        // still counts.
        if (FeatureToggles.IgnoreForceLocalEngineFlag)
        {
            forceLocalEngineFlagSet = false;
        }

        // A server flag always wins: preset true with the server flag gives false, and preset
        // false with only the local flag gives true.
        return !forceServerEngineFlagSet && (useLocalEnginePrefset || forceLocalEngineFlagSet);
    }

    internal static bool AlwaysRunInSeparateSession(IDictionary<string, string> settings)
    {
        // A missing key, or any value other than "true" ignoring case, gives false.
        return settings.TryGetValue(AlwaysRunInSeparateSessionKey, out string value) && AlwaysRunInSeparateSessionTrue.Equals(value, StringComparison.OrdinalIgnoreCase);
    }
}
