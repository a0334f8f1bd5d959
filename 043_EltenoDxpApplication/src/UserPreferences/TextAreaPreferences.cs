/*
 * Holds two persisted text area settings, a font and an HTML sanitation flag, each a
 * PreferenceProperty registered in the constructor and exposed through a pass-through property.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.UserPreferences
{
    [PersistenceVersion(6, 0)]
    internal class TextAreaPreferences : PreferenceBase
    {
        private readonly PreferenceProperty<FontInfo> font;
        private readonly PreferenceProperty<bool> performHtmlSanitation;

        public TextAreaPreferences()
        {
            font = AddPreference(new PreferenceProperty<FontInfo>("Font", "2.0", PreferencePersistenceScope.Server, PreferenceUsage.UserOnly));
            // IgnoreUserValue is set to true on the sanitation property only, with a default of
            // true; the getter still reads Value, so how that flag affects the result is handled
            // within PreferenceProperty.
            performHtmlSanitation = AddPreference(new PreferenceProperty<bool>(nameof(PerformHtmlSanitation), "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserOnly,
	            defaultValue: true) {IgnoreUserValue = true});
        }

        public override string Category { get { return "TextArea"; } }

        public FontInfo FontInfo
        {
            get { return font.Value; }
            set { font.Value = value; }
        }

        public bool PerformHtmlSanitation
        {
            get
            {
                return performHtmlSanitation.Value;
            }
            set
            {
                performHtmlSanitation.Value = value;
            }
        }

        public override string SubCategory { get { return nameof(TextAreaPreferences); } }
    }
}
