/*
 * Creates internal token settings that carry endpoints between pipeline segments but stay out of
 * the final token settings. Each one is named with the Temp prefix and reports an Other origin
 * named Temp. IsTemporary recognises them by that origin, which is how
 * IntermediateOAuth2Settings.EnumerateTokenSettings leaves them out.
 */
using Elteno.Dxp.Data.Access.Adapters;
using System;

namespace Elteno.Dxp.Data.Access.Authentication
{
    internal static class IntermediateOAuth2Setting
    {
        private const string TempName = "Temp";
        public const string MetadataEndpointName = TempName + ".MetadataEndpoint";
        public const string RegistrationEndpointName = TempName + ".RegistrationEndpoint";

        public static ITokenSetting<Uri> MetadataEndpoint(Uri endpoint) => new IntermediateSetting<Uri>(MetadataEndpointName, endpoint);

        public static ITokenSetting<Uri> RegistrationEndpoint(Uri endpoint) => new IntermediateSetting<Uri>(RegistrationEndpointName, endpoint);

        /// <summary>
        /// The test checks the origin name, not the setting name, so a setting whose name carries
        /// the prefix but whose origin differs is not filtered.
        /// </summary>
        public static bool IsTemporary(ITokenSetting<object> setting) => setting.Origin.Name == TempName;

        private sealed class IntermediateSetting<T> : ITokenSetting<T>
        {
            public IntermediateSetting(string name, T value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; }

            public T Value { get; }

            public TokenSettingOrigin Origin => TokenSettingOrigin.Other(TempName);
        }
    }
}
