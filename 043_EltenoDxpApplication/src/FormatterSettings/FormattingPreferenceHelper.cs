/*
 * Returns the short formatting symbol schemes saved in user preferences, and falls back to a new
 * empty list when the preference service, the preference object or its scheme list is missing or
 * empty.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.FormatterSettings
{
    internal static class FormattingPreferenceHelper
    {
        public static List<ShortFormattingSymbolScheme> GetPreferenceSchemes()
        {
            var preferenceSvc = AnalysisServices.GetService<PreferenceManager>();
			if (preferenceSvc == null)
			{
				return new List<ShortFormattingSymbolScheme>(0);
			}
			var prefs = preferenceSvc.GetPreference<ShortFormattingSymbolSchemePreferences>();
            // A non-empty stored list is returned as the same instance, not a copy.
            if (prefs != null && prefs.SymbolSchemes != null && prefs.SymbolSchemes.Count > 0)
                return prefs.SymbolSchemes;
            else
                return new List<ShortFormattingSymbolScheme>(0);
        }
    }
}
