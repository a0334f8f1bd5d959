/*
 * Adds a second PowerPoint export entry that calls the same PowerPointExport but passes true as
 * the second Export argument, and sets UseLightTheme to true. The entry is shown and enabled only
 * while the EnableCompatibilityPptExport flag in ApplicationPreferences is set. That flag is read
 * through the PreferenceManager of the document's context, or through the application-level
 * AnalysisServices when no document is given.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Export.PowerPoint;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.Export
{
	internal sealed class PptExportToolCompatibility : ExportTool
	{
		private readonly Func<string> getLocalizedMenuText;
		private readonly Func<string> getLocalizedMenuToolTipText;

		public PptExportToolCompatibility( Func<string> getLocalizedMenuText, Func<string> getLocalizedMenuToolTipText ) 
			: base( LicensedFeatures.ExportToPowerPoint )
		{
			this.getLocalizedMenuText = getLocalizedMenuText;
			this.getLocalizedMenuToolTipText = getLocalizedMenuToolTipText;
		}

		internal override string MenuText
		{
			get
			{
				return getLocalizedMenuText.Invoke();
			}
		}

		internal override string MenuTooltipText
		{
			get { return getLocalizedMenuToolTipText.Invoke(); }
		}

		internal override string ProgressTitle
		{
			get
			{
				return Resources.ExportToMicrosoftPowerPoint;
			}
		}

		internal override bool UseLightTheme
		{
			get
			{
				return true;
			}
		}

		internal override ushort MenuPriority
		{
			get
			{
				return 4;
			}
		}

		protected override IEnumerable<object> ExecuteCore(Document document, ExportResult result)
		{
			var pptExport = new PowerPointExport(document);
			return pptExport.Export(result, true);
		}

		protected override bool IsEnabledCore( Document document )
		{
			// The preference is checked before the page count, so with the preference off the tool
			// stays disabled even when pages exist.
			if( !IsCompatibilityPptExportEnabled( document ) )
				return false;

			if( document.Pages.Count == 0 )
			{
				return false;
			}

			return base.IsEnabledCore(document);
		}

		protected override bool IsVisibleCore( Document document )
		{
			// Visibility uses the same preference, so when it is off the entry is hidden as well
			// as disabled.
			if( !IsCompatibilityPptExportEnabled( document ) )
				return false;
			return base.IsVisibleCore(document);
		}

		private static bool IsCompatibilityPptExportEnabled(Document context)
		{
			PreferenceManager preferenceManager = context == null ?
				 AnalysisServices.GetService<PreferenceManager>() :
				 context.Context.GetService<PreferenceManager>();
			// If no PreferenceManager or no ApplicationPreferences is found, the null-conditional
			// chain leaves preference null and the method returns false.
			var preference = preferenceManager?.GetPreference<ApplicationPreferences>();
			return preference != null && preference.EnableCompatibilityPptExport;
		}
	}
}
