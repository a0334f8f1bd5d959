using Elteno.Dxp.Application.Export.Pdf;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;


namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Preferences that configure how a PDF is exported.
	/// </summary>
	[PersistenceVersion(29, 0)]
	internal sealed class PdfPreferences : PreferenceBase
	{
        private readonly PreferenceProperty<PdfFontMode> fontMode;
        private readonly PreferenceProperty<bool> enableSyncfusionPdf;

		/// <summary>
		/// Constructs an instance the class <see cref="PdfPreferences"/> with the default values.
		/// </summary>
		public PdfPreferences()
		{
            // Both properties are kept on the server and are not editable. The font mode defaults to Auto.
            this.fontMode = base.AddPreference<PdfFontMode>(new PreferenceProperty<PdfFontMode>("FontMode", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, PdfFontMode.Auto));
            // The Syncfusion engine is off by default, so export uses it only when this is set to
            // true.
            this.enableSyncfusionPdf = base.AddPreference<bool>(new PreferenceProperty<bool>("EnableSyncfusionPdf", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, false));
		}


		/// <summary>The main category of these preferences</summary>
		public override string Category { [System.Diagnostics.DebuggerStepThrough] get { return "Pdf"; } }

        public bool EnableSyncfusionPdf
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.enableSyncfusionPdf.Value; }
            [System.Diagnostics.DebuggerStepThrough]
            set { this.enableSyncfusionPdf.Value = value; }
        }

		public PdfFontMode FontMode
		{
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.fontMode.Value; }
            [System.Diagnostics.DebuggerStepThrough]
            set { this.fontMode.Value = value; }
		}

		/// <summary>The sub category of these preferences</summary>
		public override string SubCategory { [System.Diagnostics.DebuggerStepThrough] get { return "PdfPreferences"; } }
	}
}
