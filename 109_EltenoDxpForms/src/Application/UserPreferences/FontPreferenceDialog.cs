using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Preference page for the default fonts: the font page of the visuals' properties over the
	/// preference font settings, without a document node, so each font chosen is written through
	/// its setting at once. Apply to Document sets the selected fonts on the open analysis.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[DesignTimeVisible(false)]
	internal sealed class FontPreferenceDialog : FontPropertyPage, IPreferenceDialog
	{
		private readonly IServiceProvider serviceProvider;
		private readonly Action reset;

		/// <param name="serviceProvider">The services of the analysis the page is shown for.</param>
		/// <param name="fontSettings">The font settings to edit.</param>
		/// <param name="reset">Resets every edited font to its default.</param>
		/// <param name="helpTopicId">The help topic of the page.</param>
		public FontPreferenceDialog(IServiceProvider serviceProvider, IList<FontSettings> fontSettings, Action reset, string helpTopicId)
			: base(fontSettings, helpTopicId)
		{
			Robustness.ValidateArgumentNotNull("fontSettings", fontSettings);
			this.serviceProvider = serviceProvider;
			this.reset = reset;
			ApplyToDocumentButton.Visible = Document != null;
			ApplyToDocumentButton.Click += ApplyToDocumentButtonClick;
		}

		/// <summary>
		/// Returns the help topic ID of the page.
		/// </summary>
		public string HelpTopicId
		{
			get { return TopicId; }
		}

		/// <summary>
		/// Resets every font to its default.
		/// </summary>
		public void Reset()
		{
			reset?.Invoke();
			UpdateControls();
		}

		private Document Document
		{
			get { return serviceProvider?.GetService<AnalysisApplication>()?.Document; }
		}

		private void ApplyToDocumentButtonClick(object sender, EventArgs e)
		{
			using (var dialog = new ApplyFontSettingsToDocumentDialog(GetSelectedSettings().ToList(), Document.Pages))
			{
				dialog.ShowDialog(this);
			}
		}
	}
}
