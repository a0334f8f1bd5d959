using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using FontStyle = System.Drawing.FontStyle;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Preference page for the default fonts: lists the font settings by name and lets the user
	/// pick a new font for the selected one in the font dialog; each pick is written through the
	/// setting at once. Written from its caller, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[DesignTimeVisible(false)]
	internal sealed class FontPreferenceDialog : UserControl, IPreferenceDialog
	{
		private readonly IList<FontSettings> fontSettings;
		private readonly Action reset;
		private readonly ListBox settingsListBox;
		private readonly Label fontLabel;

		/// <param name="serviceProvider">The services of the analysis the page is shown for.</param>
		/// <param name="fontSettings">The font settings to edit.</param>
		/// <param name="reset">Resets every edited font to its default.</param>
		/// <param name="helpTopicId">The help topic of the page.</param>
		public FontPreferenceDialog(IServiceProvider serviceProvider, IList<FontSettings> fontSettings, Action reset, string helpTopicId)
		{
			Robustness.ValidateArgumentNotNull("fontSettings", fontSettings);
			this.fontSettings = fontSettings;
			this.reset = reset;
			HelpTopicId = helpTopicId;

			settingsListBox = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Name" };
			foreach (FontSettings settings in fontSettings)
			{
				settingsListBox.Items.Add(settings);
			}
			fontLabel = new Label { Dock = DockStyle.Bottom, AutoSize = false, Height = 24 };
			var fontButton = new Button { Dock = DockStyle.Bottom, Text = "...", Height = 24 };
			settingsListBox.SelectedIndexChanged += (sender, args) => UpdateFontLabel();
			fontButton.Click += (sender, args) => EditSelectedFont();
			Controls.Add(settingsListBox);
			Controls.Add(fontLabel);
			Controls.Add(fontButton);
			if (settingsListBox.Items.Count > 0)
			{
				settingsListBox.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Returns the help topic ID of the page.
		/// </summary>
		public string HelpTopicId { get; }

		/// <summary>
		/// Resets every font to its default.
		/// </summary>
		public void Reset()
		{
			reset?.Invoke();
			UpdateFontLabel();
		}

		private FontSettings SelectedSettings => settingsListBox.SelectedItem as FontSettings;

		private void UpdateFontLabel()
		{
			FontSettings settings = SelectedSettings;
			if (settings == null)
			{
				fontLabel.Text = string.Empty;
				return;
			}

			FontInfo fontInfo = settings.FontInfo;
			fontLabel.Text = fontInfo.IsNull ? string.Empty : string.Format("{0}, {1}", fontInfo.Family, fontInfo.Size);
		}

		private void EditSelectedFont()
		{
			FontSettings settings = SelectedSettings;
			if (settings == null)
			{
				return;
			}

			FontInfo current = settings.FontInfo;
			using (var fontDialog = new FontDialog { ShowEffects = false })
			{
				FontStyle style = (current.Bold == true ? FontStyle.Bold : FontStyle.Regular) | (current.Italic == true ? FontStyle.Italic : FontStyle.Regular);
				fontDialog.Font = new Font(current.Family ?? FontFamily.GenericSansSerif.Name, current.Size ?? 9f, style);
				if (fontDialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}

				Font font = fontDialog.Font;
				// Settings without bold and italic keep the style they had.
				settings.FontInfo = settings.SupportsBoldAndItalic
					? new FontInfo(font.FontFamily.Name, font.SizeInPoints, font.Bold, font.Italic)
					: new FontInfo(font.FontFamily.Name, font.SizeInPoints, current.Bold, current.Italic);
			}
			UpdateFontLabel();
		}
	}
}
