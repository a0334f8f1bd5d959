using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The fonts page of a visualization's properties.
	/// </summary>
	public class FontPropertyPageTests
	{
		/// <summary>
		/// Given no document node (which is optional), the page opens and a font change to the
		/// chosen entry is applied straight to its settings.
		/// </summary>
		[Fact]
		public void NoDocumentNode_OpensAndAppliesFontChangesDirectly()
		{
			int changes = 0;
			var labels = new FontSettings("Labels", default, () => default, value => changes++);
			using (var page = new FontPropertyPage(() => new[] { labels }, Trigger.NeverTrigger, "104026", null))
			{
				var list = (ListBox)typeof(FontPropertyPage).GetField("SettingsListBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
				Assert.Equal(1, list.Items.Count);
				list.SelectedIndex = 0;
				int before = changes;
				typeof(FontPropertyPage).GetMethod("FontControlOnFontInfoChanged", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(page, new object[] { page, new FontControl.FontSettings() });
				Assert.Equal(before + 1, changes);
			}
		}
	}
}
