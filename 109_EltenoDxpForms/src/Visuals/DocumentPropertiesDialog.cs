/*
 * A dialog for editing one document's settings: page navigation, bar placement, visualization area
 * size, markings, filtering schemes, library and preview properties, bookmark and comment
 * permissions, and script trust. The constructor loads the current values into the controls and
 * then begins an aggregated transaction. A few handlers write to the document as soon as a control
 * changes. Markings, filterings, navigation, bar placement and library properties stay in the
 * controls until OK runs ApplyChanges and commits. List items carry their original selection, so
 * ApplyChanges can tell kept, renamed, added and removed entries apart, and closing with any
 * result but OK rolls the transaction back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Framework.Scripting;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Visuals
{

	/// <summary>
	/// All state comes from the Document passed to the public constructor; the parameterless
	/// constructor only builds the controls.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class DocumentPropertiesDialog : Form
	{
		/// <summary>
		/// Same object as document.Data; markings, filterings and all other selections are read
		/// from it and written back to it.
		/// </summary>
		private readonly DataManager dataManager;
		private readonly Document document;
		/// <summary>
		/// Begun near the end of the constructor. OkButton_Click commits it after ApplyChanges, and
		/// FormClosing rolls it back when DialogResult is not OK.
		/// </summary>
		private readonly AggregatedTransactionHandle transaction;

		/// <summary>
		/// Filled in Load and reused on every tab switch, so access keys stay unique across tab
		/// pages.
		/// </summary>
		private Set<char> accessKeys;
		/// <summary>
		/// Names of every selection that is neither a marking nor a filtering; this dialog cannot
		/// change those, so the list is built once.
		/// </summary>
		private List<string> takenNamesOutside;

		/// <summary>
		/// Set from the license check in the constructor; when false the Scripts tab is removed.
		/// </summary>
		private bool isAuthorScriptsEnabled;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
		private System.Windows.Forms.TabPage advancedTabPage;
		private System.Windows.Forms.TabPage filterSchemeTabPage;
		private System.Windows.Forms.CheckBox filteringSchemeMenuCheckbox;
		private Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox filteringsListBox;
		private System.Windows.Forms.Label filteringsLabel;
		private System.Windows.Forms.Button addFilteringButton;
		private System.Windows.Forms.Button editFilteringButton;
		private System.Windows.Forms.Button removeFilteringButton;
		private System.Windows.Forms.TabPage generalTabPage;
		private System.Windows.Forms.RadioButton fullTitleRadioButton;
		private System.Windows.Forms.RadioButton numberedRadioButton;
		private System.Windows.Forms.Label pageNavigationLabel;
		private System.Windows.Forms.TabControl documentPropertiesTabControl;
		private Elteno.Dxp.Forms.Data.DataProperties.DataPropertiesControl dataPropertiesControl;
		private System.Windows.Forms.Label AnalysisPropertyLabel;
		private System.Windows.Forms.TabPage markingsTabPage;
		private System.Windows.Forms.Button removeMarkingButton;
		private System.Windows.Forms.Button editMarkingButton;
		private System.Windows.Forms.Button defaultMarkingButton;
		private System.Windows.Forms.Button addMarkingButton;
		private System.Windows.Forms.Label markingsLabel;
		private System.Windows.Forms.TextBox keywordsTextBox;
		private System.Windows.Forms.Label keywordsLabel;
		private System.Windows.Forms.Label descriptionLabel;
		private ColorAndTextListBox markingsListBox;
		private DxpHelpProvider helpProvider;
		private System.Windows.Forms.TabPage libraryTabPage;
		private System.Windows.Forms.PictureBox previewPictureBox;
		private System.Windows.Forms.Label previewLabel;
		private System.Windows.Forms.CheckBox allowBookmarksCheckBox;
		private System.Windows.Forms.ComboBox bookmarkPermissionsComboBox;
		private System.Windows.Forms.CheckBox allowResumeCheckBox;
		private System.Windows.Forms.Button previewBrowseButton;
		private System.Windows.Forms.TextBox webPlayerUrlTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox libraryUrlTextBox;
		private System.Windows.Forms.Label libraryUrlLabel;
		private System.Windows.Forms.ComboBox visualizationAreaSizeComboBox;
		private System.Windows.Forms.Label visualizationAreaSizeLabel;
		private System.Windows.Forms.ComboBox previewModeComboBox;
		private System.Windows.Forms.Label currentPreviewImageLabel;
		private System.Windows.Forms.CheckBox useOldStyleTooltipsCheckBox;
		private System.Windows.Forms.RadioButton noPageNavigationRadioButton;
		private System.Windows.Forms.CheckBox autoHideTableScrollbars;
		private Elteno.Dxp.Forms.Application.MultilineTextbox descriptionTextBox;
		private System.Windows.Forms.TabPage scriptsTabPage;
		private System.Windows.Forms.TabControl scriptsTabControl;
		private System.Windows.Forms.TabPage ironPythonTabPage;
		private System.Windows.Forms.TabPage javaScriptTabPage;
		private System.Windows.Forms.CheckBox showRelatedDataTablesIndicatorsCheckBox;
		private System.Windows.Forms.CheckBox allowCommentsCheckBox;
		private System.Windows.Forms.CheckBox multipleViewsEnabledCheckBox;
		private System.Windows.Forms.CheckBox oldVersionHistoryCheckBox;
		private System.Windows.Forms.RadioButton offPageNavigationRadioButton;
		private System.Windows.Forms.Button compatibilityButton;
		private System.Windows.Forms.CheckBox barPlacementStatusCheckBox;
		private System.Windows.Forms.CheckBox barPlacementNavigationCheckBox;

		/// <summary>
		/// InitTakenNames runs before any add or edit dialog can need it, and UpdateButtons runs
		/// only after both list boxes are filled, so the button states match their contents.
		/// </summary>
		public DocumentPropertiesDialog(Document document)
			: this()
		{
			Robustness.ValidateArgumentNotNull("document", document);
			this.document = document;
			this.dataManager = this.document.Data;
			// FilteringItem entries are displayed through their Name property.
			filteringsListBox.DisplayMember = "Name";
			InitPageNavigation();
			InitTakenNames();
			InitMarkingsListBox();
			InitFilteringsListBox();
			InitAnalysisProperties();
			InitVisualizationAreaSizes(document.Pages.VisualizationAreaSize.Size);
			InitBarPlacement();
			InitTooltipStyle();
			InitShowRelatedDataTablesIndicators();
			dataPropertiesControl.Init(document);
			filteringSchemeMenuCheckbox.Checked = document.FilteringSchemes.FilteringSchemeMenuVisible;
			multipleViewsEnabledCheckBox.Checked = document.MultipleViewsEnabled;
			Elteno.Dxp.Framework.License.LicenseManager licenseManager = document.Context.GetService<Elteno.Dxp.Framework.License.LicenseManager>();
			// The Scripts tab contents are built only when the license enables author scripts.
			isAuthorScriptsEnabled = licenseManager.IsEnabled(CustomLicense.Functions.AuthorScripts);
			if (isAuthorScriptsEnabled)
			{
				var scriptManager = document.ScriptManager;
				
				var scriptTabBaseTitle = scriptsTabPage.Text;

				// Untrusted script count for each language tab; the outer Scripts tab title shows
				// their sum. Example: 2 unapproved IronPython scripts and 1 JavaScript script give
				// the inner tabs counts 2 and 1 and the outer tab 3. A total of 0 restores the
				// plain titles.
				var untrustedCountPerTabPage = new Dictionary<TabPage, int>();

				// Puts a script selector for one language on its tab and keeps that tab's title in
				// step with the number of scripts that are neither approved nor trusted.
				Action<TabPage, ScriptLanguage> addTabPageContents = (tabPage, language) =>
				{
					var scriptSelector = new ScriptSelectorControl(scriptManager, language)
					{
						Dock = DockStyle.Fill,
						AutoSizeMode = AutoSizeMode.GrowAndShrink
					};
					scriptSelector.HideParameterValues();
					tabPage.Controls.Add(scriptSelector);
					// Captured once, so every update formats from the plain title and never from a
					// title that already holds a count.
					var baseTitle = tabPage.Text;
					Action updateTitle = () =>
					{
						// Recounted from the script manager on each change rather than adjusted,
						// so the count matches whatever the selector changed.
						var count = scriptManager.GetManagedScripts().Count(s => language.Equals(s.ScriptDefinition.Language) && !s.IsApprovedOrTrusted());
						tabPage.Text = count == 0
							? baseTitle
							: Localization.Format(Properties.Resources.DocumentPropertiesDialogNotTrustedScriptsTabTitle,
								baseTitle, count);
						untrustedCountPerTabPage[tabPage] = count;
						var cumulativeCount = untrustedCountPerTabPage.Values.Sum();
						scriptsTabPage.Text = cumulativeCount == 0
							? scriptTabBaseTitle
							: Localization.Format(Properties.Resources.DocumentPropertiesDialogNotTrustedScriptsTabTitle,
								scriptTabBaseTitle, cumulativeCount);
					};
					scriptSelector.ConfigurationChanged += (sender, args) => updateTitle();
					// Called once now so the titles show counts before any change event fires.
					updateTitle();
				};

				addTabPageContents(ironPythonTabPage, ScriptLanguage.DefaultIronPythonVersion);
				addTabPageContents(javaScriptTabPage, ScriptLanguage.JavaScript);
			}
			else
			{
				documentPropertiesTabControl.TabPages.Remove(scriptsTabPage);
			}

			UpdateButtons();
			// Started only after the controls hold their initial values.
			transaction = document.Transactions.BeginAggregatedTransaction();
			autoHideTableScrollbars.Checked = document.AutoHideTableScrollbars;
			// Wired here, after Checked is set, so loading the initial value does not write back
			// to the document; from now on each toggle writes straight to the document.
			autoHideTableScrollbars.CheckedChanged += AutoHideTableScrollbarsCheckedChanged;

			var connService = document.Context.GetService<ConnectivityService>();
			// A serverless connectivity service drops the Library tab; a missing service keeps it.
			if (connService != null && connService.Serverless)
			{
				documentPropertiesTabControl.TabPages.Remove(libraryTabPage);
			}
		}

		private DocumentPropertiesDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// SelectTab raises SelectedIndexChanged, which in turn updates the help keyword for the
		/// filtering tab.
		/// </summary>
		public void ShowFilteringSchemesTab()
		{
			documentPropertiesTabControl.SelectTab(filterSchemeTabPage);
		}

		/// <summary>
		/// Removes every selected item, then selects the item now at the first removed position, or
		/// the last item if that position is past the end. Example: items A to E with B and D
		/// selected removes D, then B, leaving A C E, and selects index 1, which is C. Expects at
		/// least one selected item; the remove buttons are enabled only in that case.
		/// </summary>
		private static void RemoveSelectedIndices(ListBox listBox)
		{
			ListBox.SelectedIndexCollection selectedIndices = listBox.SelectedIndices;
			int previousSelectedIndex = selectedIndices[0];
			// Walks backwards so that removing an item does not shift the indices still waiting to
			// be removed.
			for (int i = selectedIndices.Count - 1; i >= 0; i--)
			{
				listBox.Items.RemoveAt(selectedIndices[i]);
			}
			listBox.SelectedIndex = previousSelectedIndex < listBox.Items.Count ?
				previousSelectedIndex : listBox.Items.Count - 1;
		}

		/// <summary>
		/// The suggested name is made unique against all taken names. The new item has no
		/// DataSelection, which ApplyFilteringChanges treats as a filtering to create.
		/// </summary>
		private void AddFilteringButton_Click(object sender, EventArgs e)
		{
			var filteringDialog = new Elteno.Dxp.Forms.Framework.FilteringDialog(
				Elteno.Dxp.Forms.Framework.FilteringDialog.DialogMode.Add,
				GetUniqueName(Elteno.Dxp.Forms.Properties.Resources.FilteringTitleBasic),
				GetTakenNames());
			if (filteringDialog.ShowDialog(this) == DialogResult.OK)
			{
				var itemIndex = filteringsListBox.Items.Add(new FilteringItem(filteringDialog.FilteringName));
				// Clears the multi-selection first, so only the new item ends up selected.
				filteringsListBox.ClearSelected();
				filteringsListBox.SelectedIndex = itemIndex;
			}
		}

		private void AddMarkingButton_Click(object sender, EventArgs e)
		{
			// Colors of the listed markings, passed to ColorPalette.SelectColor along with the
			// marking palette to pick the suggested color.
			var usedColors = new List<Color>(markingsListBox.Items.Count);
			foreach (ColorAndTextItem item in markingsListBox.Items)
			{
				usedColors.Add(item.Color);
			}
			var markingDialog = new Elteno.Dxp.Forms.Framework.MarkingDialog(
				Elteno.Dxp.Forms.Framework.MarkingDialog.DialogMode.Add,
				ColorPalette.SelectColor(ColorPalette.MarkingPaletteColors, usedColors),
				GetUniqueName(DataSelectionHelper.MarkingTitleBasic),
				ColorPalette.MarkingPaletteColors, GetTakenNames());
			if (markingDialog.ShowDialog(this) == DialogResult.OK)
			{

				// A null Tag marks this item as new for ApplyMarkingChanges.
				var itemIndex = markingsListBox.Items.Add(new ColorAndTextItem(
					markingDialog.MarkingColor, markingDialog.MarkingName, null));
				markingsListBox.ClearSelected();
				markingsListBox.SelectedIndex = itemIndex;
			}
		}

		private void AllowBookmarksCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			bookmarkPermissionsComboBox.Enabled = allowBookmarksCheckBox.Checked;
		}

		/// <summary>
		/// Runs last in ApplyChanges. ApplyChanges may run inside the progress service's delegate,
		/// which is why the helpers called here read combo box indices through Invoke.
		/// </summary>
		private void ApplyAnalysisPropertiesChanges()
		{
			AnalysisLibraryProperties.SetDocumentProperties(document, descriptionTextBox.Text, keywordsTextBox.Text,
				allowResumeCheckBox.Checked, oldVersionHistoryCheckBox.Checked);
			ApplyPreviewProperties();
			ApplyBookmarkPermissions();
			ApplyCommentsPermissions();
		}

		private void ApplyBookmarkPermissions()
		{
			// With bookmarks unchecked, both levels stay at the enum's zero value.
			BookmarkPermissions.Level privateLevel = 0;
			BookmarkPermissions.Level publicLevel = 0;
			if (allowBookmarksCheckBox.Checked)
			{
				//bookmarkPermissionsComboBox.SelectedIndex throws if called from another thread.
				var selectedIndex = -1;
				Invoke((Executor)delegate { selectedIndex = bookmarkPermissionsComboBox.SelectedIndex; });
				// Combo index to levels: 0 gives private read/write and public disabled, 1 gives
				// private read/write and public read, 2 gives both read, and 3 gives both
				// read/write. Any other index leaves both at zero.
				switch (selectedIndex)
				{
					case 0:
						privateLevel = BookmarkPermissions.Level.RequiresReadAndWriteAccess;
						publicLevel = BookmarkPermissions.Level.Disabled;
						break;
					case 1:
						privateLevel = BookmarkPermissions.Level.RequiresReadAndWriteAccess;
						publicLevel = BookmarkPermissions.Level.RequiresReadAccess;
						break;
					case 2:
						privateLevel = BookmarkPermissions.Level.RequiresReadAccess;
						publicLevel = BookmarkPermissions.Level.RequiresReadAccess;
						break;
					case 3:
						privateLevel = BookmarkPermissions.Level.RequiresReadAndWriteAccess;
						publicLevel = BookmarkPermissions.Level.RequiresReadAndWriteAccess;
						break;
				}
			}
			BookmarkPermissions.SetRequiredPermissions(document, privateLevel, publicLevel);
		}

		private void ApplyCommentsPermissions()
		{
			// Turning comments off also hides them through the BookmarkManager, on the UI thread.
			var level = BookmarkPermissions.Level.Disabled;
			if (allowCommentsCheckBox.Checked)
			{
				level = BookmarkPermissions.Level.RequiresReadAndWriteAccess;
			}
			else
			{
				var bookmarkManager = document.Context.GetService<BookmarkManager>();
				Invoke((Executor)delegate { bookmarkManager.CommentsVisible = false; });
			}
			BookmarkPermissions.SetRequiredCommentsPermissions(document, level);
		}

		/// <summary>
		/// Each navigation branch writes and logs only when the chosen mode differs from the
		/// current one, so confirming without changes logs nothing for navigation. Only one radio
		/// button is checked at a time, so at most one branch runs.
		/// </summary>
		private void ApplyChanges()
		{
			if (fullTitleRadioButton.Checked && document.PageManager.NavigationMode != PageNavigationMode.Tabs)
			{
				document.PageManager.NavigationMode = PageNavigationMode.Tabs;
				AnalysisApplication.LogAction(AnalysisAction.PageNavigationMode, true, "titledTabs", null, "documentPropertiesDialog");
			}
			else if (numberedRadioButton.Checked && document.PageManager.NavigationMode != PageNavigationMode.Links)
			{
				document.PageManager.NavigationMode = PageNavigationMode.Links;
				AnalysisApplication.LogAction(AnalysisAction.PageNavigationMode, true, "stepByStep", null, "documentPropertiesDialog");
			}
			else if (noPageNavigationRadioButton.Checked && document.PageManager.NavigationMode != PageNavigationMode.None)
			{
				document.PageManager.NavigationMode = PageNavigationMode.None;
				AnalysisApplication.LogAction(AnalysisAction.PageNavigationMode, true, "historyArrows", null, "documentPropertiesDialog");
			}
			else if (offPageNavigationRadioButton.Checked && document.PageManager.NavigationMode != PageNavigationMode.Off)
			{
				document.PageManager.NavigationMode = PageNavigationMode.Off;
				AnalysisApplication.LogAction(AnalysisAction.PageNavigationMode, true, "off", null, "documentPropertiesDialog");
			}

			document.FilteringSchemes.FilteringSchemeMenuVisible = filteringSchemeMenuCheckbox.Checked;
			document.MultipleViewsEnabled = multipleViewsEnabledCheckBox.Checked;

			// Markings are applied before filterings, each in its own transaction, and library
			// properties come last.
			ApplyBarPlacementChanges();
			ApplyMarkingChanges();
			ApplyFilteringChanges();
			ApplyAnalysisPropertiesChanges();
		}

		private void ApplyFilteringChanges()
		{
			// Renamed and new filterings first take unique GUID names, removals happen next, and
			// only then do the temporary names become final. This way a rename that takes a name
			// still held by another filtering, or by one being removed, never collides part way.
			// Example: swapping F1 and F2 renames them to g1 and g2, then g1 to F2 and g2 to F1.
			dataManager.Transactions.ExecuteTransaction(delegate
			{
				var oldNewNameDictionary = new Dictionary<string, string>();
				var dataFilteringSelectionsToRemove = new List<DataFilteringSelection>();
				foreach (var selection in dataManager.Filterings)
				{
					// Matched by DataSelection reference, so a renamed item still finds its
					// selection; null means the user removed it.
					var item = GetFilteringItemForSelection(selection);
					if (item == null)
					{
						dataFilteringSelectionsToRemove.Add(selection);
					}
					else if (selection.Name != item.Name)
					{
						var tempName = Guid.NewGuid().ToString();
						oldNewNameDictionary.Add(tempName, item.Name);
						selection.Name = tempName;
					}
				}

				foreach (var item in filteringsListBox.Items)
				{
					var filteringItem = item as FilteringItem;
					// Items with no DataSelection were added in this dialog session.
					if (filteringItem != null && filteringItem.DataSelection == null)
					{
						var tempName = Guid.NewGuid().ToString();
						var selection = dataManager.Filterings.Add(tempName);
						oldNewNameDictionary.Add(tempName, filteringItem.Name);
						selection.Name = tempName;
					}
				}

				foreach (var dataFilteringSelection in dataFilteringSelectionsToRemove)
				{
					dataManager.Filterings.Remove(dataFilteringSelection);
				}

				foreach (var tempName in oldNewNameDictionary.Keys)
				{
					dataManager.Filterings[tempName].Name = oldNewNameDictionary[tempName];
				}
			});
		}

		private void ApplyMarkingChanges()
		{
			// Existing markings keep their selection object through the Tag. Their colors are
			// copied across, their names go through GUID temporaries as filterings do, and the
			// item flagged Default becomes DefaultMarkingReference.
			using (TransactionHandle transaction = document.BeginInternalTransaction())
			{
				var oldNewNameDictionary = new Dictionary<string, string>();
				var dataMarkingSelectionsToRemove = new List<DataMarkingSelection>();
				foreach (DataMarkingSelection dataMarkingSelection in dataManager.Markings)
				{
					// -1 means no list item has this selection as its Tag, so it was removed.
					int index = markingsListBox.GetIndexByTag(dataMarkingSelection);
					if (index == -1)
					{
						dataMarkingSelectionsToRemove.Add(dataMarkingSelection);
					}
					else
					{
						ColorAndTextItem item = (ColorAndTextItem)markingsListBox.Items[index];
						dataMarkingSelection.Color = item.Color;
						if (dataMarkingSelection.Name != item.Text)
						{
							var tempName = Guid.NewGuid().ToString();
							oldNewNameDictionary.Add(tempName, item.Text);
							dataMarkingSelection.Name = tempName;
						}
						if (item.Default)
						{
							dataManager.Markings.DefaultMarkingReference = dataMarkingSelection;
						}
					}
				}
				// A null Tag means the marking was added in this session.
				foreach (ColorAndTextItem item in markingsListBox.Items)
				{
					if (item.Tag == null)
					{
						var tempName = Guid.NewGuid().ToString();
						var selection = dataManager.Markings.Add(tempName);
						oldNewNameDictionary.Add(tempName, item.Text);
						selection.Name = tempName;
						selection.Color = item.Color;
						if (item.Default)
						{
							dataManager.Markings.DefaultMarkingReference = selection;
						}
					}
				}
				// Removals run before the final renames, so a new or renamed marking can take the
				// name of a removed one.
				foreach (DataMarkingSelection dataMarkingSelection in dataMarkingSelectionsToRemove)
				{
					dataManager.Markings.Remove(dataMarkingSelection);
				}
				foreach (var tempName in oldNewNameDictionary.Keys)
				{
					dataManager.Markings[tempName].Name = oldNewNameDictionary[tempName];
				}
				// Commit is flagged only after every step above has run.
				transaction.FlagForCommit();
			}
		}

		/// <summary>
		/// Only Manual mode passes the picture box image; NotAllowed and Automatic pass no image,
		/// and an index of -1 keeps Automatic.
		/// </summary>
		private void ApplyPreviewProperties()
		{
			var mode = LibraryPreviews.Mode.Automatic;
			Image image = null;

			var selectedIndex = -1;
			//previewModeComboBox.SelectedIndex throws if called from another thread.
			Invoke((Executor)delegate { selectedIndex = previewModeComboBox.SelectedIndex; });
			switch (selectedIndex)
			{
				case 0:
					mode = LibraryPreviews.Mode.NotAllowed;
					break;
				case 1:
					mode = LibraryPreviews.Mode.Automatic;
					break;
				case 2:
					mode = LibraryPreviews.Mode.Manual;
					image = previewPictureBox.Image;
					break;
			}

			using (SfImage sfImage = image.ConvertToSfImage(false))
			{
				LibraryPreviews.SetPreviewDocumentProperties(document, mode, sfImage);
			}
		}

		/// <summary>
		/// Writes and logs each bar placement only when it differs from the document, logging the
		/// new position as top or bottom.
		/// </summary>
		private void ApplyBarPlacementChanges()
		{
			if (document.PageManager.NavBarOnTop != barPlacementNavigationCheckBox.Checked)
			{
				document.PageManager.NavBarOnTop = barPlacementNavigationCheckBox.Checked;
				AnalysisApplication.LogAction(AnalysisAction.PageNavigation, true, document.PageManager.NavBarOnTop ? "top" : "bottom",
					null, "documentPropertiesDialog");
			}

			if (document.PageManager.StatusBarOnTop != barPlacementStatusCheckBox.Checked)
			{
				document.PageManager.StatusBarOnTop = barPlacementStatusCheckBox.Checked;
				AnalysisApplication.LogAction(AnalysisAction.StatusBar, true, document.PageManager.StatusBarOnTop ? "top" : "bottom",
					null, "documentPropertiesDialog");
			}
		}

		/// <summary>
		/// Writes immediately rather than waiting for OK; closing without OK rolls back the
		/// aggregated transaction.
		/// </summary>
		private void AutoHideTableScrollbarsCheckedChanged(object sender, EventArgs e)
		{
			document.AutoHideTableScrollbars = autoHideTableScrollbars.Checked;
		}

		/// <summary>
		/// UpdateButtons reruns the selection handler, so the Default button turns off for the item
		/// that is now default.
		/// </summary>
		private void DefaultMarkingButton_Click(object sender, EventArgs e)
		{
			markingsListBox.SetDefaultItem(markingsListBox.SelectedIndex);
			UpdateButtons();
		}

		/// <summary>
		/// Access keys are assigned once the form has loaded; UpdateHelpProvider handles tab pages
		/// again on each tab switch.
		/// </summary>
		private void DocumentPropertiesDialogLoad(object sender, EventArgs e)
		{
			accessKeys = AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this);
			AccessKeyHelper.HandleDuplicateAndMissingAccessKeysForTabControl(this, accessKeys, documentPropertiesTabControl);
		}

		/// <summary>
		/// Cancel, the close box and a canceled OkButton_Click all arrive here with a result other
		/// than OK, and the aggregated transaction is rolled back.
		/// </summary>
		private void DocumentPropertiesDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (this.DialogResult != DialogResult.OK)
			{
				transaction.Rollback();
			}
		}

		private void DocumentPropertiesTabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateHelpProvider();
		}

		/// <summary>
		/// Reassigns access keys for the newly shown tab page, then picks that tab's help keyword;
		/// any tab not listed falls back to the General tab's keyword.
		/// </summary>
		private void UpdateHelpProvider()
		{
			AccessKeyHelper.HandleDuplicateAndMissingAccessKeysForTabControl(this, accessKeys, documentPropertiesTabControl);
			if (documentPropertiesTabControl.SelectedTab == generalTabPage)
			{
				helpProvider.SetHelpKeyword(this, "206000");
			}
			else if (documentPropertiesTabControl.SelectedTab == filterSchemeTabPage)
			{
				helpProvider.SetHelpKeyword(this, "206001");
			}
			else if (documentPropertiesTabControl.SelectedTab == advancedTabPage)
			{
				helpProvider.SetHelpKeyword(this, "206002");
			}
			else if (documentPropertiesTabControl.SelectedTab == markingsTabPage)
			{
				helpProvider.SetHelpKeyword(this, "206004");
			}
			else if (documentPropertiesTabControl.SelectedTab == libraryTabPage)
			{
				helpProvider.SetHelpKeyword(this, "206006");
			}
			else if (documentPropertiesTabControl.SelectedTab == scriptsTabPage)
			{
				helpProvider.SetHelpKeyword(this, "206009");
			}
			else
			{
				helpProvider.SetHelpKeyword(this, "206000");
			}
		}

		/// <summary>
		/// The edited item is replaced rather than changed. It keeps its DataSelection, so
		/// ApplyFilteringChanges renames the existing filtering instead of creating a new one.
		/// Layout is suspended so the remove and insert show as one change.
		/// </summary>
		private void EditFilteringButton_Click(object sender, EventArgs e)
		{
			// Edit is enabled only when exactly one item is selected, so index 0 is that item.
			var item = (FilteringItem)filteringsListBox.SelectedItems[0];

			var filteringDialog = new Elteno.Dxp.Forms.Framework.FilteringDialog(
				Elteno.Dxp.Forms.Framework.FilteringDialog.DialogMode.Edit, item.Name, GetTakenNames());
			if (filteringDialog.ShowDialog(this) == DialogResult.OK)
			{
				filteringsListBox.SuspendLayout();
				int selectedIndex = filteringsListBox.SelectedIndex;
				var newItem = new FilteringItem(filteringDialog.FilteringName, item.DataSelection);
				filteringsListBox.Items.Remove(item);
				filteringsListBox.Items.Insert(selectedIndex, newItem);
				filteringsListBox.SelectedIndex = selectedIndex;
				filteringsListBox.ResumeLayout();
				filteringsListBox.Invalidate();
			}
		}

		private void EditMarkingButton_Click(object sender, EventArgs e)
		{
			// Edit is enabled only for a single selection, so index 0 is the marking being edited.
			var item = (ColorAndTextItem)markingsListBox.SelectedItems[0];

			var markingDialog = new Elteno.Dxp.Forms.Framework.MarkingDialog(
				Elteno.Dxp.Forms.Framework.MarkingDialog.DialogMode.Edit, item.Color, item.Text,
				ColorPalette.MarkingPaletteColors, GetTakenNames());
			if (markingDialog.ShowDialog(this) == DialogResult.OK)
			{
				// Changes the item in place; its Tag still points to the original selection.
				item.Color = markingDialog.MarkingColor;
				item.Text = markingDialog.MarkingName;
				//refreshed only on move
				markingsListBox.Refresh();
			}
		}

		private void FilteringsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Remove needs at least one selected item and must leave at least one filtering.
			// Example: with 3 items, 2 selected enables Remove, but 3 selected disables it.
			var selectedItemsCount = filteringsListBox.SelectedIndices.Count;
			var allItemsAreSelected = selectedItemsCount == filteringsListBox.Items.Count;
			editFilteringButton.Enabled = (selectedItemsCount == 1);
			removeFilteringButton.Enabled = (selectedItemsCount > 0)
				&& (filteringsListBox.Items.Count > 1)
				&& !allItemsAreSelected; // Need at least one available filterings.
		}

		private void FilteringsListBox_DoubleClick(object sender, EventArgs e)
		{
			editFilteringButton.PerformClick();
		}

		/// <summary>
		/// Returns the list item holding this exact selection by reference, or null when no item
		/// holds it.
		/// </summary>
		private FilteringItem GetFilteringItemForSelection(DataSelection dataSelection)
		{
			foreach (var item in filteringsListBox.Items)
			{
				var filteringItem = item as FilteringItem;
				if (filteringItem != null && filteringItem.DataSelection != null && filteringItem.DataSelection == dataSelection)
				{
					return filteringItem;
				}
			}
			return null;
		}

		/// <summary>
		/// All names a new or renamed marking or filtering must avoid: other selections plus every
		/// name now in both list boxes, including additions and renames not yet applied.
		/// </summary>
		private IList<string> GetTakenNames()
		{
			var takenNames = new List<string>(takenNamesOutside.Count + markingsListBox.Items.Count + filteringsListBox.Items.Count);
			takenNames.AddRange(takenNamesOutside);
			foreach (ColorAndTextItem item in markingsListBox.Items)
			{
				takenNames.Add(item.Text);
			}
			foreach (FilteringItem item in filteringsListBox.Items)
			{
				takenNames.Add(item.Name);
			}
			return takenNames;
		}

		/// <summary>
		/// The full taken list is passed, so pending names count as taken.
		/// </summary>
		private string GetUniqueName(string suggestedName)
		{
			return NameString.CreateUniqueName(suggestedName, GetTakenNames());
		}

		private void HelpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, HelpNavigator.TopicId, helpProvider.GetHelpKeyword(this));
		}

		private void InitAnalysisProperties()
		{
			descriptionTextBox.Text = AnalysisLibraryProperties.GetDocumentPropertyDescription(document);
			keywordsTextBox.Text = AnalysisLibraryProperties.GetDocumentPropertyKeywords(document);
			allowResumeCheckBox.Checked = AnalysisLibraryProperties.GetDocumentPropertyAllowWebPlayerResume(document);
			InitLibraryLinks();
			InitBookmarkPermissions();
			InitCommentsPermissions();
			// Setting the preview combo index here also raises
			// PreviewModeComboBox_SelectedIndexChanged, which sets the preview controls' enabled
			// state.
			InitPreview();
			InitLibraryVersion();
		}

		/// <summary>
		/// Reverses the mapping in ApplyBookmarkPermissions. The checkbox is checked if either
		/// level is not Disabled. The checks run in order: private read/write with public read
		/// gives 1, any other public read gives 2, public read/write gives 3, and everything else
		/// gives 0.
		/// </summary>
		private void InitBookmarkPermissions()
		{
			BookmarkPermissions.Level privateLevel = BookmarkPermissions.GetPrivatePermissions(document);
			BookmarkPermissions.Level publicLevel = BookmarkPermissions.GetPublicPermissions(document);
			allowBookmarksCheckBox.Checked = (privateLevel != BookmarkPermissions.Level.Disabled) || (publicLevel != BookmarkPermissions.Level.Disabled);
			int index = 0;
			if ((privateLevel == BookmarkPermissions.Level.RequiresReadAndWriteAccess) && (publicLevel == BookmarkPermissions.Level.RequiresReadAccess))
			{
				index = 1;
			}
			else if (publicLevel == BookmarkPermissions.Level.RequiresReadAccess)
			{
				index = 2;
			}
			else if (publicLevel == BookmarkPermissions.Level.RequiresReadAndWriteAccess)
			{
				index = 3;
			}
			bookmarkPermissionsComboBox.SelectedIndex = index;
		}

		private void InitCommentsPermissions()
		{
			BookmarkPermissions.Level commentsLevel = BookmarkPermissions.GetCommentsPermissions(document);
			allowCommentsCheckBox.Checked = commentsLevel != BookmarkPermissions.Level.Disabled;
		}

		/// <summary>
		/// Each item keeps its DataSelection, so later edits can be matched back to it.
		/// </summary>
		private void InitFilteringsListBox()
		{
			filteringsListBox.BeginUpdate();
			filteringsListBox.Items.Clear();
			foreach (var selection in dataManager.Filterings)
			{
				filteringsListBox.Items.Add(new FilteringItem(selection.Name, selection));
			}
			filteringsListBox.EndUpdate();
		}

		/// <summary>
		/// Three early exits leave both URL boxes disabled: the document is not saved to the
		/// library (italic placeholder text), the connectivity service is missing or offline, or no
		/// link can be created.
		/// </summary>
		private void InitLibraryLinks()
		{
			DocumentLocation documentLocation = document.Context.GetService<AnalysisApplication>().DocumentManager.DocumentSaveLocation;
			var connectivity = document.Context.GetService<ConnectivityService>();
			if (documentLocation.OriginType != DocumentLocationType.Library)
			{
				libraryUrlTextBox.Enabled = false;
				libraryUrlTextBox.Text = Properties.Resources.DocumentPropertiesDialog_NotSavedAsLibraryItem;
				libraryUrlTextBox.Font = new Font(libraryUrlTextBox.Font.FontFamily, libraryUrlTextBox.Font.Size, System.Drawing.FontStyle.Italic);
				webPlayerUrlTextBox.Enabled = false;
				webPlayerUrlTextBox.Text = Properties.Resources.DocumentPropertiesDialog_NotSavedAsLibraryItem;
				webPlayerUrlTextBox.Font = new Font(webPlayerUrlTextBox.Font.FontFamily, webPlayerUrlTextBox.Font.Size, System.Drawing.FontStyle.Italic);
				return;
			}
			if (connectivity == null || ! connectivity.IsOnline)
			{
				libraryUrlTextBox.Enabled = false;
				webPlayerUrlTextBox.Enabled = false;				
				return;
			}
			Uri documentUri;
			if (!MelbeNoLink.TryCreateLink(documentLocation, out MelbeNoLink melbeNoLink))
			{
				webPlayerUrlTextBox.Enabled = false;
				libraryUrlTextBox.Enabled = false;
				return;
			}
			documentUri = melbeNoLink.GetUri(MelbeNoLink.PreferredOutput.LibraryLink);
			// A null library URI leaves the box empty but enabled.
			libraryUrlTextBox.Text = documentUri != null ? documentUri.AbsoluteUri : string.Empty;
			documentUri = melbeNoLink.GetWebPlayerUrl(MelbeNoLink.PreferredOutput.WebPlayer);
			string uriString = documentUri != null ? documentUri.AbsoluteUri : null;
			if (uriString == null)
			{
				webPlayerUrlTextBox.Enabled = false;
				return;
			}
			webPlayerUrlTextBox.Text = uriString;
		}

		/// <summary>
		/// Decides whether the version history checkbox can be toggled, and its starting state.
		/// </summary>
		private void InitLibraryVersion()
		{
			DocumentLocation documentLocation = document.Context.GetService<AnalysisApplication>().DocumentManager.DocumentSaveLocation;
			if (documentLocation.OriginType == DocumentLocationType.Library)
			{
				InternalLibraryItemType.VersioningType? documentVersioning = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp)?.Versioning;
				if (documentVersioning == null || 
					documentVersioning.Value == InternalLibraryItemType.VersioningType.Full || 
					documentVersioning.Value == InternalLibraryItemType.VersioningType.DeletedVersionHistory)
				{
					// versioning not allowed, or already turned on. cannot toggle anymore.
					oldVersionHistoryCheckBox.Enabled = false;
					oldVersionHistoryCheckBox.Checked = false;
					return;
				}
				// A non-empty property wins, and only the exact string True checks the box.
				var propertyVal = document.Properties["elteno.versioning.enabled"] as string;
				if (!string.IsNullOrEmpty(propertyVal))
				{
					// property set explicitly
					oldVersionHistoryCheckBox.Enabled = true;
					oldVersionHistoryCheckBox.Checked = (propertyVal == "True");
					return;
				}

				// init based on item type versioning
				oldVersionHistoryCheckBox.Enabled = true;
				// Without the property, the box starts checked only for the OptOut versioning
				// type.
				oldVersionHistoryCheckBox.Checked =
					(documentVersioning.Value == InternalLibraryItemType.VersioningType.OptOut);
			}
			else
			{
				oldVersionHistoryCheckBox.Enabled = false;
				oldVersionHistoryCheckBox.Checked = false;
			}
		}
		/// <summary>
		/// Each item carries its selection as Tag and is flagged default when it is the document's
		/// DefaultMarkingReference.
		/// </summary>
		private void InitMarkingsListBox()
		{
			markingsListBox.BeginUpdate();
			markingsListBox.Items.Clear();
			DataMarkingSelection defaultMarkingSelection = document.Data.Markings.DefaultMarkingReference;
			foreach (DataMarkingSelection markingSelection in dataManager.Markings)
			{
				markingsListBox.Items.Add(new ColorAndTextItem(
					markingSelection.Color,
					markingSelection.Name,
					markingSelection, //tag - carried around to the next dialog.
					markingSelection == defaultMarkingSelection));
			}
			markingsListBox.EndUpdate();
		}

		/// <summary>
		/// Any mode other than Tabs, Links or None checks the Off button.
		/// </summary>
		private void InitPageNavigation()
		{
			if (document.PageManager.NavigationMode == PageNavigationMode.Tabs)
			{
				fullTitleRadioButton.Checked = true;
			}
			else if (document.PageManager.NavigationMode == PageNavigationMode.Links)
			{
				numberedRadioButton.Checked = true;
			}
			else if (document.PageManager.NavigationMode == PageNavigationMode.None)
			{
				noPageNavigationRadioButton.Checked = true;
			}
			else
			{
				offPageNavigationRadioButton.Checked = true;
			}
		}

		private void InitPreview()
		{
			previewPictureBox.Image = LibraryPreviews.GetDocumentPropertyPreviewImage(document).ConvertToSystemDrawing();
			LibraryPreviews.Mode mode = LibraryPreviews.GetDocumentPropertyPreviewMode(document);
			// Unknown modes fall back to the Automatic index, matching the default in
			// ApplyPreviewProperties.
			switch (mode)
			{
				case LibraryPreviews.Mode.NotAllowed:
					previewModeComboBox.SelectedIndex = 0;
					break;
				case LibraryPreviews.Mode.Automatic:
					previewModeComboBox.SelectedIndex = 1;
					break;
				case LibraryPreviews.Mode.Manual:
					previewModeComboBox.SelectedIndex = 2;
					break;
				default:
					previewModeComboBox.SelectedIndex = 1;
					break;
			}
		}

		private void InitTakenNames()
		{
			takenNamesOutside = new List<string>();
			foreach (DataSelection dataSelection in dataManager.AllSelections)
			{
				if (!(dataSelection is DataMarkingSelection) && !(dataSelection is DataFilteringSelection))
				{
					takenNamesOutside.Add(dataSelection.Name);
				}
			}
		}

		private void InitTooltipStyle()
		{
			var useOldStyle = document.StyleManager.TooltipStyle == TooltipStyle.DarkTextOnWhite;
			useOldStyleTooltipsCheckBox.Checked = useOldStyle;
		}

		private void InitShowRelatedDataTablesIndicators()
		{
			showRelatedDataTablesIndicatorsCheckBox.Checked = document.StyleManager.ShowRelatedDataTablesIndicators;
		}

		/// <summary>
		/// Rebuilds the size list in this order: fit to window, the preference presets, a
		/// saved-size entry when the current fixed size matches no preset, a saved-size entry for
		/// previous when it is neither a preset nor the current fixed size, and Custom last.
		/// Example: presets 800x600 and 1024x768 with a fixed 1280x1024 area give fit, 800x600,
		/// 1024x768, saved 1280x1024 (selected), Custom.
		/// </summary>
		private void InitVisualizationAreaSizes(Size previous)
		{
			visualizationAreaSizeComboBox.BeginUpdate();
			// Detached during the rebuild so that setting SelectedItem does not re-enter the
			// change handler and start another rebuild.
			visualizationAreaSizeComboBox.SelectedIndexChanged -= VisualizationAreaSizeComboBoxSelectedIndexChanged;
			try
			{
				visualizationAreaSizeComboBox.Items.Clear();

				VisualizationAreaSizeWrapper selected = null;
				var fitToWindowWrapper = new VisualizationAreaSizeWrapper();
				visualizationAreaSizeComboBox.Items.Add(fitToWindowWrapper);

				var actual = document.Pages.VisualizationAreaSize;
				Size actualSize = actual.Size;
				if (actual.FitToWindow)
				{
					selected = fitToWindowWrapper;
				}

				PreferenceManager preferences = document.Context.GetService<PreferenceManager>();
				var options = preferences.GetPreference<ApplicationPreferences>();
				foreach (var tuple in options.GetVisualizationAreaSizes)
				{
					var size = tuple.Item2;

					var sizeWrapper = new VisualizationAreaSizeWrapper(Localization.Format(tuple.Item1, size.Width, size.Height), size);
					visualizationAreaSizeComboBox.Items.Add(sizeWrapper);

					// Clearing previous here stops a preset size from being listed a second time.
					if (size.Equals(previous))
					{
						previous = Size.Empty;
					}

					// Only the first matching preset is selected, and only if fit to window did
					// not already claim the selection.
					if ((selected == null) && (actualSize == size))
					{
						selected = sizeWrapper;
					}
				}

				if (selected == null) // not set yet, add an extra entry.
				{
					fitToWindowWrapper = new VisualizationAreaSizeWrapper(
						Localization.Format(Properties.Resources.DocumentPropertiesDialog_VisualizationAreaSavedSize, actualSize.Width, actualSize.Height),
						actual.Size);
					visualizationAreaSizeComboBox.Items.Add(fitToWindowWrapper);
					selected = fitToWindowWrapper;
				}

				visualizationAreaSizeComboBox.SelectedItem = selected;

				if (previous != Size.Empty)
				{
					if (document.Pages.VisualizationAreaSize.FitToWindow || !previous.Equals(document.Pages.VisualizationAreaSize.Size))
					{
						// only add if not equal to selected
						fitToWindowWrapper = new VisualizationAreaSizeWrapper(
							Localization.Format(Properties.Resources.DocumentPropertiesDialog_VisualizationAreaSavedSize, previous.Width, previous.Height),
							previous);
						visualizationAreaSizeComboBox.Items.Add(fitToWindowWrapper);
					}
				}
				// Custom is added last in every rebuild; choosing it opens the size dialog in the
				// change handler.
				fitToWindowWrapper = new VisualizationAreaSizeWrapper();
				fitToWindowWrapper.IsCustom = true;
				visualizationAreaSizeComboBox.Items.Add(fitToWindowWrapper);
			}
			finally
			{
				visualizationAreaSizeComboBox.EndUpdate();
				visualizationAreaSizeComboBox.SelectedIndexChanged += VisualizationAreaSizeComboBoxSelectedIndexChanged;
			}
		}

		private void InitBarPlacement()
		{
			barPlacementNavigationCheckBox.Checked = document.PageManager.NavBarOnTop;
			barPlacementStatusCheckBox.Checked = document.PageManager.StatusBarOnTop;
		}

		private void MarkingsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			//Access the intrinsic SelectedIndices property instead of repeatedly creating new collections.
			ListBox.SelectedIndexCollection selectedIndexCollection = markingsListBox.SelectedIndices;
			var selectedItemsCount = selectedIndexCollection.Count;
			var singleSelected = (selectedItemsCount == 1);
			var someSelected = (selectedItemsCount > 0);
			var allItemsAreSelected = (selectedItemsCount == markingsListBox.Items.Count);
			editMarkingButton.Enabled = singleSelected;
			removeMarkingButton.Enabled = someSelected
				&& (markingsListBox.Items.Count > 1)
				&& !allItemsAreSelected; // Need at least one marking.
			// The index is read only when exactly one item is selected, because && short-circuits,
			// so an empty selection never indexes the collection.
			defaultMarkingButton.Enabled = singleSelected
				&& !((ColorAndTextItem)markingsListBox.Items[selectedIndexCollection[0]]).Default;
		}

		private void MarkingsListBox_DoubleClick(object sender, EventArgs e)
		{
			editMarkingButton.PerformClick();
		}

		/// <summary>
		/// With a progress service present, changes are applied and the transaction committed in
		/// one step. If CanceledException is thrown, nothing is committed and DialogResult becomes
		/// Cancel, so FormClosing rolls back.
		/// </summary>
		private void OkButton_Click(object sender, EventArgs e)
		{
			var service = document.Context.GetService<ProgressService>();
			if (service != null)
			{
				try
				{
					// With a progress operation already running, changes are applied directly
					// instead of starting another progress run.
					if (service.InProgress) //invoke without progress report
					{
						this.ApplyChanges();
						transaction.Commit();
					}
					else
					{
						service.ExecuteWithProgress(Properties.Resources.DocumentPropertiesDialog_ApplyTitle, 
							Properties.Resources.DocumentPropertiesDialog_ApplyDescription,
							delegate
						{
							this.ApplyChanges();
							transaction.Commit();
						});
					}
				}
				catch (CanceledException)
				{
					// did not apply changes
					this.DialogResult = DialogResult.Cancel;
					return;
				}
			}

			// Reached without applying anything when no progress service exists.
			this.DialogResult = DialogResult.OK;
		}

		private void PreviewBrowseButton_Click(object sender, EventArgs e)
		{
			Image preview = null;
			bool success = LoadFileHelper.LoadFile(
				Properties.Resources.Previews_BrowseDialogTitle,
				Properties.Resources.Previews_BrowseFileFilter,
				null, null, null, 
				delegate(LoadFileHelper.LoadCallbackParameters parameters)
				{
					if (parameters.Success)
					{
						preview = Elteno.Dxp.Forms.Application.Library.FormsLibraryPreviews.ScaleToPreview(parameters.Filename);
					}
				}, this);
			// A failed load clears the picture, because success is false.
			previewPictureBox.Image = success ? preview : null;
		}

		private void PreviewModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 0 hides the preview, 1 shows it without Browse, and 2 also enables Browse for
			// a manual image.
			switch (previewModeComboBox.SelectedIndex)
			{
				case 0:
					currentPreviewImageLabel.Enabled = false;
					previewPictureBox.Visible = false;
					previewPictureBox.Enabled = false;
					previewBrowseButton.Enabled = false;
					break;
				case 2:
					currentPreviewImageLabel.Enabled = true;
					previewPictureBox.Visible = true;
					previewPictureBox.Enabled = true;
					previewBrowseButton.Enabled = true;
					break;
				case 1:
					currentPreviewImageLabel.Enabled = true;
					previewPictureBox.Visible = true;
					previewPictureBox.Enabled = true;
					previewBrowseButton.Enabled = false;
					break;
			}
		}

		private void RemoveFilteringButton_Click(object sender, EventArgs e)
		{
			if (DataFormsUtilities.GetConfirmation(this, Properties.Resources.DocumentPropertiesDialog_DeleteFilteringConfirmation))
			{
				RemoveSelectedIndices(filteringsListBox);
			}
		}

		private void RemoveMarkingButton_Click(object sender, EventArgs e)
		{
			if (DataFormsUtilities.GetConfirmation(this, Properties.Resources.DocumentPropertiesDialog_DeleteMarkingConfirmation))
			{
				RemoveSelectedIndices(markingsListBox);
				// If the default marking was among those removed, the first remaining item becomes
				// default; the list cannot be empty here because Remove is disabled when every
				// item is selected.
				if (markingsListBox.GetDefaultItemIndex() == -1)
				{
					markingsListBox.SetDefaultItem(0);
				}
			}
		}

		private void UpdateButtons()
		{
			// Runs both selection handlers to sync the button states without a real selection
			// change.
			MarkingsListBox_SelectedIndexChanged(this, EventArgs.Empty);
			FilteringsListBox_SelectedIndexChanged(this, EventArgs.Empty);
		}

		private void UseOldStyleTooltipsCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			// Unchecked selects LightTextOnBlack; the style is written to the document at once.
			var style = TooltipStyle.LightTextOnBlack;
			if (useOldStyleTooltipsCheckBox.Checked)
				style = TooltipStyle.DarkTextOnWhite;
			document.TooltipStyle = style;
		}

		private void ShowRelatedDataTablesIndicatorsCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			document.StyleManager.ShowRelatedDataTablesIndicators = showRelatedDataTablesIndicatorsCheckBox.Checked;
		}

		/// <summary>
		/// Custom opens a size dialog seeded with the current fixed size, or with the active page's
		/// available area when fitting to window, or with 1024x768 when neither gives a size.
		/// </summary>
		private void VisualizationAreaSizeComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			var wrapper = (VisualizationAreaSizeWrapper)visualizationAreaSizeComboBox.SelectedItem;
			bool cancel = false;
			if (wrapper.IsCustom)
			{
				var max = new Size(1024, 768);
				var pageCollection = document.PageManager.Pages;
				if (!pageCollection.VisualizationAreaSize.FitToWindow)
				{
					var currentSize = pageCollection.VisualizationAreaSize.Size;
					if (!currentSize.IsEmpty)
					{
						max = currentSize;
					}
				}
				else
				{
					var activePage = document.ActivePageReference;
					if (activePage != null)
					{
						Size currentSize = activePage.GetAvailableVisualizationAreaSize();
						if (!currentSize.IsEmpty)
						{
							max = currentSize;
						}
					}
				}

				using (var dialog = new NewVisualizationSizeDialog())
				{
					dialog.SelectedSize = max;
					if (dialog.ShowDialog(this) == DialogResult.OK)
					{
						Rectangle r = SystemInformation.VirtualScreen;
						// Warns when the area exceeds twice the virtual screen area; the left side
						// is multiplied as double so large sizes cannot overflow int. Example: a
						// 1920x1080 virtual screen allows 4,147,200 pixels, so 2560x1800
						// (4,608,000) asks for confirmation.
						if ((dialog.SelectedSize.Height * (double)dialog.SelectedSize.Width) > (r.Height * r.Width * 2))
						{
							var result = MessageBox.Show(Properties.Resources.DocumentPropertiesDialog_LargeAreaSelectedMessage,
								Properties.Resources.DocumentPropertiesDialog_LargeAreaSelectedTitle,
								MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(this));
							if (result.Equals(DialogResult.No))
							{
								cancel = true;
							}
						}
						if (!cancel)
						{
							// Replaces the Custom entry with a fixed size, so the apply step below
							// sets Size.
							wrapper = new VisualizationAreaSizeWrapper("Custom size", dialog.SelectedSize);
						}	
					}
					else
					{
						cancel = true;
					}
				}
			}

			if (!cancel)
				AnalysisApplication.LogAction(AnalysisAction.CanvasSize, true, wrapper.Name, wrapper.Size.ToString(), null);
			// Read before the change and passed to the rebuild, so the old size stays selectable.
			var previous = document.Pages.VisualizationAreaSize.Size;

			// cancel is set only on the Custom path, so this applies every choice except a
			// canceled custom size.
			if (!wrapper.IsCustom || !cancel)
			{
				document.Pages.VisualizationAreaSize.FitToWindow = wrapper.FitToWindow;
				if (!wrapper.FitToWindow)
				{
					document.Pages.VisualizationAreaSize.Size = wrapper.Size;
				}
			}
			// Rebuilds in every case; after a canceled Custom this moves the selection back to the
			// entry matching the document's size.
			InitVisualizationAreaSizes(previous);
		}

		/// <summary>
		/// When confirmed, writes both flags straight to the document's compatibility settings,
		/// without waiting for OK.
		/// </summary>
		private void CompatibilityButtonClick(object sender, EventArgs e)
		{
			using (var compatibilityDialog = new DocumentCompatibilityDialog(document.Compatibility))
			{
				if (compatibilityDialog.ShowDialog(this) == DialogResult.OK)
				{
					document.Compatibility.UseLegacyLimitByMarkingBehavior = compatibilityDialog.UseLegacyDrillDownBehavior;
					document.Compatibility.UseLegacySerialDataLoading = compatibilityDialog.UseLegacySerialDataLoading;
				}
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

		/// <summary>
		/// Creates and lays out the controls and wires the handlers; OK and Cancel carry their
		/// DialogResult, so Cancel closes the form with no further code.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentPropertiesDialog));
			this.helpButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.advancedTabPage = new System.Windows.Forms.TabPage();
			this.AnalysisPropertyLabel = new System.Windows.Forms.Label();
			this.dataPropertiesControl = new Elteno.Dxp.Forms.Data.DataProperties.DataPropertiesControl();
			this.filterSchemeTabPage = new System.Windows.Forms.TabPage();
			this.filteringSchemeMenuCheckbox = new System.Windows.Forms.CheckBox();
			this.filteringsListBox = new Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox();
			this.filteringsLabel = new System.Windows.Forms.Label();
			this.addFilteringButton = new System.Windows.Forms.Button();
			this.editFilteringButton = new System.Windows.Forms.Button();
			this.removeFilteringButton = new System.Windows.Forms.Button();
			this.generalTabPage = new System.Windows.Forms.TabPage();
			this.barPlacementStatusCheckBox = new System.Windows.Forms.CheckBox();
			this.barPlacementNavigationCheckBox = new System.Windows.Forms.CheckBox();
			this.compatibilityButton = new System.Windows.Forms.Button();
			this.offPageNavigationRadioButton = new System.Windows.Forms.RadioButton();
			this.showRelatedDataTablesIndicatorsCheckBox = new System.Windows.Forms.CheckBox();
			this.autoHideTableScrollbars = new System.Windows.Forms.CheckBox();
			this.noPageNavigationRadioButton = new System.Windows.Forms.RadioButton();
			this.useOldStyleTooltipsCheckBox = new System.Windows.Forms.CheckBox();
			this.visualizationAreaSizeComboBox = new System.Windows.Forms.ComboBox();
			this.visualizationAreaSizeLabel = new System.Windows.Forms.Label();
			this.keywordsTextBox = new System.Windows.Forms.TextBox();
			this.keywordsLabel = new System.Windows.Forms.Label();
			this.descriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.fullTitleRadioButton = new System.Windows.Forms.RadioButton();
			this.numberedRadioButton = new System.Windows.Forms.RadioButton();
			this.pageNavigationLabel = new System.Windows.Forms.Label();
			this.documentPropertiesTabControl = new System.Windows.Forms.TabControl();
			this.libraryTabPage = new System.Windows.Forms.TabPage();
			this.multipleViewsEnabledCheckBox = new System.Windows.Forms.CheckBox();
			this.oldVersionHistoryCheckBox = new System.Windows.Forms.CheckBox();
			this.allowCommentsCheckBox = new System.Windows.Forms.CheckBox();
			this.currentPreviewImageLabel = new System.Windows.Forms.Label();
			this.previewModeComboBox = new System.Windows.Forms.ComboBox();
			this.webPlayerUrlTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.libraryUrlTextBox = new System.Windows.Forms.TextBox();
			this.libraryUrlLabel = new System.Windows.Forms.Label();
			this.previewBrowseButton = new System.Windows.Forms.Button();
			this.previewPictureBox = new System.Windows.Forms.PictureBox();
			this.previewLabel = new System.Windows.Forms.Label();
			this.allowBookmarksCheckBox = new System.Windows.Forms.CheckBox();
			this.bookmarkPermissionsComboBox = new System.Windows.Forms.ComboBox();
			this.allowResumeCheckBox = new System.Windows.Forms.CheckBox();
			this.markingsTabPage = new System.Windows.Forms.TabPage();
			this.markingsListBox = new ColorAndTextListBox();
			this.defaultMarkingButton = new System.Windows.Forms.Button();
			this.removeMarkingButton = new System.Windows.Forms.Button();
			this.editMarkingButton = new System.Windows.Forms.Button();
			this.addMarkingButton = new System.Windows.Forms.Button();
			this.markingsLabel = new System.Windows.Forms.Label();
			this.scriptsTabPage = new System.Windows.Forms.TabPage();
			this.scriptsTabControl = new System.Windows.Forms.TabControl();
			this.ironPythonTabPage = new System.Windows.Forms.TabPage();
			this.javaScriptTabPage = new System.Windows.Forms.TabPage();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.helpProvider = new DxpHelpProvider();
			this.advancedTabPage.SuspendLayout();
			this.filterSchemeTabPage.SuspendLayout();
			this.generalTabPage.SuspendLayout();
			this.documentPropertiesTabControl.SuspendLayout();
			this.libraryTabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.previewPictureBox)).BeginInit();
			this.markingsTabPage.SuspendLayout();
			this.scriptsTabPage.SuspendLayout();
			this.scriptsTabControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// advancedTabPage
			// 
			this.advancedTabPage.Controls.Add(this.AnalysisPropertyLabel);
			this.advancedTabPage.Controls.Add(this.dataPropertiesControl);
			resources.ApplyResources(this.advancedTabPage, "advancedTabPage");
			this.advancedTabPage.Name = "advancedTabPage";
			this.advancedTabPage.UseVisualStyleBackColor = true;
			// 
			// AnalysisPropertyLabel
			// 
			resources.ApplyResources(this.AnalysisPropertyLabel, "AnalysisPropertyLabel");
			this.AnalysisPropertyLabel.Name = "AnalysisPropertyLabel";
			// 
			// dataPropertiesControl
			// 
			resources.ApplyResources(this.dataPropertiesControl, "dataPropertiesControl");
			this.dataPropertiesControl.DataPropertyClass = DataPropertyClass.Document;
			this.dataPropertiesControl.Name = "dataPropertiesControl";
			// 
			// filterSchemeTabPage
			// 
			this.filterSchemeTabPage.Controls.Add(this.filteringSchemeMenuCheckbox);
			this.filterSchemeTabPage.Controls.Add(this.filteringsListBox);
			this.filterSchemeTabPage.Controls.Add(this.filteringsLabel);
			this.filterSchemeTabPage.Controls.Add(this.addFilteringButton);
			this.filterSchemeTabPage.Controls.Add(this.editFilteringButton);
			this.filterSchemeTabPage.Controls.Add(this.removeFilteringButton);
			resources.ApplyResources(this.filterSchemeTabPage, "filterSchemeTabPage");
			this.filterSchemeTabPage.Name = "filterSchemeTabPage";
			this.filterSchemeTabPage.UseVisualStyleBackColor = true;
			// 
			// filteringSchemeMenuCheckbox
			// 
			resources.ApplyResources(this.filteringSchemeMenuCheckbox, "filteringSchemeMenuCheckbox");
			this.filteringSchemeMenuCheckbox.Name = "filteringSchemeMenuCheckbox";
			this.filteringSchemeMenuCheckbox.UseVisualStyleBackColor = true;
			// 
			// filteringsListBox
			// 
			resources.ApplyResources(this.filteringsListBox, "filteringsListBox");
			this.filteringsListBox.FormattingEnabled = true;
			this.filteringsListBox.Name = "filteringsListBox";
			this.filteringsListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.filteringsListBox.SelectedIndexChanged += new System.EventHandler(this.FilteringsListBox_SelectedIndexChanged);
			this.filteringsListBox.DoubleClick += new System.EventHandler(this.FilteringsListBox_DoubleClick);
			// 
			// filteringsLabel
			// 
			resources.ApplyResources(this.filteringsLabel, "filteringsLabel");
			this.filteringsLabel.Name = "filteringsLabel";
			// 
			// addFilteringButton
			// 
			resources.ApplyResources(this.addFilteringButton, "addFilteringButton");
			this.addFilteringButton.Name = "addFilteringButton";
			this.addFilteringButton.UseVisualStyleBackColor = true;
			this.addFilteringButton.Click += new System.EventHandler(this.AddFilteringButton_Click);
			// 
			// editFilteringButton
			// 
			resources.ApplyResources(this.editFilteringButton, "editFilteringButton");
			this.editFilteringButton.Name = "editFilteringButton";
			this.editFilteringButton.UseVisualStyleBackColor = true;
			this.editFilteringButton.Click += new System.EventHandler(this.EditFilteringButton_Click);
			// 
			// removeFilteringButton
			// 
			resources.ApplyResources(this.removeFilteringButton, "removeFilteringButton");
			this.removeFilteringButton.Name = "removeFilteringButton";
			this.removeFilteringButton.UseVisualStyleBackColor = true;
			this.removeFilteringButton.Click += new System.EventHandler(this.RemoveFilteringButton_Click);
			// 
			// generalTabPage
			// 
			this.generalTabPage.Controls.Add(this.barPlacementStatusCheckBox);
			this.generalTabPage.Controls.Add(this.barPlacementNavigationCheckBox);
			this.generalTabPage.Controls.Add(this.compatibilityButton);
			this.generalTabPage.Controls.Add(this.offPageNavigationRadioButton);
			this.generalTabPage.Controls.Add(this.showRelatedDataTablesIndicatorsCheckBox);
			this.generalTabPage.Controls.Add(this.autoHideTableScrollbars);
			this.generalTabPage.Controls.Add(this.noPageNavigationRadioButton);
			this.generalTabPage.Controls.Add(this.useOldStyleTooltipsCheckBox);
			this.generalTabPage.Controls.Add(this.visualizationAreaSizeComboBox);
			this.generalTabPage.Controls.Add(this.visualizationAreaSizeLabel);
			this.generalTabPage.Controls.Add(this.keywordsTextBox);
			this.generalTabPage.Controls.Add(this.keywordsLabel);
			this.generalTabPage.Controls.Add(this.descriptionTextBox);
			this.generalTabPage.Controls.Add(this.descriptionLabel);
			this.generalTabPage.Controls.Add(this.fullTitleRadioButton);
			this.generalTabPage.Controls.Add(this.numberedRadioButton);
			this.generalTabPage.Controls.Add(this.pageNavigationLabel);
			resources.ApplyResources(this.generalTabPage, "generalTabPage");
			this.generalTabPage.Name = "generalTabPage";
			this.generalTabPage.UseVisualStyleBackColor = true;
			// 
			// barPlacementStatusCheckBox
			// 
			resources.ApplyResources(this.barPlacementStatusCheckBox, "barPlacementStatusCheckBox");
			this.barPlacementStatusCheckBox.Name = "barPlacementStatusCheckBox";
			this.barPlacementStatusCheckBox.UseVisualStyleBackColor = true;
			// 
			// barPlacementNavigationCheckBox
			// 
			resources.ApplyResources(this.barPlacementNavigationCheckBox, "barPlacementNavigationCheckBox");
			this.barPlacementNavigationCheckBox.Name = "barPlacementNavigationCheckBox";
			this.barPlacementNavigationCheckBox.UseVisualStyleBackColor = true;
			// 
			// compatibilityButton
			// 
			resources.ApplyResources(this.compatibilityButton, "compatibilityButton");
			this.compatibilityButton.Name = "compatibilityButton";
			this.compatibilityButton.UseVisualStyleBackColor = true;
			this.compatibilityButton.Click += new System.EventHandler(this.CompatibilityButtonClick);
			// 
			// offPageNavigationRadioButton
			// 
			resources.ApplyResources(this.offPageNavigationRadioButton, "offPageNavigationRadioButton");
			this.offPageNavigationRadioButton.Name = "offPageNavigationRadioButton";
			this.helpProvider.SetShowHelp(this.offPageNavigationRadioButton, ((bool)(resources.GetObject("offPageNavigationRadioButton.ShowHelp"))));
			this.offPageNavigationRadioButton.UseVisualStyleBackColor = true;
			// 
			// showRelatedDataTablesIndicatorsCheckBox
			// 
			resources.ApplyResources(this.showRelatedDataTablesIndicatorsCheckBox, "showRelatedDataTablesIndicatorsCheckBox");
			this.showRelatedDataTablesIndicatorsCheckBox.Name = "showRelatedDataTablesIndicatorsCheckBox";
			this.helpProvider.SetShowHelp(this.showRelatedDataTablesIndicatorsCheckBox, ((bool)(resources.GetObject("showRelatedDataTablesIndicatorsCheckBox.ShowHelp"))));
			this.showRelatedDataTablesIndicatorsCheckBox.UseVisualStyleBackColor = true;
			this.showRelatedDataTablesIndicatorsCheckBox.CheckedChanged += new System.EventHandler(this.ShowRelatedDataTablesIndicatorsCheckBoxCheckedChanged);
			// 
			// autoHideTableScrollbars
			// 
			resources.ApplyResources(this.autoHideTableScrollbars, "autoHideTableScrollbars");
			this.autoHideTableScrollbars.Name = "autoHideTableScrollbars";
			this.autoHideTableScrollbars.UseVisualStyleBackColor = true;
			// 
			// noPageNavigationRadioButton
			// 
			resources.ApplyResources(this.noPageNavigationRadioButton, "noPageNavigationRadioButton");
			this.noPageNavigationRadioButton.Name = "noPageNavigationRadioButton";
			this.helpProvider.SetShowHelp(this.noPageNavigationRadioButton, ((bool)(resources.GetObject("noPageNavigationRadioButton.ShowHelp"))));
			this.noPageNavigationRadioButton.UseVisualStyleBackColor = true;
			// 
			// useOldStyleTooltipsCheckBox
			// 
			resources.ApplyResources(this.useOldStyleTooltipsCheckBox, "useOldStyleTooltipsCheckBox");
			this.useOldStyleTooltipsCheckBox.Name = "useOldStyleTooltipsCheckBox";
			this.useOldStyleTooltipsCheckBox.UseVisualStyleBackColor = true;
			this.useOldStyleTooltipsCheckBox.CheckedChanged += new System.EventHandler(this.UseOldStyleTooltipsCheckBoxCheckedChanged);
			// 
			// visualizationAreaSizeComboBox
			// 
			resources.ApplyResources(this.visualizationAreaSizeComboBox, "visualizationAreaSizeComboBox");
			this.visualizationAreaSizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.visualizationAreaSizeComboBox.FormattingEnabled = true;
			this.visualizationAreaSizeComboBox.Name = "visualizationAreaSizeComboBox";
			// 
			// visualizationAreaSizeLabel
			// 
			resources.ApplyResources(this.visualizationAreaSizeLabel, "visualizationAreaSizeLabel");
			this.visualizationAreaSizeLabel.Name = "visualizationAreaSizeLabel";
			// 
			// keywordsTextBox
			// 
			resources.ApplyResources(this.keywordsTextBox, "keywordsTextBox");
			this.keywordsTextBox.Name = "keywordsTextBox";
			// 
			// keywordsLabel
			// 
			resources.ApplyResources(this.keywordsLabel, "keywordsLabel");
			this.keywordsLabel.Name = "keywordsLabel";
			// 
			// descriptionTextBox
			// 
			this.descriptionTextBox.AcceptsReturn = true;
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			this.descriptionTextBox.Name = "descriptionTextBox";
			// 
			// descriptionLabel
			// 
			resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
			this.descriptionLabel.Name = "descriptionLabel";
			// 
			// fullTitleRadioButton
			// 
			resources.ApplyResources(this.fullTitleRadioButton, "fullTitleRadioButton");
			this.fullTitleRadioButton.Checked = true;
			this.fullTitleRadioButton.Name = "fullTitleRadioButton";
			this.fullTitleRadioButton.TabStop = true;
			this.fullTitleRadioButton.UseVisualStyleBackColor = true;
			// 
			// numberedRadioButton
			// 
			resources.ApplyResources(this.numberedRadioButton, "numberedRadioButton");
			this.numberedRadioButton.Name = "numberedRadioButton";
			this.numberedRadioButton.UseVisualStyleBackColor = true;
			// 
			// pageNavigationLabel
			// 
			resources.ApplyResources(this.pageNavigationLabel, "pageNavigationLabel");
			this.pageNavigationLabel.Name = "pageNavigationLabel";
			// 
			// documentPropertiesTabControl
			// 
			resources.ApplyResources(this.documentPropertiesTabControl, "documentPropertiesTabControl");
			this.documentPropertiesTabControl.Controls.Add(this.generalTabPage);
			this.documentPropertiesTabControl.Controls.Add(this.libraryTabPage);
			this.documentPropertiesTabControl.Controls.Add(this.markingsTabPage);
			this.documentPropertiesTabControl.Controls.Add(this.filterSchemeTabPage);
			this.documentPropertiesTabControl.Controls.Add(this.advancedTabPage);
			this.documentPropertiesTabControl.Controls.Add(this.scriptsTabPage);
			this.documentPropertiesTabControl.Name = "documentPropertiesTabControl";
			this.documentPropertiesTabControl.SelectedIndex = 0;
			this.documentPropertiesTabControl.SelectedIndexChanged += new System.EventHandler(this.DocumentPropertiesTabControl_SelectedIndexChanged);
			// 
			// libraryTabPage
			// 
			this.libraryTabPage.Controls.Add(this.multipleViewsEnabledCheckBox);
			this.libraryTabPage.Controls.Add(this.oldVersionHistoryCheckBox);
			this.libraryTabPage.Controls.Add(this.allowCommentsCheckBox);
			this.libraryTabPage.Controls.Add(this.currentPreviewImageLabel);
			this.libraryTabPage.Controls.Add(this.previewModeComboBox);
			this.libraryTabPage.Controls.Add(this.webPlayerUrlTextBox);
			this.libraryTabPage.Controls.Add(this.label2);
			this.libraryTabPage.Controls.Add(this.libraryUrlTextBox);
			this.libraryTabPage.Controls.Add(this.libraryUrlLabel);
			this.libraryTabPage.Controls.Add(this.previewBrowseButton);
			this.libraryTabPage.Controls.Add(this.previewPictureBox);
			this.libraryTabPage.Controls.Add(this.previewLabel);
			this.libraryTabPage.Controls.Add(this.allowBookmarksCheckBox);
			this.libraryTabPage.Controls.Add(this.bookmarkPermissionsComboBox);
			this.libraryTabPage.Controls.Add(this.allowResumeCheckBox);
			resources.ApplyResources(this.libraryTabPage, "libraryTabPage");
			this.libraryTabPage.Name = "libraryTabPage";
			this.libraryTabPage.UseVisualStyleBackColor = true;
			// 
			// multipleViewsEnabledCheckBox
			// 
			resources.ApplyResources(this.multipleViewsEnabledCheckBox, "multipleViewsEnabledCheckBox");
			this.multipleViewsEnabledCheckBox.Name = "multipleViewsEnabledCheckBox";
			this.helpProvider.SetShowHelp(this.multipleViewsEnabledCheckBox, ((bool)(resources.GetObject("multipleViewsEnabledCheckBox.ShowHelp"))));
			this.multipleViewsEnabledCheckBox.UseVisualStyleBackColor = true;
			// 
			// oldVersionHistoryCheckBox
			// 
			resources.ApplyResources(this.oldVersionHistoryCheckBox, "oldVersionHistoryCheckBox");
			this.oldVersionHistoryCheckBox.Name = "oldVersionHistoryCheckBox";
			this.helpProvider.SetShowHelp(this.oldVersionHistoryCheckBox, ((bool)(resources.GetObject("oldVersionHistoryCheckBox.ShowHelp"))));
			this.oldVersionHistoryCheckBox.UseVisualStyleBackColor = true;
			// 
			// allowCommentsCheckBox
			// 
			resources.ApplyResources(this.allowCommentsCheckBox, "allowCommentsCheckBox");
			this.allowCommentsCheckBox.Name = "allowCommentsCheckBox";
			this.allowCommentsCheckBox.UseVisualStyleBackColor = true;
			// 
			// currentPreviewImageLabel
			// 
			resources.ApplyResources(this.currentPreviewImageLabel, "currentPreviewImageLabel");
			this.currentPreviewImageLabel.Name = "currentPreviewImageLabel";
			// 
			// previewModeComboBox
			// 
			resources.ApplyResources(this.previewModeComboBox, "previewModeComboBox");
			this.previewModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.previewModeComboBox.FormattingEnabled = true;
			this.previewModeComboBox.Items.AddRange(new object[] {
			resources.GetString("previewModeComboBox.Items"),
			resources.GetString("previewModeComboBox.Items1"),
			resources.GetString("previewModeComboBox.Items2")});
			this.previewModeComboBox.Name = "previewModeComboBox";
			this.previewModeComboBox.SelectedIndexChanged += new System.EventHandler(this.PreviewModeComboBox_SelectedIndexChanged);
			// 
			// webPlayerUrlTextBox
			// 
			resources.ApplyResources(this.webPlayerUrlTextBox, "webPlayerUrlTextBox");
			this.webPlayerUrlTextBox.Name = "webPlayerUrlTextBox";
			this.webPlayerUrlTextBox.ReadOnly = true;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// libraryUrlTextBox
			// 
			resources.ApplyResources(this.libraryUrlTextBox, "libraryUrlTextBox");
			this.libraryUrlTextBox.Name = "libraryUrlTextBox";
			this.libraryUrlTextBox.ReadOnly = true;
			// 
			// libraryUrlLabel
			// 
			resources.ApplyResources(this.libraryUrlLabel, "libraryUrlLabel");
			this.libraryUrlLabel.Name = "libraryUrlLabel";
			// 
			// previewBrowseButton
			// 
			resources.ApplyResources(this.previewBrowseButton, "previewBrowseButton");
			this.previewBrowseButton.Name = "previewBrowseButton";
			this.previewBrowseButton.UseVisualStyleBackColor = true;
			this.previewBrowseButton.Click += new System.EventHandler(this.PreviewBrowseButton_Click);
			// 
			// previewPictureBox
			// 
			resources.ApplyResources(this.previewPictureBox, "previewPictureBox");
			this.previewPictureBox.Name = "previewPictureBox";
			this.previewPictureBox.TabStop = false;
			// 
			// previewLabel
			// 
			resources.ApplyResources(this.previewLabel, "previewLabel");
			this.previewLabel.Name = "previewLabel";
			// 
			// allowBookmarksCheckBox
			// 
			resources.ApplyResources(this.allowBookmarksCheckBox, "allowBookmarksCheckBox");
			this.allowBookmarksCheckBox.Name = "allowBookmarksCheckBox";
			this.allowBookmarksCheckBox.UseVisualStyleBackColor = true;
			this.allowBookmarksCheckBox.CheckedChanged += new System.EventHandler(this.AllowBookmarksCheckBoxCheckedChanged);
			// 
			// bookmarkPermissionsComboBox
			// 
			resources.ApplyResources(this.bookmarkPermissionsComboBox, "bookmarkPermissionsComboBox");
			this.bookmarkPermissionsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.bookmarkPermissionsComboBox.Items.AddRange(new object[] {
			resources.GetString("bookmarkPermissionsComboBox.Items"),
			resources.GetString("bookmarkPermissionsComboBox.Items1"),
			resources.GetString("bookmarkPermissionsComboBox.Items2"),
			resources.GetString("bookmarkPermissionsComboBox.Items3")});
			this.bookmarkPermissionsComboBox.Name = "bookmarkPermissionsComboBox";
			// 
			// allowResumeCheckBox
			// 
			resources.ApplyResources(this.allowResumeCheckBox, "allowResumeCheckBox");
			this.allowResumeCheckBox.Name = "allowResumeCheckBox";
			this.allowResumeCheckBox.UseVisualStyleBackColor = true;
			// 
			// markingsTabPage
			// 
			this.markingsTabPage.Controls.Add(this.markingsListBox);
			this.markingsTabPage.Controls.Add(this.defaultMarkingButton);
			this.markingsTabPage.Controls.Add(this.removeMarkingButton);
			this.markingsTabPage.Controls.Add(this.editMarkingButton);
			this.markingsTabPage.Controls.Add(this.addMarkingButton);
			this.markingsTabPage.Controls.Add(this.markingsLabel);
			resources.ApplyResources(this.markingsTabPage, "markingsTabPage");
			this.markingsTabPage.Name = "markingsTabPage";
			this.markingsTabPage.UseVisualStyleBackColor = true;
			// 
			// markingsListBox
			// 
			resources.ApplyResources(this.markingsListBox, "markingsListBox");
			this.markingsListBox.DisplayMember = "Name";
			this.markingsListBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.markingsListBox.FormattingEnabled = true;
			this.markingsListBox.Name = "markingsListBox";
			this.markingsListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.markingsListBox.SelectedIndexChanged += new System.EventHandler(this.MarkingsListBox_SelectedIndexChanged);
			this.markingsListBox.DoubleClick += new System.EventHandler(this.MarkingsListBox_DoubleClick);
			// 
			// defaultMarkingButton
			// 
			resources.ApplyResources(this.defaultMarkingButton, "defaultMarkingButton");
			this.defaultMarkingButton.Name = "defaultMarkingButton";
			this.defaultMarkingButton.UseVisualStyleBackColor = true;
			this.defaultMarkingButton.Click += new System.EventHandler(this.DefaultMarkingButton_Click);
			// 
			// removeMarkingButton
			// 
			resources.ApplyResources(this.removeMarkingButton, "removeMarkingButton");
			this.removeMarkingButton.Name = "removeMarkingButton";
			this.removeMarkingButton.UseVisualStyleBackColor = true;
			this.removeMarkingButton.Click += new System.EventHandler(this.RemoveMarkingButton_Click);
			// 
			// editMarkingButton
			// 
			resources.ApplyResources(this.editMarkingButton, "editMarkingButton");
			this.editMarkingButton.Name = "editMarkingButton";
			this.editMarkingButton.UseVisualStyleBackColor = true;
			this.editMarkingButton.Click += new System.EventHandler(this.EditMarkingButton_Click);
			// 
			// addMarkingButton
			// 
			resources.ApplyResources(this.addMarkingButton, "addMarkingButton");
			this.addMarkingButton.Name = "addMarkingButton";
			this.addMarkingButton.UseVisualStyleBackColor = true;
			this.addMarkingButton.Click += new System.EventHandler(this.AddMarkingButton_Click);
			// 
			// markingsLabel
			// 
			resources.ApplyResources(this.markingsLabel, "markingsLabel");
			this.markingsLabel.Name = "markingsLabel";
			// 
			// scriptsTabPage
			// 
			this.scriptsTabPage.Controls.Add(this.scriptsTabControl);
			resources.ApplyResources(this.scriptsTabPage, "scriptsTabPage");
			this.scriptsTabPage.Name = "scriptsTabPage";
			this.scriptsTabPage.UseVisualStyleBackColor = true;
			// 
			// scriptsTabControl
			// 
			this.scriptsTabControl.Controls.Add(this.ironPythonTabPage);
			this.scriptsTabControl.Controls.Add(this.javaScriptTabPage);
			resources.ApplyResources(this.scriptsTabControl, "scriptsTabControl");
			this.scriptsTabControl.Name = "scriptsTabControl";
			this.scriptsTabControl.SelectedIndex = 0;
			// 
			// ironPythonTabPage
			// 
			resources.ApplyResources(this.ironPythonTabPage, "ironPythonTabPage");
			this.ironPythonTabPage.Name = "ironPythonTabPage";
			this.ironPythonTabPage.UseVisualStyleBackColor = true;
			// 
			// javaScriptTabPage
			// 
			resources.ApplyResources(this.javaScriptTabPage, "javaScriptTabPage");
			this.javaScriptTabPage.Name = "javaScriptTabPage";
			this.javaScriptTabPage.UseVisualStyleBackColor = true;
			// 
			// dataGridViewTextBoxColumn1
			// 
			this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.ReadOnly = true;
			// 
			// dataGridViewTextBoxColumn2
			// 
			this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
			this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
			this.dataGridViewTextBoxColumn2.ReadOnly = true;
			// 
			// dataGridViewTextBoxColumn3
			// 
			this.dataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.dataGridViewTextBoxColumn3, "dataGridViewTextBoxColumn3");
			this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// DocumentPropertiesDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.documentPropertiesTabControl);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.helpButton);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DocumentPropertiesDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DocumentPropertiesDialog_FormClosing);
			this.Load += new System.EventHandler(this.DocumentPropertiesDialogLoad);
			this.advancedTabPage.ResumeLayout(false);
			this.advancedTabPage.PerformLayout();
			this.filterSchemeTabPage.ResumeLayout(false);
			this.filterSchemeTabPage.PerformLayout();
			this.generalTabPage.ResumeLayout(false);
			this.generalTabPage.PerformLayout();
			this.documentPropertiesTabControl.ResumeLayout(false);
			this.libraryTabPage.ResumeLayout(false);
			this.libraryTabPage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.previewPictureBox)).EndInit();
			this.markingsTabPage.ResumeLayout(false);
			this.markingsTabPage.PerformLayout();
			this.scriptsTabPage.ResumeLayout(false);
			this.scriptsTabControl.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Combo box entry for a visualization area size. The parameterless form means fit to
		/// window, with a placeholder size of -1 by -1; IsCustom marks the entry that opens the
		/// size dialog.
		/// </summary>
		private class VisualizationAreaSizeWrapper
		{
			public VisualizationAreaSizeWrapper(string name, Size size)
			{
				Size = size;
				FitToWindow = false;
				IsCustom = false;
				Name = name;
			}

			public VisualizationAreaSizeWrapper()
			{
				FitToWindow = true;
				IsCustom = false;
				Size = new Size(-1, -1);
				Name = Properties.Resources.DocumentPropertiesDialog_VisualizationAreaFitToScreen;
			}

			public bool FitToWindow { get; set; }
			public bool IsCustom { get; set; }
			public string Name { get; set; }
			public Size Size { get; set; }

			/// <summary>
			/// The combo displays this text: Custom and fit to window use fixed resource strings,
			/// and every other entry shows its Name.
			/// </summary>
			public override string ToString()
			{
				if (IsCustom)
				{
					return Properties.Resources.DocumentPropertiesDialog_VisualizationAreaCustomSize;
				}
				if (FitToWindow)
				{
					return Properties.Resources.DocumentPropertiesDialog_VisualizationAreaFitToScreen;
				}
				return Name;
			}
		}
	}
}
