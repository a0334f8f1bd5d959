using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Adapters.Internals.Properties;
using Newtonsoft.Json;

namespace Elteno.Dxp.Data.Adapters.Internals.Common
{
    /// <summary>
    /// Helper class used to load web resources for the data on demand dialog.
    /// </summary>
    internal static class WebResourceReader
    {
        /// <summary>
        /// Gets the script common to small data on demand and the dialog web view.
        /// </summary>
        /// <returns>The script.</returns>
        public static string GetCommonScript()
        {
            return GetLocalizedScript(typeof(WebResourceReader).Assembly, "Elteno.Dxp.Data.Adapters.Internals.Resources.WebView.js", Resources.ResourceManager, @"Data.Adapters.Internals\Web\*.js");
        }

        /// <summary>
        /// Gets the style sheet common to small data on demand and the dialog web view.
        /// </summary>
        /// <returns></returns>
        public static string GetCommonStyleSheet()
        {
            return GetResource(typeof(WebResourceReader).Assembly, "Elteno.Dxp.Data.Adapters.Internals.Resources.WebView.css", @"Data.Adapters.Internals\Web\*.css");
        }

        /// <summary>
        /// Gets localized version of a script embedded in an assemly.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="resourceName">The name of the resource to load.</param>
        /// <param name="resourceManager">The resource manager to localize with.</param>
        /// <param name="sourceSearchPattern">The relative path of the resource within the source tree.</param>
        /// <returns>The script's source.</returns>
        public static string GetLocalizedScript(Assembly assembly, string resourceName, ResourceManager resourceManager, string sourceSearchPattern)
        {
            return LocalizeScript(GetResource(assembly, resourceName, sourceSearchPattern), resourceManager);
        }

        /// <summary>
        /// Gets a string from a embedded resource.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="resourceName">The name of the resource to load.</param>
        /// <param name="sourceSearchPattern">The source search pattern.</param>
        /// <returns>The resource, as a string.</returns>
        public static string GetResource(Assembly assembly, string resourceName, string sourceSearchPattern)
        {
            // The search pattern is accepted but not used here, so only the embedded copy is ever
            // read.
            return EmbeddedResourceReader.ReadResource(assembly, resourceName);
        }

        /// <summary>
        /// Appends svg images as variables serialized in json format.
        /// </summary>
        /// <param name="builder">The builder to append the variables.</param>
        /// <param name="variableName">The name of the variable that they should be appended as</param>
        /// <param name="dictionary">The dictionary with images wanted.</param>
        /// <param name="assembly">The assembly.</param>
        public static void AppendSvgImages(StringBuilder builder, string variableName, IDictionary<string, string> dictionary, Assembly assembly)
        {
            // This emits a JavaScript object literal. Keys are written raw, so each key must be a
            // valid identifier, and every entry ends with a trailing comma.
            builder.Append("var ");
            builder.Append(variableName);
            builder.AppendLine(" = {");
            foreach (var kv in dictionary)
            {
                var svg = EmbeddedResourceReader.ReadResource(assembly, kv.Value);
                builder.Append("    ");
                builder.Append(kv.Key);
                builder.Append(": $(");
                // JSON serialization makes the SVG text a quoted and escaped JavaScript string
                // literal, so quotes and newlines in the markup cannot break the script.
                builder.Append(JsonConvert.SerializeObject(svg));
                builder.AppendLine("),");
            }

            builder.AppendLine("};");
        }

        /// <summary>
        /// Escapes the resource value.
        /// </summary>
        /// <param name="value">The resource value.</param>
        /// <returns>The escaped resource.</returns>
        public static string EscapeResourceValue(string value)
        {
            // Carriage returns are dropped first, and backslashes are doubled before the newline
            // and quote escapes are added. Doing it in the other order would double the
            // backslashes those escapes introduce. For example, a\"b followed by a newline becomes
            // a\\\"b\n.
            return value
                .ReplaceOrdinal("\r", string.Empty)
                .ReplaceOrdinal(@"\", @"\\")
                .ReplaceOrdinal("\n", @"\n")
                .ReplaceOrdinal("\"", "\\\"")
                .ReplaceOrdinal("'", "\\'");
        }

        private static string LocalizeScript(string scriptSource, ResourceManager resourceManager)
        {
            // Replace all places that look like $$IDENTIFIER$$ with a localized string.
            // Identifiers missing from the resource file are replaced with a message.
            return Regex.Replace(
                scriptSource,
                @"\$\$([a-zA-Z0-9_]+)\$\$",
                m =>
                {
                    var identifier = m.Groups[1].Value;
                    // The lookup uses the current UI culture, so the output depends on the calling
                    // thread.
                    var localizedString = resourceManager.GetString(identifier, CultureInfo.CurrentUICulture);
                    if (localizedString == null)
                    {
                        // That's a bad text resource identifier in the script and it really shouldn't ship
                        // like that. Displaying the garbled resource as a string will draw attention to
                        // the problem as well.
                        return "The resource '" + identifier + "' is missing.";
                    }

                    // Escaping lets the localized text sit inside either a single or double quoted
                    // JavaScript string literal in the script.
                    return EscapeResourceValue(localizedString);
                });
        }
    }
}
