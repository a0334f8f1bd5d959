using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Class for easier access to the expression settings without
	/// having to call PreferenceManager with different preferences.
	/// </summary>
	internal sealed class ExpressionSettings
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public ExpressionSettings()
		{
			// Until LoadSettings runs, the font is FontInfo.Null instead of the preference
			// default.
			this.expressionFont = FontInfo.Null;
		}

		/// <summary>
		/// Loads the settings from the preference manager.
		/// </summary>
		/// <param name="preferenceManager"></param>
		public void LoadSettings(PreferenceManager preferenceManager)
		{
			ExpressionPreferences pref = preferenceManager.GetPreference<ExpressionPreferences>();
			this.expressionFont = pref.FontInfo;
		}

		#region Private fields

		private FontInfo expressionFont;

		#endregion

		#region Public properties

		/// <summary>
		/// The expressions font.
		/// </summary>
		public FontInfo ExpressionFont
		{
			get { return this.expressionFont; }
		}

		#endregion
	}
}
