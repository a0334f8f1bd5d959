/*
 * Formats a client script call that opens an export result by its id and safe main-part URI.
 */
using System;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Utilities
{
    internal static class ScriptBuilder
    {
        public static string BuildExportResultOpenScript(ExportResult result, bool download = true)
        {
            // When download is false, the third quoted argument is left empty.
            return Localization.FormatInvariant(
             "Elteno.ExportResult.open('{0}', '{1}', '{2}');",
             result.Id,
             result.MainPartSafeUri,
             download ? result.MainPart.Uri : string.Empty);
        }
    }
}
