/*
 * Applies a list of font settings to pages of a document. The constructor fills a multi-select
 * list with the pages and ties the OK button's enabled state to the chosen scope. Clicking OK
 * resolves that scope through SelectedPages and, inside one transaction, visits every non-frozen
 * node on those pages. For each node, SetFont writes each setting's font into the node's font
 * properties of the matching category.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	[DoNotUseOutsideAssembly]
	internal class ApplyFontSettingsToDocumentDialog : Form
	{
		private readonly System.Collections.Generic.List<FontSettings> fontSettings;
		private readonly PageCollection pages;

		private IContainer components;
		private Label applyToLabel;
		private RadioButton allPagesRadioButton;
		private RadioButton currentPageRadioButton;
		private RadioButton selectedPagesRadioButton;
		private ToolTipListBox pageSelectionListBox;
		private Button helpButton;
		private Button okButton;
		private Button cancelButton;
		private DxpHelpProvider helpProvider;

		/// <summary>
		/// The chained private constructor builds the controls first, so they exist before they are
		/// filled here. With exactly one setting the label names that setting; otherwise it keeps
		/// its resource text.
		/// </summary>
		public ApplyFontSettingsToDocumentDialog(System.Collections.Generic.List<FontSettings> fontSettings, PageCollection pages)
			: this()
		{
			this.fontSettings = fontSettings;
			this.pages = pages;

			if (fontSettings.Count == 1)
			{
				applyToLabel.Text = Elteno.Dxp.Internal.Utilities.Localization.Format(Forms.Properties.Resources.ApplyFontSettingsToDocumentDialog_ApplyToOneItem,
						fontSettings[0].Name);
			}
			
			InitializeAvailablePages(pages);
			SetEnabledState();
		}

		private ApplyFontSettingsToDocumentDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Reads the radio buttons at the moment it is evaluated: all pages, the pages highlighted
		/// in the list, or else the active page alone.
		/// </summary>
		private System.Collections.Generic.IEnumerable<Page> SelectedPages
		{
			get
			{
				if (allPagesRadioButton.Checked)
				{
					return pages;
				} 
				if (selectedPagesRadioButton.Checked)
				{
					return pageSelectionListBox.SelectedItems.Cast<Page>();
				} 
				return new[] { pages.ActivePage };
			}
		}

		/// <summary>
		/// Nodes with no font property of the setting's category are left unchanged, and
		/// DetailsOnDemandTablePlot nodes are skipped. For example, a ScaleLabels setting on a node
		/// under a ScatterPlot3D writes the node's AxisTitle3D font properties instead.
		/// </summary>
		private static void SetFont(DocumentNode node, FontSettings fontSetting)
		{
			if (node is DetailsOnDemandTablePlot)
			{
				return;
			}
			var fontCategory = fontSetting.Category;
			if (fontCategory == FontCategory.ScaleLabels && node.Context.GetAncestor<ScatterPlot3D>() != null)
			{
				fontCategory = FontCategory.AxisTitle3D;
			}
			var propertyNames = DocumentNode.GetPropertyNamesForType(node.GetType())
				.Where(pn => pn is FontPropertyName)
				.Cast<FontPropertyName>()
				.Where(pn => pn.FontCategory.Equals(fontCategory))
				.ToList();
			if (propertyNames.Count == 0)
			{
				return;
			}
			foreach (var propertyName in propertyNames)
			{
				node.SetNullableProperty<FontInfo>(propertyName, fontSetting.FontInfo);
			}
		}

		private void ApplyFontSettingsToDocument(System.Collections.Generic.IEnumerable<FontSettings> settings)
		{
			// Settings with category None are dropped. If two remaining settings share a category,
			// the later one wins, since both write the same properties on each node.
			var fontSettingsToApply = settings.Where(s => s.Category != FontCategory.None).ToList();
			pages.Transactions.ExecuteTransaction(() =>
			{
				foreach (var page in SelectedPages)
				{
					page.ForEachNonFrozenNodeInSubTree<DocumentNode>(node =>
					{
						foreach (var fontSetting in fontSettingsToApply)
						{
							SetFont(node, fontSetting);
						}
					});
				}
			});
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void InitializeAvailablePages(System.Collections.Generic.IEnumerable<Page> pages)
		{
			pageSelectionListBox.BeginUpdate();
			pageSelectionListBox.Items.Clear();
			// The list shows each page's Title property; BeginUpdate/EndUpdate stop it from
			// redrawing after every added page.
			pageSelectionListBox.DisplayMember = "Title";

			foreach (var page in pages)
			{
				pageSelectionListBox.Items.Add(page);
			}

			pageSelectionListBox.EndUpdate();
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			// okButton's DialogResult is OK, so the form closes once this handler returns.
			ApplyFontSettingsToDocument(fontSettings);
		}

		private void PageSelectionListBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			SetEnabledState();
		}

		private void SelectedPagesRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			SetEnabledState();
		}

		/// <summary>
		/// The list is usable only in selected-pages mode, and there OK stays disabled until at
		/// least one page is highlighted; the other two modes always have a target.
		/// </summary>
		private void SetEnabledState()
		{
			bool enabled = selectedPagesRadioButton.Checked;
			pageSelectionListBox.Enabled = enabled;

			if (enabled)
			{
				okButton.Enabled = (pageSelectionListBox.SelectedItems.Count > 0);
			}
			else
			{
				okButton.Enabled = true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ApplyFontSettingsToDocumentDialog));
			this.applyToLabel = new Label();
			this.allPagesRadioButton = new RadioButton();
			this.currentPageRadioButton = new RadioButton();
			this.selectedPagesRadioButton = new RadioButton();
			this.pageSelectionListBox = new ToolTipListBox();
			this.helpButton = new Button();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.helpProvider = new DxpHelpProvider();
			this.SuspendLayout();
			// 
			// applyToLabel
			// 
			resources.ApplyResources(this.applyToLabel, "applyToLabel");
			this.applyToLabel.Name = "applyToLabel";
			// 
			// allPagesRadioButton
			// 
			resources.ApplyResources(this.allPagesRadioButton, "allPagesRadioButton");
			this.allPagesRadioButton.Checked = true;
			this.allPagesRadioButton.Name = "allPagesRadioButton";
			this.allPagesRadioButton.TabStop = true;
			this.allPagesRadioButton.UseVisualStyleBackColor = true;
			// 
			// currentPageRadioButton
			// 
			resources.ApplyResources(this.currentPageRadioButton, "currentPageRadioButton");
			this.currentPageRadioButton.Name = "currentPageRadioButton";
			this.currentPageRadioButton.TabStop = true;
			this.currentPageRadioButton.UseVisualStyleBackColor = true;
			// 
			// selectedPagesRadioButton
			// 
			resources.ApplyResources(this.selectedPagesRadioButton, "selectedPagesRadioButton");
			this.selectedPagesRadioButton.Name = "selectedPagesRadioButton";
			this.selectedPagesRadioButton.UseVisualStyleBackColor = true;
			this.selectedPagesRadioButton.CheckedChanged += new EventHandler(this.SelectedPagesRadioButtonCheckedChanged);
			// 
			// pageSelectionListBox
			// 
			resources.ApplyResources(this.pageSelectionListBox, "pageSelectionListBox");
			this.pageSelectionListBox.FormattingEnabled = true;
			this.pageSelectionListBox.Name = "pageSelectionListBox";
			this.pageSelectionListBox.SelectionMode = SelectionMode.MultiExtended;
			this.pageSelectionListBox.SelectedIndexChanged += new EventHandler(this.PageSelectionListBoxSelectedIndexChanged);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.HelpButtonClick);
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.OkButtonClick);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// ApplyFontSettingsToDocumentDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.pageSelectionListBox);
			this.Controls.Add(this.selectedPagesRadioButton);
			this.Controls.Add(this.currentPageRadioButton);
			this.Controls.Add(this.allPagesRadioButton);
			this.Controls.Add(this.applyToLabel);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ApplyFontSettingsToDocumentDialog";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
