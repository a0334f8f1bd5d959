/*
 * Holds one group-level preference, a list of short-formatting symbol schemes, registered in the
 * constructor through AddPreference and exposed by SymbolSchemes, which reads and writes that
 * PreferenceProperty's Value.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Formatters;

namespace Elteno.Dxp.Application.UserPreferences
{
    [PersistenceVersion(4, 0)]
    internal sealed class ShortFormattingSymbolSchemePreferences : PreferenceBase
    {
        private readonly PreferenceProperty<List<ShortFormattingSymbolScheme>> symbolSchemes;

        public ShortFormattingSymbolSchemePreferences()
        {
            // The default comes from a factory that returns null, so SymbolSchemes is null until a
            // value is set and callers must check before iterating; usage is GroupOnly, unlike the
            // UserOnly table settings.
            symbolSchemes = AddPreference(new PreferenceProperty<List<ShortFormattingSymbolScheme>>(nameof(SymbolSchemes), "1.0",
                PreferencePersistenceScope.Server, PreferenceUsage.GroupOnly, () => null));
        }

        public List<ShortFormattingSymbolScheme> SymbolSchemes
        {
            get { return symbolSchemes.Value; }
            set { symbolSchemes.Value = value; }
        }

        public override string Category
        {
            get { return "SymbolList"; }
        }

        public override string SubCategory
        {
            get { return "SymbolListPreferences"; }
        }
    }
}
