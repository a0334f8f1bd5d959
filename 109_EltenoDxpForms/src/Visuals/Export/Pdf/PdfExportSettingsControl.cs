/*
 * A Windows Forms user control that edits a PdfExportSettings2 object across four tabs: scope and
 * page layout, graphics modes with header and footer, bookmarks, and filter-based export.
 * Initialize stores the model and fills the combo boxes, and LoadSettings then pushes a settings
 * object into the controls. Almost every control event ends in SaveCurrentSettingsIfNeeded, which
 * copies the whole UI state back into the model and raises SettingChanged. It skips the copy while
 * blockSaving is set or asynchronous mode is on. The filter tab cascades from data table to filter
 * to a value list loaded by CheckedFilterValueControl, and its completion event re-enables the
 * controls and restores remembered checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.Pdf;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Bookmark = Elteno.Dxp.Application.AnalyticItems.Bookmark;

namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
	/// <summary>
	/// Tabbed settings editor bound to a single PdfExportSettings2 instance. The instance comes
	/// from Initialize, and SaveSettings overwrites its members in place.
	/// </summary>
	internal class PdfExportSettingsControl : UserControl
	{
		#region Fields

		/// <summary>
		/// The settings object given to Initialize. SaveSettings writes into it, and GetSettings
		/// returns this same instance, so callers see later edits through it.
		/// </summary>
		private PdfExportSettings2 model;
		/// <summary>
		/// Reflection handle to DataGridView's protected OnMouseWheel. Wheel events on this control
		/// are forwarded through it to the graphics grid.
		/// </summary>
		private MethodInfo dataGridViewOnMouseWheelMethod;
		/// <summary>
		/// Set only by CancelLoading(true). When the asynchronous filter value load finishes, the
		/// completion handler then closes the parent form.
		/// </summary>
		private bool formClosingRequested;
		/// <summary>
		/// False until LoadSettings has pushed its settings into the controls. The filter handlers
		/// auto-select the first collection or filter only once this is true, so loading does not
		/// pick items on its own.
		/// </summary>
		private bool initialSettingsLoaded;
		/// <summary>
		/// While true, SaveCurrentSettingsIfNeeded returns at once. Bulk updates set it so that
		/// each per-item event does not rewrite the model, and they do one save at the end.
		/// </summary>
		private bool blockSaving;
		/// <summary>
		/// Written by FilterValues after it has enumerated everything. It controls whether the two
		/// "exceeds maximum" info labels are shown.
		/// </summary>
		private bool isDistinctFilterValueLimitLargerThanMaxLimit;

		#endregion

		#region Properties

		/// <summary>
		/// Returns the active page's filter panel scheme, falling back to the document's first
		/// scheme. It returns null when there is no document or no active page, and every caller
		/// treats null as "nothing to do".
		/// </summary>
		private static FilteringScheme FilteringScheme
		{
			get
			{
				Document document = AnalysisServices.GetService<AnalysisApplication>().Document;

				if (document != null && document.ActivePageReference != null)
				{
					return document.ActivePageReference.FilterPanel.FilteringSchemeReference ??
						   document.FilteringSchemes[0];
				}
				else
				{
					return null;
				}
			}
		}

		#endregion

		#region  Constructors & Destructors

		public PdfExportSettingsControl()
		{
			// Saving is blocked during construction because InitializeComponent and the range
			// assignments below raise change events while model is still null.
			this.blockSaving = true;

			this.InitializeComponent();
			this.exceedMaxLimitInfoIconLabel.Image = Elteno.Dxp.Forms.SharedComponents.Properties.Resources.Information_16x16;
			// The info text embeds the maximum distinct value limit. The label is shown only when
			// a loaded filter reaches that limit.
			this.exceedMaxLimitInfoTextLabel.Text = Localization.FormatInvariant(Resources.PdfExport_ExceedMaxDistinctFilterValues_InfoText,
																			     PdfExportSettings2.FILTERLIMIT_MAXVALUE);
			// Header and footer are told apart by ControlIndex. The designer assigns 0 to both, so
			// these two lines set the values the code relies on.
			this.headerSettingsControl.ControlIndex = 0;
			this.footerSettingsControl.ControlIndex = 1;
			// Ranges from the settings class replace the designer's ranges. LoadSettings and
			// SaveSettings then work within these bounds.
			this.numericUpDownResolutionMultiplier.Minimum = PdfExportSettings2.ResolutionMultiplierMinValue;
			this.numericUpDownResolutionMultiplier.Maximum = PdfExportSettings2.ResolutionMultiplierMaxValue;
			this.numericUpDownDistinctFilterValueLimit.Minimum = PdfExportSettings2.FILTERLIMIT_MINVALUE;
			this.numericUpDownDistinctFilterValueLimit.Maximum = PdfExportSettings2.FILTERLIMIT_MAXVALUE;
			// The destination path panel starts hidden. Setting ShowDestinationPath to true
			// reveals it.
			this.splitContainer.Panel1Collapsed = true;

			// OnMouseWheel is protected, so it is found with NonPublic and Instance binding flags
			// and later called through Invoke.
			this.dataGridViewOnMouseWheelMethod = typeof(DataGridView).GetMethod(
				"OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance);
			this.MouseWheel += new MouseEventHandler(this.PdfExportSettingsControl_MouseWheel);
			this.dataGridViewGraphicalSettings.GotFocus += new EventHandler(this.DataGridViewGraphicalSettings_GotFocus);
			// Filter value loading reports its end through this event. That handler is the only
			// place that re-enables the filter controls after a load.
			this.checkedFilterValueControl.AsyncOperationCompleted += CheckedFilterValueControl_AsyncOperationCompleted;
			this.checkedFilterValueControl.SettingsChanged += new EventHandler(this.CheckedFilterValueControl_SettingsChanged);
			this.headerSettingsControl.SettingsChanged += this.HeaderFooterSettingsControl_SettingsChanged;
			this.footerSettingsControl.SettingsChanged += this.HeaderFooterSettingsControl_SettingsChanged;

			// Construction is finished, so later control events may save once a model exists.
			this.blockSaving = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Disposes only the designer container. Child controls are disposed through the base
			// Control implementation.
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		#endregion

		#region  ButtonBrowse Events

		/// <summary>
		/// Lets the user pick the output path in a save dialog owned by the main form. Assigning
		/// the text raises TextChanged, which reaches SaveSettingsHandler.
		/// </summary>
		private void ButtonBrowse_Click(object sender, EventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "PDF Document|*.pdf";

			if (saveFileDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
			{
				this.textBoxDestinationPath.Text = saveFileDialog.FileName;

				// Appends the extension when the chosen name lacks it in any letter case. For
				// example, "report" becomes "report.pdf", while "Report.PDF" is kept as is.
				if (!saveFileDialog.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
				{
					this.textBoxDestinationPath.Text = saveFileDialog.FileName + ".pdf";
				}
			}
		}

		#endregion

		#region  ComboBoxExportWhat Events

		/// <summary>
		/// Reacts to a new export scope. It enables the include options the scope supports,
		/// rebuilds the graphics grid and bookmark list, syncs the filter table list, and then
		/// saves.
		/// </summary>
		private void ComboBoxExportWhat_SelectedIndexChanged(object sender, EventArgs e)
		{
			ExportScopePresentation exportScopePresentation = ((ComboBox)sender).SelectedItem as ExportScopePresentation;

			// GetEnabledFeatures returns a flag set. Each checkbox is enabled when its bit is
			// present in that set.
			EExportOptions options = PdfExportSettings2.GetEnabledFeatures(exportScopePresentation.ExportScope);

			this.checkBoxIncludeVisualizationTitle.Enabled = ((options & EExportOptions.IncludeVisualizationTitles) != 0);
			this.checkBoxIncludeDescription.Enabled = ((options & EExportOptions.IncludeDescriptions) != 0);
			this.checkBoxIncludeFilterSettings.Enabled = ((options & EExportOptions.IncludeFilterSettings) != 0);
			this.checkBoxIncludePageTitle.Enabled = ((options & EExportOptions.IncludePageTitles) != 0);
			this.checkBoxIncludeTrellisPanelsAndTableRowsNotVisible.Enabled = ((options & EExportOptions.IncludeNonVisibleContent) != 0);

			Elteno.Dxp.Application.Document doc = AnalysisServices.GetService<AnalysisApplication>().Document;
			// Both rebuilds pass null settings, so every grid row falls back to Vector mode. The
			// bookmark list is rebuilt unchecked and the use-bookmarks box is cleared.
			this.UpdateGraphicalSettings(doc, exportScopePresentation.ExportScope, null);
			this.UpdateBookmarkSettings(doc, null);
			this.UpdateFilterCollectionsComboBoxItems(doc, exportScopePresentation.ExportScope);
			this.SaveCurrentSettingsIfNeeded();
		}

		#endregion

		#region  ButtonRasterAll Events

		/// <summary>
		/// Sets column 1 of every grid row to the localized Raster text. The text is looked up in
		/// the column's own items, so it matches one of the entries added by PopulateComboBoxes.
		/// </summary>
		private void ButtonRasterAll_Click(object sender, EventArgs e)
		{
			// Each cell change raises CellValueChanged, so saving is blocked inside the loop and
			// done once afterwards.
			this.blockSaving = true;
			foreach (DataGridViewRow row in this.dataGridViewGraphicalSettings.Rows)
			{
				DataGridViewComboBoxCell combo = row.Cells[1] as DataGridViewComboBoxCell;
				combo.Value = combo.Items[
					combo.Items.IndexOf(LocalizationManager.GetLocalizedTextForGraphicsMode(Elteno.Dxp.Application.Export.Pdf.Settings.GraphicsMode.Raster))].ToString();
			}
			this.blockSaving = false;
			this.SaveCurrentSettingsIfNeeded();
		}

		#endregion

		#region  ButtonVectorAll Events

		/// <summary>
		/// Mirror of the Raster button, using the localized Vector text.
		/// </summary>
		private void ButtonVectorAll_Click(object sender, EventArgs e)
		{
			this.blockSaving = true;
			foreach (DataGridViewRow row in this.dataGridViewGraphicalSettings.Rows)
			{
				DataGridViewComboBoxCell combo = row.Cells[1] as DataGridViewComboBoxCell;
				combo.Value = combo.Items[
					combo.Items.IndexOf(LocalizationManager.GetLocalizedTextForGraphicsMode(Elteno.Dxp.Application.Export.Pdf.Settings.GraphicsMode.Vector))].ToString();
			}
			this.blockSaving = false;
			this.SaveCurrentSettingsIfNeeded();
		}

		#endregion

		#region  CheckBoxUseBookmarks Events

		/// <summary>
		/// The list and its two buttons follow the checkbox together. SaveSettings also ignores
		/// checked items while the box is off.
		/// </summary>
		private void CheckBoxUseBookmarks_CheckedChanged(object sender, EventArgs e)
		{
			this.buttonSelectAllBookmarks.Enabled =
			this.buttonDeselectAllBookmarks.Enabled =
			this.checkedListBoxBookmarks.Enabled = this.checkBoxUseBookmarks.Checked;

			this.SaveCurrentSettingsIfNeeded();
		}

		/// <summary>
		/// Gets if the bookmark checkbox is checked.
		/// </summary>
		public bool IsBookmarksChecked
		{
			// Reads the checkbox directly, independent of what has been saved into the model.
			get { return this.checkBoxUseBookmarks.Checked; }
		}

		#endregion

		#region  ButtonSelectDeselectAllBookmarks Events

		/// <summary>
		/// One handler serves both buttons. Comparing the sender with the Select All button decides
		/// the new check state.
		/// </summary>
		private void ButtonSelectDeselectAllBookmarks_Click(object sender, EventArgs e)
		{
			// Each SetItemChecked raises ItemCheck, which would save once per item. Blocking here
			// collapses that to a single save at the end.
			this.blockSaving = true;

			for (int i = 0; i < this.checkedListBoxBookmarks.Items.Count; i++)
			{
				this.checkedListBoxBookmarks.SetItemChecked(i, sender == this.buttonSelectAllBookmarks);
			}

			this.blockSaving = false;
			this.SaveCurrentSettingsIfNeeded();
		}

		#endregion
	
		#region CheckedLIstBoxBookmarks Events

		/// <summary>
		/// ItemCheck fires before the item's state changes, so GetItemChecked inside SaveSettings
		/// would still see the old value. The handler detaches itself to avoid recursing, applies
		/// the new state at once, reattaches, and only then saves.
		/// </summary>
		private void CheckedListBoxBookmarks_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			this.checkedListBoxBookmarks.ItemCheck -= this.CheckedListBoxBookmarks_ItemCheck;
			this.checkedListBoxBookmarks.SetItemCheckState(e.Index, e.NewValue);
			this.checkedListBoxBookmarks.ItemCheck += this.CheckedListBoxBookmarks_ItemCheck;

			this.SaveCurrentSettingsIfNeeded();
		}

		#endregion

		/// <summary>
		/// Yields each paper size in the fixed order shown, paired with every PageOrientation
		/// value. With two orientation values this gives 14 entries starting with A4. LoadSettings
		/// finds an entry by equality, so the order only affects how the list is displayed.
		/// </summary>
		private static IEnumerable<PageLayoutPresentation> GeneratePageSizeAndOrientationCombinations()
		{
			Array pageOrientations = Enum.GetValues(typeof(PageOrientation));
			foreach (PaperSize paperSize in new PaperSize[] { PaperSize.A4, PaperSize.Letter, PaperSize.Legal, PaperSize.Executive, PaperSize.A3, PaperSize.A2, PaperSize.A1 })
			{
				foreach (PageOrientation orientation in pageOrientations)
				{
					yield return new PageLayoutPresentation(paperSize, orientation);
				}
			}
		}

		#region Configuration & Methods

		/// <summary>
		/// Raised at the end of every SaveSettings run, including the one done by GetSettings.
		/// </summary>
		public event EventHandler SettingChanged;

		/// <summary>
		/// Last processed index of the filter collection combo. The handler returns early when the
		/// index is unchanged, and the limit handler resets it to -1 to force a rebuild.
		/// </summary>
		private int selectedFilterCollectionIndex = -1;
		/// <summary>
		/// Last processed filter combo index, used the same way to skip repeated
		/// SelectedIndexChanged calls.
		/// </summary>
		private int selectedFilterIndex = -1;
		/// <summary>
		/// Key of the filter that was selected before the distinct value limit changed. It is used
		/// to reselect the same filter after the list is rebuilt.
		/// </summary>
		private int prevFilterKey = -1;

		/// <summary>
		/// Gets or sets if the filter values should be asynchronous loadning or not
		/// </summary>
		/// <value>
		/// <code>true</code> if asynchronouse loading
		/// <code>value</code> otherwise.
		/// </value>
		public bool AsynchronMode
		{
			get
			{
				return this.checkedFilterValueControl.AsynchronMode;
			}
			set
			{
				this.checkedFilterValueControl.AsynchronMode = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to show control for setting PDF file path.
		/// </summary>
		public bool ShowDestinationPath
		{
			get { return this.showDestinationPath; }
			// Showing the path also hides the open-after-export option, removes the filters tab
			// and disables the entire-page option. Setting the value back to false restores
			// neither the tab nor the checkbox.
			set
			{
				this.showDestinationPath = value;
				this.splitContainer.Panel1Collapsed = !this.showDestinationPath;
				this.checkBoxOpenPdfAfterExport.Visible = !this.showDestinationPath;

				if (this.showDestinationPath)
				{
					this.tabControlMain.TabPages.Remove(this.tabPageFilters);
					this.checkBoxUseEntirePage.Enabled = false;
				}

			}
		}

		private bool showDestinationPath = false;

		/// <summary>
		/// Gets the current settings for export.
		/// </summary>
		/// <returns></returns>
		public PdfExportSettings2 GetSettings()
		{
			this.SaveSettings();
			return this.model;
		}

		/// <summary>
		/// Must run before LoadSettings or any user edit, because SaveSettings writes into model.
		/// The combo boxes are filled under blockSaving so the scope change they trigger does not
		/// save.
		/// </summary>
		public void Initialize(PdfExportSettings2 model)
		{
			this.blockSaving = true;
			this.model = model;

			this.PopulateComboBoxes();

			this.headerSettingsControl.Initialize();
			this.footerSettingsControl.Initialize();

			this.blockSaving = false;

			Elteno.Dxp.Application.Document document = AnalysisServices.GetService<AnalysisApplication>().Document;
			// Without an open document the advanced, filters and bookmarks tabs are disabled. The
			// update methods also return early when the document is null.
			this.tabPageAdvanced.Enabled = document != null;
			this.tabPageFilters.Enabled = document != null;
			this.tabPageBookmarks.Enabled = document != null;
		}

		/// <summary>
		/// Pushes a settings object into the controls while saving is blocked, then saves once. The
		/// final save makes the model match what the controls now show.
		/// </summary>
		public void LoadSettings(PdfExportSettings2 settings)
		{
			Elteno.Dxp.Application.Document document = AnalysisServices.GetService<AnalysisApplication>().Document;
			this.blockSaving = true;

			int i = this.comboBoxExportWhat.Items.IndexOf(new ExportScopePresentation(settings.ExportScope));
			// A scope missing from the combo, such as active visualization when no visual is
			// active, falls back to the first entry.
			if (i == -1)
			{
				i = 0;
			}

			if (this.ShowDestinationPath && !string.IsNullOrEmpty(settings.PdfFileName))
			{
				this.textBoxDestinationPath.Text = settings.PdfFileName;
			}

			// Setting the index raises the scope handler, which rebuilds the grid and bookmarks
			// with null settings. The calls further down that pass settings then restore the
			// stored modes and bookmark checks.
			this.comboBoxExportWhat.SelectedIndex = i;
			ExportScopePresentation exportScopePresentation = (ExportScopePresentation)this.comboBoxExportWhat.SelectedItem;
			if (exportScopePresentation != null)
			{
				// The incoming settings object is changed here so that its scope matches the one
				// the combo actually shows.
				settings.ExportScope = exportScopePresentation.ExportScope;
			}

			this.checkBoxUseEntirePage.Checked = settings.UseEntirePage;
			this.checkBoxIncludeDescription.Checked = settings.IncludeDescription;
			this.checkBoxIncludeFilterSettings.Checked = settings.IncludeFilterSettings;
			this.checkBoxIncludePageTitle.Checked = settings.IncludePageTitle;
			this.checkBoxIncludeTrellisPanelsAndTableRowsNotVisible.Checked = settings.IncludeNonVisibleContent;
			this.checkBoxIncludeVisualizationTitle.Checked = settings.IncludeVisualizationTitle;
			this.checkBoxOpenPdfAfterExport.Checked = settings.OpenPdfAfterExport;
			this.checkBoxIncludeAnnotations.Checked = settings.IncludeAnnotations;

			i = this.comboBoxPageLayout.Items.IndexOf(new PageLayoutPresentation(settings.PaperSize, settings.PageOrientation));
			// If the stored paper size and orientation pair is not among the generated layouts,
			// IndexOf gives -1 and no layout is selected. SaveSettings then leaves layout and
			// margins unchanged.
			this.comboBoxPageLayout.SelectedIndex = i;

			Margins margins = settings.Margins;
			// NumericUpDown.Value throws ArgumentOutOfRangeException for values outside the
			// control's Minimum and Maximum. This applies to each numeric assignment in this
			// method.
			this.leftMarginNumericUpDown.Value = margins.Left;
			this.topMarginNumericUpDown.Value = margins.Top;
			this.rightMarginNumericUpDown.Value = margins.Right;
			this.bottomMarginNumericUpDown.Value = margins.Bottom;

			this.UpdateGraphicalSettings(document, settings.ExportScope, settings);
			this.numericUpDownResolutionMultiplier.Value = settings.ResolutionMultiplier;

			this.headerSettingsControl.Enabled = settings.UseHeader;
			this.headerHeight.Enabled = settings.UseHeader;
			this.checkBoxUseHeader.Checked = settings.UseHeader;
			// The header control is loaded only when the header is in use. The height is taken
			// from any Header object that exists, even an unused one.
			if (settings.UseHeader)
			{
				this.headerSettingsControl.LoadSettings(settings.Header);
			}

			if (settings.Header != null)
			{
				this.headerHeight.Value = settings.Header.Height;
			}

			this.footerSettingsControl.Enabled = settings.UseFooter;
			this.footerHeight.Enabled = settings.UseFooter;
			this.checkBoxUseFooter.Checked = settings.UseFooter;
			// Same rule as for the header: footer content is loaded only when in use, and its
			// height whenever a Footer exists.
			if (settings.UseFooter)
			{
				this.footerSettingsControl.LoadSettings(settings.Footer);
			}

			if (settings.Footer != null)
			{
				this.footerHeight.Value = settings.Footer.Height;
			}

			this.UpdateBookmarkSettings(document, settings);

			// Both calls pass null, so the use-filters box starts unchecked and no filter is
			// selected, whatever the incoming settings hold.
			this.checkedFilterValueControl.SetInitialSettings(null);
			this.UpdateFilterSettings(null);

			// The flag is set before saving is unblocked. Later filter handler runs may then
			// auto-select the first collection or filter.
			this.initialSettingsLoaded = true;
			this.blockSaving = false;

			this.SaveCurrentSettingsIfNeeded();
		}


		/// <summary>
		/// The header control and its height box follow the checkbox. SaveSettings copies header
		/// data only while it is checked.
		/// </summary>
		private void CheckBoxUseHeader_CheckedChanged(object sender, EventArgs e)
		{
			this.headerSettingsControl.Enabled = this.checkBoxUseHeader.Checked;
			this.headerHeight.Enabled = this.checkBoxUseHeader.Checked;
			this.SaveCurrentSettingsIfNeeded();
		}

		private void CheckBoxUseFooter_CheckedChanged(object sender, EventArgs e)
		{
			this.footerSettingsControl.Enabled = this.checkBoxUseFooter.Checked;
			this.footerHeight.Enabled = this.checkBoxUseFooter.Checked;
			this.SaveCurrentSettingsIfNeeded();
		}

		/// <summary>
		/// A double click on a row steps its mode combo to the next item and wraps around. With
		/// items [Vector, Raster], Raster becomes Vector, because its index 1 equals Count - 1. An
		/// unknown value gives index -1, which moves to item 1.
		/// </summary>
		private void DataGridViewGraphicalSettings_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			DataGridView.HitTestInfo hitTest = this.dataGridViewGraphicalSettings.HitTest(e.X, e.Y);
			if (hitTest.RowIndex > -1)
			{
				DataGridViewComboBoxCell combo = (DataGridViewComboBoxCell)this.dataGridViewGraphicalSettings.Rows[hitTest.RowIndex].Cells[1];
				List<string> items = new List<string>();
				foreach (Object item in combo.Items)
				{
					items.Add(item as string);
				}
				int current = items.IndexOf(combo.Value as string);
				if (current < items.Count - 1)
				{
					combo.Value = items[current + 1];
				}
				else
				{
					combo.Value = items[0];
				}
			}
		}

		/// <summary>
		/// When the grid opens a combo editor, sending F4 drops its list open, so one click both
		/// enters the cell and shows the choices. Holding Alt skips this.
		/// </summary>
		private void DataGridViewGraphicalSettings_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
		{
			if (e.Control is ComboBox)
			{
				if (Control.ModifierKeys != Keys.Alt)
				{
					SendKeys.Send("{F4}");
				}
			}
		}

		/// <summary>
		/// Commits a combo choice as soon as the cell becomes dirty. CellValueChanged then fires,
		/// and the model saves, at selection time instead of when the cell is left.
		/// </summary>
		private void DataGridViewGraphicalSettings_CurrentCellDirtyStateChanged(object sender, EventArgs e)
		{
			if (this.dataGridViewGraphicalSettings.IsCurrentCellDirty)
			{
				this.dataGridViewGraphicalSettings.CommitEdit(DataGridViewDataErrorContexts.Commit);
			}
		}


		/// <summary>
		/// Moves focus to column 1 of the current row so keyboard editing lands on the mode combo
		/// rather than on the read-only name column.
		/// </summary>
		private void DataGridViewGraphicalSettings_GotFocus(object sender, EventArgs e)
		{
			if (this.dataGridViewGraphicalSettings.CurrentRow != null)
			{
				this.dataGridViewGraphicalSettings.CurrentCell = this.dataGridViewGraphicalSettings.CurrentRow.Cells[1];
			}
		}

		private void HeaderFooterSettingsControl_SettingsChanged(object sender, EventArgs e)
		{
			this.SaveCurrentSettingsIfNeeded();
		}

		private void NumericUpDownResolutionMultiplier_ValueChanged(object sender, EventArgs e)
		{
			this.SaveCurrentSettingsIfNeeded();
		}

		/// <summary>
		/// Returns the stored mode for the item id, or Vector when there are no settings or the id
		/// is absent.
		/// </summary>
		private static GraphicsMode GetGraphicsMode(PdfExportSettings2 settings, Guid itemId)
		{
			if (settings != null && settings.GraphicsModes.ContainsKey(itemId))
			{
				return settings.GraphicsModes[itemId];
			}

			return GraphicsMode.Vector;
		}

		/// <summary>
		/// Rebuilds the grid's rows for the chosen scope. Each row is an item id, a display title
		/// and a graphics mode. Returns without touching the grid when there is no document.
		/// </summary>
		private void UpdateGraphicalSettings(Elteno.Dxp.Application.Document document, ExportScope exportScope, PdfExportSettings2 settings)
		{
			if (document == null)
			{
				return;
			}

			// Binding is suspended while the list is built and resumed after the new data source
			// is assigned, so the grid rebinds once.
			this.graphicalSettingsPresentationBindingSource.SuspendBinding();
			List<GraphicalSettingsPresentation> gsps = new List<GraphicalSettingsPresentation>();

			switch (exportScope)
			{
				case ExportScope.ActiveVisualization:
					if (document.ActiveVisualReference != null)
					{
						gsps.Add(new GraphicalSettingsPresentation(document.ActiveVisualReference.Id, document.ActiveVisualReference.Title, GetGraphicsMode(settings, document.ActiveVisualReference.Id)));
					}
					break;
				case ExportScope.ActivePage:
					gsps.Add(new GraphicalSettingsPresentation(document.ActivePageReference.Id, document.ActivePageReference.Title, GetGraphicsMode(settings, document.ActivePageReference.Id)));
					break;
				case ExportScope.ActivePageOnePagePerVisualization:
					foreach (Visual v in document.ActivePageReference.Visuals)
					{
						gsps.Add(new GraphicalSettingsPresentation(v.Id, v.Title, GetGraphicsMode(settings, v.Id)));
					}
					break;
				case ExportScope.AllPages:
					foreach (Page p in document.Pages)
					{
						gsps.Add(new GraphicalSettingsPresentation(p.Id, p.Title, GetGraphicsMode(settings, p.Id)));
					}
					break;
				case ExportScope.AllPagesOnePagePerVisualization:
					foreach (Page p in document.Pages)
					{
						foreach (Visual v in p.Visuals)
						{
							// Whole-document per-visual rows are titled "visual (page)", for
							// example "Sales (Overview)", using the current thread culture.
							gsps.Add(new GraphicalSettingsPresentation(v.Id, string.Format(Thread.CurrentThread.CurrentCulture, "{0} ({1})", v.Title, p.Title), GetGraphicsMode(settings, v.Id)));
						}
					}
					break;
				case ExportScope.DetailsOnDemand:
					// Details-on-demand uses the id of the active table plot's visual, with the
					// panel's title as the row name.
					Visual detailsVisual = (Visual)document.ActivePageReference.DetailsOnDemandPanel.ActiveTablePlot.Visual;
					gsps.Add(new GraphicalSettingsPresentation(detailsVisual.Id, document.ActivePageReference.DetailsOnDemandPanel.Title, GetGraphicsMode(settings, detailsVisual.Id)));
					break;
			}

			// The grid's rows follow this list one to one. SaveSettings reads each row's
			// DataBoundItem to rebuild GraphicsModes.
			this.graphicalSettingsPresentationBindingSource.DataSource = gsps;
			this.graphicalSettingsPresentationBindingSource.ResumeBinding();
		}

		private void DataGridViewGraphicalSettings_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			this.SaveCurrentSettingsIfNeeded();
		}

		/// <summary>
		/// The single gate for automatic saves. Either blockSaving or asynchronous mode suppresses
		/// it, while GetSettings bypasses it.
		/// </summary>
		private void SaveCurrentSettingsIfNeeded()
		{
			if (this.blockSaving || this.AsynchronMode)
			{
				return;
			}

			this.SaveSettings();
		}

		/// <summary>
		/// Copies the entire UI state into the model on every call, not just the field that
		/// changed, and then raises SettingChanged.
		/// </summary>
		private void SaveSettings()
		{
			// The path is copied only while the path panel is shown. Otherwise the model's file
			// name keeps its previous value.
			if (this.showDestinationPath)
			{
				this.model.PdfFileName = this.textBoxDestinationPath.Text;
			}

			ExportScopePresentation exportScopePresentation = (ExportScopePresentation)this.comboBoxExportWhat.SelectedItem;
			if (exportScopePresentation != null)
			{
				this.model.ExportScope = exportScopePresentation.ExportScope;
			}

			this.model.UseEntirePage = this.checkBoxUseEntirePage.Checked;
			this.model.IncludeDescription = this.checkBoxIncludeDescription.Checked;
			this.model.IncludeFilterSettings = this.checkBoxIncludeFilterSettings.Checked;
			this.model.IncludePageTitle = this.checkBoxIncludePageTitle.Checked;
			this.model.IncludeNonVisibleContent = this.checkBoxIncludeTrellisPanelsAndTableRowsNotVisible.Checked;
			this.model.IncludeVisualizationTitle = this.checkBoxIncludeVisualizationTitle.Checked;
			this.model.OpenPdfAfterExport = this.checkBoxOpenPdfAfterExport.Checked;
			this.model.IncludeAnnotations = this.checkBoxIncludeAnnotations.Checked;

			PageLayoutPresentation pageLayoutPresentation = (PageLayoutPresentation)this.comboBoxPageLayout.SelectedItem;
			// Layout and margins are written only when a layout is selected. Margin decimals are
			// cast to int.
			if (pageLayoutPresentation != null)
			{
				this.model.PageOrientation = pageLayoutPresentation.PageOrientation;
				this.model.PaperSize = pageLayoutPresentation.PaperSize;

				this.model.Margins = new Margins
				{
					Left = (int)this.leftMarginNumericUpDown.Value,
					Top = (int)this.topMarginNumericUpDown.Value,
					Right = (int)this.rightMarginNumericUpDown.Value,
					Bottom = (int)this.bottomMarginNumericUpDown.Value
				};
			}

			// The graphics modes are cleared and refilled from the current grid rows, so entries
			// for items outside the current scope are dropped.
			this.model.GraphicsModes.Clear();
			foreach (DataGridViewRow row in this.dataGridViewGraphicalSettings.Rows)
			{
				GraphicalSettingsPresentation gsp = (GraphicalSettingsPresentation)row.DataBoundItem;
				this.model.GraphicsModes.Add(gsp.ItemGuid, gsp.GraphicsMode);
			}

			this.model.ResolutionMultiplier = this.numericUpDownResolutionMultiplier.Value;

			// With the header unchecked only UseHeader becomes false, and the previous Header
			// object stays in the model. The footer block below follows the same rule.
			this.model.UseHeader = this.checkBoxUseHeader.Checked;
			if (this.model.UseHeader)
			{
				this.model.Header = this.headerSettingsControl.Settings;
				if (this.model.Header != null)
				{
					this.model.Header.Height = (int)this.headerHeight.Value;
				}
			}

			this.model.UseFooter = this.checkBoxUseFooter.Checked;
			if (this.model.UseFooter)
			{
				this.model.Footer = this.footerSettingsControl.Settings;
				if (this.model.Footer != null)
				{
					this.model.Footer.Height = (int)this.footerHeight.Value;
				}
			}

			// Checked bookmark ids are collected only while bookmarks are enabled. Otherwise the
			// model's bookmark list ends up empty.
			List<Guid> bookmarks = new List<Guid>();
			if (this.checkBoxUseBookmarks.Checked)
			{
				for (int i = 0; i < this.checkedListBoxBookmarks.Items.Count; i++)
				{
					if (this.checkedListBoxBookmarks.GetItemChecked(i))
					{
						BookmarkPresentation bp = (BookmarkPresentation)this.checkedListBoxBookmarks.Items[i];
						bookmarks.Add(bp.Id);
					}
				}
			}
			this.model.BookmarkSettings.Clear();
			this.model.BookmarkSettings.AddRange(bookmarks);

			// A new filter settings object is created on each save. Its table, filter and values
			// are filled only when both a table and a filter are selected.
			if (this.checkBoxUseFilters.Checked)
			{
				this.model.FilterBasedExportSettings = new FilterBasedExportSettings();

				if (this.comboBoxFilterCollections.SelectedIndex != -1 && this.comboBoxFilters.SelectedIndex != -1)
				{
					// DataTableIndex is the collection's position in the filtering scheme, as
					// produced by GetDataTableInformations.
					this.model.FilterBasedExportSettings.DataTableIndex = ((KeyValuePresentation)this.comboBoxFilterCollections.SelectedItem).Key;
					KeyValuePresentation selectedFilter = (KeyValuePresentation)this.comboBoxFilters.SelectedItem;
					this.model.FilterBasedExportSettings.SetFilterNameAndIndex(selectedFilter.Value, selectedFilter.Key);
					this.checkedFilterValueControl.FillSettingsFilterValues(this.model.FilterBasedExportSettings.FilterValues);
				}
			}
			else
			{
				this.model.FilterBasedExportSettings = null;
			}

			// The handler is copied to a local before the null check, so an unsubscribe between
			// the check and the call cannot lead to a null invocation.
			EventHandler temp = this.SettingChanged;
			if (temp != null)
			{
				temp(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Refills the bookmark list from BookmarkManager. An item is checked when its id is stored
		/// in settings, and the use-bookmarks box is checked when any ids are stored.
		/// </summary>
		private void UpdateBookmarkSettings(Elteno.Dxp.Application.Document document, PdfExportSettings2 settings)
		{
			this.checkedListBoxBookmarks.Items.Clear();

			if (document == null)
			{
				this.checkBoxUseBookmarks.Checked = false;
				return;
			}

			// Changing Checked raises the checkbox handler, which saves unless saving is blocked.
			this.checkBoxUseBookmarks.Checked = settings != null && settings.BookmarkSettings.Count > 0;
			IEnumerable<Bookmark> bookmarks = AnalysisServices.GetService<BookmarkManager>().GetBookmarks();
			foreach (Bookmark bookmark in bookmarks)
			{
				this.checkedListBoxBookmarks.Items.Add(new BookmarkPresentation(bookmark.Id, bookmark.Name), IsBookmarkSelected(settings, bookmark.Id));
			}
		}

		/// <summary>
		/// Matches by Guid equality against the stored list. Returns false when there are no
		/// settings.
		/// </summary>
		private static bool IsBookmarkSelected(PdfExportSettings2 settings, Guid bookmarkId)
		{
			if (settings == null)
			{
				return false;
			}

			return settings.BookmarkSettings.Any(bookmark => bookmark.Equals(bookmarkId));
		}

		/// <summary>
		/// Switching tabs cancels any filter value load in progress. The completion handler then
		/// runs with Cancelled set.
		/// </summary>
		private void TabControlMain_Selecting(object sender, TabControlCancelEventArgs e)
		{
			if (this.checkedFilterValueControl.IsLoading)
			{
				this.checkedFilterValueControl.CancelLoading();
			}
		}
		#endregion

		#region Filter Methods

		/// <summary>
		/// Yields one entry per filter collection: its position in the scheme as Key and its data
		/// table name as Value. Yields nothing when there is no scheme.
		/// </summary>
		private static IEnumerable<KeyValuePresentation> GetDataTableInformations()
		{
			FilteringScheme filteringScheme = FilteringScheme;
			if (filteringScheme == null)
			{
				yield break;
			}

			for (int i = 0; i < filteringScheme.Count; i++)
			{
				FilterCollection filterCollection = filteringScheme[i];
				KeyValuePresentation info = new KeyValuePresentation(i, filterCollection.DataTableReference.Name);
				yield return info;
			}
		}

		/// <summary>
		/// Yields only filters the value list can show. These are non-partial checkbox hierarchy
		/// filters and column filters with a known distinct count, in both cases at or below
		/// FILTERLIMIT_MAXVALUE. Filters that are neither are skipped.
		/// </summary>
		private static IEnumerable<FilterInfo> GetFilterInformations(FilterCollection filterCollection)
		{
			for (int filterIndex = 0; filterIndex < filterCollection.Count; filterIndex++)
			{
				if (filterCollection[filterIndex].TypeId == FilterTypeIdentifiers.CheckBoxHierarchyFilter)
				{
					CheckBoxHierarchyFilter hierarchyFilter = filterCollection[filterIndex].As<CheckBoxHierarchyFilter>();

					if (hierarchyFilter.IsPartialHierarchy)
					{
						continue; // Not supported in configuration UI
					}

					int leafCount = GetLeafCount(hierarchyFilter);

					if (leafCount <= PdfExportSettings2.FILTERLIMIT_MAXVALUE)
					{
						FilterInfo info = new FilterInfo(filterIndex, filterCollection[filterIndex].Name, leafCount);
						yield return info;
					}
				}
				else
				{
					ColumnFilter column = filterCollection[filterIndex].As<ColumnFilter>();

					// -1 means the distinct count is unknown, and such a column is left out.
					// External data reports 0 and so always passes the limit.
					int distinctValueCount = column != null ? GetDistinctValueCount(column) : -1;

					if (column != null
						&& distinctValueCount != -1 // We can't figure out distinct values cout
						&& distinctValueCount <= PdfExportSettings2.FILTERLIMIT_MAXVALUE)
					{
						FilterInfo info = new FilterInfo(filterIndex, filterCollection[filterIndex].Name, distinctValueCount);
						yield return info;
					}
				}
			}
		}

		/// <summary>
		/// Materializes the values into a collection. Enumerating to the end also sets
		/// isDistinctFilterValueLimitLargerThanMaxLimit, which callers read right after this
		/// returns.
		/// </summary>
		private FilterValueCollection GetFilterValues(Filter filter)
		{
			FilterValueCollection filterValues = new FilterValueCollection();

			foreach (ItemFilterValueInfo filterValue in this.FilterValues(filter))
			{
				filterValues.Add(filterValue);
			}

			return filterValues;
		}

		/// <summary>
		/// Iterator producing at most FILTERLIMIT_MAXVALUE entries. Hierarchy filters are walked
		/// depth first from each root with a shared leaf counter, and column filters yield distinct
		/// key and value pairs with their position.
		/// </summary>
		private IEnumerable<ItemFilterValueInfo> FilterValues(Filter filter)
		{
			int currentCountOfFilterMembers = 0;
			CheckBoxHierarchyFilter hierarchyFilter = filter.As<CheckBoxHierarchyFilter>();
			if (hierarchyFilter != null)
			{
				int leafNodeCounter = 0;
				var hierarchy = hierarchyFilter.CxxDataHierarchy;

				int childPosition = 0;
				foreach (int index in hierarchy.Roots)
				{
					HierarchyFilterValueInfo filterValueInfo = this.GetNode(hierarchy, index, childPosition, PdfExportSettings2.FILTERLIMIT_MAXVALUE, ref leafNodeCounter);

					if (filterValueInfo == null)
					{
						break;
					}

					yield return filterValueInfo;

					childPosition++;
				}

				// For hierarchies the count is the number of leaves visited, so it never goes past
				// the cap.
				currentCountOfFilterMembers = leafNodeCounter;
			}

			ColumnFilter columnFilter = filter.As<ColumnFilter>();
			if (columnFilter != null)
			{
				int childPosition = 0;

				var distinctKeys = columnFilter.DataColumnValues.DistinctKeysSnapshot;

				foreach (var item in distinctKeys.GetKeyValuePairs())
				{
					yield return new ItemFilterValueInfo(childPosition, item.Key.ToString(), item.Value.ToString());

					childPosition++;

					if (childPosition >= PdfExportSettings2.FILTERLIMIT_MAXVALUE)
					{
						break;
					}
				}

				// For columns the count is the full distinct count, not the number yielded. A
				// column with exactly FILTERLIMIT_MAXVALUE values therefore sets the flag even
				// though every value was listed.
				currentCountOfFilterMembers = distinctKeys.Count;
			}

			// Runs only when the iterator is enumerated to the end. A consumer that stops early
			// leaves the flag unchanged.
			this.isDistinctFilterValueLimitLargerThanMaxLimit = currentCountOfFilterMembers >= PdfExportSettings2.FILTERLIMIT_MAXVALUE;
		}

		/// <summary>
		/// Builds one node and its subtree, returning null once the leaf counter reaches
		/// maxLeafNodes, which makes callers stop adding siblings. For example, with a cap of 3 and
		/// root children A(a1, a2) and B(b1, b2), A keeps both leaves, B keeps only b1, and later
		/// roots are skipped.
		/// </summary>
		private HierarchyFilterValueInfo GetNode(CxxDataHierarchy hierarchy, int nodeIndex, int nodePositionInParent, int maxLeafNodes, ref int leafNodeCounter)
		{
			if (leafNodeCounter >= maxLeafNodes)
				return null;

			// The formatted text is the display key. The value is the node's first raw key from a
			// one-index set, falling back to that text when there is none.
			string key = hierarchy.GetFormattedNodeValue_POOR_PERFORMANCE(nodeIndex);
			IndexSet indexSet = new IndexSet(hierarchy.NodeCount, false);
			indexSet.AddIndex(nodeIndex);

			List<object> nodeKeys = new List<object>(hierarchy.GetNodeKeys(indexSet));
			object value = nodeKeys.Count > 0 ? nodeKeys[0] : key;

			if (hierarchy.IsLeaf(nodeIndex))
			{
				leafNodeCounter++;

				return new HierarchyFilterValueInfo(nodePositionInParent, value.ToString(), key);
			}

			HierarchyFilterValueInfo result = new HierarchyFilterValueInfo(nodePositionInParent, value.ToString(), key);
			int childPosition = 0;
			foreach (int child in hierarchy.GetChildren(nodeIndex))
			{
				HierarchyFilterValueInfo childFilterValueInfo = this.GetNode(hierarchy, child, childPosition, maxLeafNodes, ref leafNodeCounter);

				if (childFilterValueInfo == null)
				{
					break;
				}

				result.Childs.Add(childFilterValueInfo);
				childPosition++;
			}

			return result;
		}

		/// <summary>
		/// Returns 0 for external values, so such hierarchy filters always pass the limit check.
		/// </summary>
		private static int GetLeafCount(HierarchyFilter hierarchyFilter)
		{
			if (hierarchyFilter.DataColumnReference.Values.IsExternal)
			{
				return 0;
			}

			return hierarchyFilter.CxxDataHierarchy.Leaves.Count;
		}

		/// <summary>
		/// Returns 0 for external data, -1 when distinct values are not supported, and otherwise
		/// the snapshot's distinct count.
		/// </summary>
		private static int GetDistinctValueCount(ColumnFilter column)
		{
			if (column.DataColumnValues.IsExternal)
			{
				return 0;
			}

			if (!column.DataColumnValues.SupportsDistinctValues)
			{
				return -1;
			}

			return column.DataColumnValues.DistinctKeysSnapshot.Count;
		}

		/// <summary>
		/// Syncs the table combo to the tables used by the scope. It removes items that are no
		/// longer used and appends newly used ones, while kept items keep their positions.
		/// </summary>
		private void UpdateFilterCollectionsComboBoxItems(Elteno.Dxp.Application.Document document, ExportScope scope)
		{
			if (document == null)
			{
				return;
			}

			Collection<string> tableNames = PdfExportSettings2.GetDataTableNamesForExportScope(new EltenoDocumentWrapper(document), scope);
			List<string> keptTableNames = new List<string>();

			// The loop runs backwards so RemoveAt does not shift items that have not been checked
			// yet. Removing the selected item changes the selection, which raises the collection
			// handler.
			for (int i = this.comboBoxFilterCollections.Items.Count - 1; i >= 0; i--)
			{
				KeyValuePresentation item = this.comboBoxFilterCollections.Items[i] as KeyValuePresentation;
				if (!tableNames.Contains(item.Value))
				{
					this.comboBoxFilterCollections.Items.RemoveAt(i);
				}
				else
				{
					keptTableNames.Add(item.Value);
				}
			}

			foreach (KeyValuePresentation info in GetDataTableInformations())
			{
				if (!keptTableNames.Contains(info.Value) && tableNames.Contains(info.Value))
				{
					this.comboBoxFilterCollections.Items.Add(info);
				}
			}
		}

		/// <summary>
		/// With filter settings, selects the table and then the filter whose Key matches the stored
		/// index, and the last match wins. Each selection runs the cascade handlers. Without them,
		/// unchecks filters and clears the filter selection.
		/// </summary>
		private void UpdateFilterSettings(PdfExportSettings2 settings)
		{
			if (settings != null && settings.FilterBasedExportSettings != null)
			{
				this.checkBoxUseFilters.Checked = true;

				foreach (object item in this.comboBoxFilterCollections.Items)
				{
					if (((KeyValuePresentation)item).Key.Equals(settings.FilterBasedExportSettings.DataTableIndex))
					{
						this.comboBoxFilterCollections.SelectedItem = item;
					}
				}

				if (this.comboBoxFilterCollections.SelectedIndex != -1)
				{
					foreach (object item in this.comboBoxFilters.Items)
					{
						if (((KeyValuePresentation)item).Key.Equals(settings.FilterBasedExportSettings.FilterIndex))
						{
							this.comboBoxFilters.SelectedItem = item;
						}
					}
				}
			}
			else
			{
				this.checkBoxUseFilters.Checked = false;
				this.comboBoxFilters.SelectedIndex = -1;
			}
		}

		/// <summary>
		/// Recurses to the leaves and sets Checked only there. Inner nodes keep their own state.
		/// </summary>
		private void CheckUncheckNodes(TreeNode node, bool isChecked)
		{
			if (node.Nodes.Count > 0)
			{
				foreach (TreeNode child in node.Nodes)
				{
					this.CheckUncheckNodes(child, isChecked);
				}
			}
			else
			{
				node.Checked = isChecked;
			}
		}

		#endregion

		/// <summary>
		/// Enabling filters sets up the limit box, enables the table combo and, after the initial
		/// load, selects the first table, which runs the cascade. The filter combo and value list
		/// are enabled only when a selection exists at their level.
		/// </summary>
		private void CheckBoxUseFilters_CheckedChanged(object sender, EventArgs e)
		{
			if (this.checkBoxUseFilters.Checked)
			{
				this.UpdateDistinctFilterValueLimitControl();
				this.comboBoxFilterCollections.Enabled = true;
				if (this.comboBoxFilterCollections.Items.Count > 0)
				{
					if (this.initialSettingsLoaded)
					{
						this.comboBoxFilterCollections.SelectedItem = this.comboBoxFilterCollections.Items[0];
					}
				}
				else
				{
					this.comboBoxFilterCollections.Enabled = false;
				}
				if (this.comboBoxFilterCollections.SelectedIndex != -1)
				{
					this.comboBoxFilters.Enabled = true;
					if (this.initialSettingsLoaded && this.comboBoxFilters.SelectedIndex == -1 && this.comboBoxFilters.Items.Count > 0)
					{
						this.comboBoxFilters.SelectedItem = this.comboBoxFilters.Items[0];
					}
				}
				else
				{
					this.comboBoxFilters.Enabled = false;
				}

				this.checkedFilterValueControl.Enabled = !(this.comboBoxFilters.SelectedIndex == -1);
			}
			else
			{
				// Disabling filters turns off every filter control and saves at once. SaveSettings
				// then sets FilterBasedExportSettings to null.
				this.numericUpDownDistinctFilterValueLimit.Enabled = false;
				this.comboBoxFilterCollections.Enabled = this.comboBoxFilters.Enabled = this.checkedFilterValueControl.Enabled = false;
				this.SaveCurrentSettingsIfNeeded();
			}
		}

		/// <summary>
		/// For an external table the limit is pinned to the maximum and locked. Setting Value
		/// raises the limit's ValueChanged handler if the value actually changes.
		/// </summary>
		private void UpdateDistinctFilterValueLimitControl()
		{
			if (this.IsSelectedTableExternal())
			{
				this.numericUpDownDistinctFilterValueLimit.Value = PdfExportSettings2.FILTERLIMIT_MAXVALUE;
				this.numericUpDownDistinctFilterValueLimit.Enabled = false;
			}
			else
			{
				this.numericUpDownDistinctFilterValueLimit.Enabled = true;
			}
		}
		/// <summary>
		/// Rebuilds the filter combo for the selected table. Only filters whose value count is
		/// within the current limit are listed; with a limit of 100, a filter with 250 values is
		/// omitted.
		/// </summary>
		private void ComboBoxFilterCollection_SelectedIndexChanged(object sender, EventArgs e)
		{
			FilteringScheme filteringScheme = FilteringScheme;
			if (filteringScheme == null)
			{
				return;
			}

			// Repeated events for the same index are ignored. The limit handler sets
			// selectedFilterCollectionIndex to -1 to force this method to rebuild.
			if (this.selectedFilterCollectionIndex == this.comboBoxFilterCollections.SelectedIndex)
			{
				return;
			}

			this.selectedFilterCollectionIndex = this.comboBoxFilterCollections.SelectedIndex;

			if (this.selectedFilterCollectionIndex != -1)
			{
				this.comboBoxFilters.Enabled = true;
				this.comboBoxFilters.Items.Clear();

				int dataTableIndex = ((KeyValuePresentation)this.comboBoxFilterCollections.SelectedItem).Key;

				foreach (FilterInfo info in GetFilterInformations(filteringScheme[dataTableIndex]))
				{
					if(info.ValueCount <= this.numericUpDownDistinctFilterValueLimit.Value)
					{
						this.comboBoxFilters.Items.Add(new KeyValuePresentation(info.Index, info.Name));
					}
				}
				this.UpdateDistinctFilterValueLimitControl();
			}
			else
			{
				this.comboBoxFilters.Enabled = false;
			}

			// After the initial load, a user-driven table change selects the first filter. When
			// the limit box is the sender, or the list is empty, the selection is cleared and the
			// filter handler is run directly.
			if (this.initialSettingsLoaded)
			{
				if(sender != this.numericUpDownDistinctFilterValueLimit && this.comboBoxFilters.Items.Count > 0)
				{
					this.comboBoxFilters.SelectedIndex = 0;
				}
				else
				{
					this.comboBoxFilters.SelectedIndex = -1;
					this.ComboBoxFilters_SelectedIndexChanged(null, null);
				}
			}
		}

		/// <summary>
		/// Loads the values of the selected filter. Repeated events for the same index are skipped,
		/// and the value control is always cleared first.
		/// </summary>
		private void ComboBoxFilters_SelectedIndexChanged(object sender, EventArgs e)
		{
			FilteringScheme filteringScheme = FilteringScheme;
			if (filteringScheme == null)
			{
				return;
			}

			if (this.selectedFilterIndex == this.comboBoxFilters.SelectedIndex)
			{
				return;
			}

			this.selectedFilterIndex = this.comboBoxFilters.SelectedIndex;

			this.checkedFilterValueControl.Clear();

			if (this.selectedFilterIndex != -1)
			{
				this.checkedFilterValueControl.Enabled = true;
				int dataTableIndex = ((KeyValuePresentation)this.comboBoxFilterCollections.SelectedItem).Key;
				int filterIndex = ((KeyValuePresentation)this.comboBoxFilters.SelectedItem).Key;

				// The filter controls are disabled and saving is blocked for the duration of the
				// load. Only CheckedFilterValueControl_AsyncOperationCompleted re-enables these
				// controls.
				this.ChangeFilterValuesLoadingVisualState(true);
				this.blockSaving = true;
				// Both keys are scheme positions recorded by GetDataTableInformations and
				// GetFilterInformations, so they index straight into the scheme.
				Filter filter = filteringScheme[dataTableIndex][filterIndex];
				this.checkedFilterValueControl.PopulateFilterValues(this.GetFilterValues(filter));

				// The flag has just been set by enumerating the values in GetFilterValues, so it
				// describes this filter.
				this.exceedMaxLimitInfoIconLabel.Visible = this.isDistinctFilterValueLimitLargerThanMaxLimit;
				this.exceedMaxLimitInfoTextLabel.Visible = this.isDistinctFilterValueLimitLargerThanMaxLimit;

				return;
			}

			this.checkedFilterValueControl.Enabled = false;
		}

		/// <summary>
		/// Rebuilds the filter list under the new limit. It remembers the current filter key and
		/// its checked value indexes, then reselects that filter if it is still listed, or else the
		/// first filter. For example, lowering the limit from 500 to 100 drops a selected 250-value
		/// filter, and the first remaining filter is chosen.
		/// </summary>
		private void NumericUpDownDistinctFilterValueLimit_ValueChanged(object sender, EventArgs e)
		{
			this.selectedFilterCollectionIndex = -1;
			this.prevFilterKey = -1;
			this.prevSelectedFilterValueIndexes = new Collection<int>();

			if (this.selectedFilterIndex != -1)
			{
				this.prevFilterKey = ((KeyValuePresentation)this.comboBoxFilters.Items[this.selectedFilterIndex]).Key;
				this.prevSelectedFilterValueIndexes = this.checkedFilterValueControl.CheckedIndexes;
			}

			this.selectedFilterIndex = -1;
			// Passing the limit control as sender keeps the collection handler from auto-selecting
			// the first filter, so the previous filter can be restored below.
			this.ComboBoxFilterCollection_SelectedIndexChanged(sender, null);

			if (this.comboBoxFilters.SelectedIndex == -1)
			{
				foreach (KeyValuePresentation item in this.comboBoxFilters.Items)
				{
					if (item.Key == this.prevFilterKey)
					{
						// Reselecting the filter starts a load. When it completes,
						// RestoreSelectedFilterValues reapplies the remembered checks.
						this.comboBoxFilters.SelectedItem = item;
						return;
					}
				}
			}

			if (this.comboBoxFilters.Items.Count > 0)
			{
				this.comboBoxFilters.SelectedIndex = 0;
				return;
			}

			this.checkedFilterValueControl.Clear();
		}
		
		/// <summary>
		/// During a load the use-filters box, both combos and the limit are disabled. Afterwards
		/// each is re-enabled only if filters are on, and the limit only if the table is not
		/// external.
		/// </summary>
		private void ChangeFilterValuesLoadingVisualState(bool loading)
		{
			this.checkBoxUseFilters.Enabled = !loading;
			this.comboBoxFilterCollections.Enabled = !loading && this.checkBoxUseFilters.Checked;
			this.numericUpDownDistinctFilterValueLimit.Enabled = !loading && this.checkBoxUseFilters.Checked && !this.IsSelectedTableExternal();
			this.comboBoxFilters.Enabled = !loading && this.checkBoxUseFilters.Checked;
		}

		/// <summary>
		/// Checked value indexes captured before a limit change. Null once they have been applied
		/// to the filter they came from.
		/// </summary>
		private Collection<int> prevSelectedFilterValueIndexes;

		/// <summary>
		/// Finds the remembered filter. If it is not selected yet, it is selected, which starts a
		/// new load, and the indexes are kept for that load's completion. If it is already
		/// selected, the indexes are applied and then discarded.
		/// </summary>
		private void RestoreSelectedFilterValues()
		{
			this.blockSaving = true;
			if (this.prevSelectedFilterValueIndexes == null)
			{
				return;
			}
			for (int index = 0; index < this.comboBoxFilters.Items.Count; index++)
			{
				if (((KeyValuePresentation)this.comboBoxFilters.Items[index]).Key.Equals(this.prevFilterKey))
				{
					bool same = false;
					if (this.comboBoxFilters.SelectedIndex == index)
					{
						same = true;
					}
					else
					{
						this.comboBoxFilters.SelectedIndex = index;
					}

					this.checkedFilterValueControl.SetFilterValuesCheckedFromList(this.prevSelectedFilterValueIndexes);

					if (!same)
					{
						break;
					}

					this.prevSelectedFilterValueIndexes = null;
					break;
				}
			}
			this.blockSaving = false;
		}

		/// <summary>
		/// Looks up the selected table by its display name in the document's tables. Returns false
		/// when nothing is selected or the name is not found.
		/// </summary>
		private bool IsSelectedTableExternal()
		{
			if (comboBoxFilterCollections.SelectedIndex < 0)
			{
				return false;
			}

			KeyValuePresentation selectedItem = this.comboBoxFilterCollections.SelectedItem as KeyValuePresentation;
			if (selectedItem == null)
			{
				return false;
			}

			DataTable table;
			if (!AnalysisServices.GetService<AnalysisApplication>().Document.Data.Tables.TryGetValue(selectedItem.Value, out table))
			{
				return false;
			}

			return table.IsExternal;
		}

		#region CheckedFilterValueControl Events

		/// <summary>
		/// Runs when a value load ends. It closes the form if closing was requested, re-enables the
		/// filter controls, clears the filter on cancel or restores remembered checks otherwise,
		/// then unblocks saving and saves.
		/// </summary>
		private void CheckedFilterValueControl_AsyncOperationCompleted(object sender, AsycOperationCompletedEventArgs e)
		{
			if (this.formClosingRequested)
			{
				this.ParentForm.Close();
			}

			this.ChangeFilterValuesLoadingVisualState(false);

			if (e.Cancelled)
			{
				this.comboBoxFilters.SelectedIndex = -1;
			}
			else
			{
				RestoreSelectedFilterValues();
			}
			this.blockSaving = false;
			this.SaveCurrentSettingsIfNeeded();
		}

		/// <summary>
		/// Check changes in the value list are saved like any other control change.
		/// </summary>
		private void CheckedFilterValueControl_SettingsChanged(object sender, EventArgs e)
		{
			this.SaveCurrentSettingsIfNeeded();
		}
		#endregion
		/// <summary>
		/// Gets the help topic to map to.
		/// </summary>
		public string HelpTopic
		{
			get
			{
				string result = null;
				if (this.tabControlMain.SelectedTab == this.tabPageBasic)
					result = "304004";
				else if (this.tabControlMain.SelectedTab == this.tabPageAdvanced)
					result = "304005";
				else if (this.tabControlMain.SelectedTab == this.tabPageBookmarks)
					result = "304006";
				else if (this.tabControlMain.SelectedTab == this.tabPageFilters)
					result = "304007";
				return result;
			}
		}

		/// <summary>
		/// Cancels loading of, for instance, distinct values.
		/// </summary>
		/// <param name="formClosingRequested">Set to <code>true</code> if load operations should be canceled because the form is closing.
		/// Default value is <code>false</code>.</param>
		public void CancelLoading(bool formClosingRequested)
		{
			// The closing flag is only ever set, never cleared. Cancellation ends in the
			// completion handler, which closes the parent form.
			if (formClosingRequested)
			{
				this.formClosingRequested = true;
			}

			this.checkedFilterValueControl.CancelLoading();
		}

		/// <summary>
		/// Gets a value indicating whether this instance is loading.
		/// </summary>
		public bool IsLoading
		{
			// True while the value control is still loading filter values.
			get
			{
				return this.checkedFilterValueControl.IsLoading;
			}
		}
		
		#region Configuration & Methods

		/// <summary>
		/// Forwards wheel events to the graphics grid by calling its protected OnMouseWheel. This
		/// happens only when the grid is visible and the event location falls inside the grid's
		/// Bounds.
		/// </summary>
		private void PdfExportSettingsControl_MouseWheel(object sender, MouseEventArgs e)
		{
			if (this.dataGridViewGraphicalSettings.Visible)
			{
				if (this.dataGridViewGraphicalSettings.Bounds.Contains(e.Location))
				{
					this.dataGridViewOnMouseWheelMethod.Invoke(this.dataGridViewGraphicalSettings, new object[] { e });
				}
			}
		}

		/// <summary>
		/// Fills the graphics mode column, export scope and page layout combos. The scope list
		/// depends on the document: active visualization only when a visual is active, and
		/// details-on-demand only when a table plot is active.
		/// </summary>
		private void PopulateComboBoxes()
		{
            Elteno.Dxp.Application.Document document = AnalysisServices.GetService<AnalysisApplication>().Document;

            // The column's items are the localized Vector and Raster texts. The Raster and Vector
            // buttons and the double-click cycling look up these same strings.
            foreach (string item in new string[] { LocalizationManager.GetLocalizedTextForGraphicsMode(Elteno.Dxp.Application.Export.Pdf.Settings.GraphicsMode.Vector), LocalizationManager.GetLocalizedTextForGraphicsMode(Elteno.Dxp.Application.Export.Pdf.Settings.GraphicsMode.Raster) })
			{
				this.graphicsModeDataGridViewComboBoxColumn.Items.Add(item);
			}

			this.comboBoxExportWhat.Items.Clear();

			if (document != null && document.ActivePageReference.ActiveVisualReference != null)
			{
				this.comboBoxExportWhat.Items.Add(new ExportScopePresentation(ExportScope.ActiveVisualization));
			}

			this.comboBoxExportWhat.Items.Add(new ExportScopePresentation(ExportScope.ActivePage));
			this.comboBoxExportWhat.Items.Add(new ExportScopePresentation(ExportScope.ActivePage));
			this.comboBoxExportWhat.Items.Add(new ExportScopePresentation(ExportScope.AllPages));
			this.comboBoxExportWhat.Items.Add(new ExportScopePresentation(ExportScope.AllPages));

			if (document != null && document.ActivePageReference.DetailsOnDemandPanel.ActiveTablePlot != null)
			{
				this.comboBoxExportWhat.Items.Add(new ExportScopePresentation(ExportScope.DetailsOnDemand));
			}

			// Selecting the first scope raises the scope handler, which builds the grid, bookmark
			// and filter table lists. Initialize has saving blocked at this point.
			this.comboBoxExportWhat.SelectedIndex = 0;

			this.comboBoxPageLayout.Items.Clear();
			foreach (PageLayoutPresentation pageLayout in GeneratePageSizeAndOrientationCombinations())
			{
				this.comboBoxPageLayout.Items.Add(pageLayout);
			}
		}

		#endregion

		/// <summary>
		/// Shared handler that the designer wires to text, checkbox, margin, height and layout
		/// changes.
		/// </summary>
		private void SaveSettingsHandler(object sender, EventArgs e)
		{
			this.SaveCurrentSettingsIfNeeded();
		}

		#region Component Designer generated code

		/// <summary>
		/// Designer container, disposed in Dispose. It owns the binding source that feeds the
		/// graphics grid.
		/// </summary>
		private IContainer components;
		private System.Windows.Forms.TabControl tabControlMain;
		private System.Windows.Forms.TabPage tabPageBasic;
		private System.Windows.Forms.GroupBox groupBoxOptions;
		private System.Windows.Forms.Label labelPageLayout;
		private System.Windows.Forms.CheckBox checkBoxOpenPdfAfterExport;
		private System.Windows.Forms.ComboBox comboBoxPageLayout;
		private System.Windows.Forms.GroupBox groupBoxInclude;
		private System.Windows.Forms.CheckBox checkBoxIncludeTrellisPanelsAndTableRowsNotVisible;
		private System.Windows.Forms.CheckBox checkBoxIncludePageTitle;
		private System.Windows.Forms.CheckBox checkBoxIncludeFilterSettings;
		private System.Windows.Forms.CheckBox checkBoxIncludeDescription;
		private System.Windows.Forms.CheckBox checkBoxIncludeVisualizationTitle;
		private System.Windows.Forms.CheckBox checkBoxUseEntirePage;
		private System.Windows.Forms.Label labelExportWhat;
		private System.Windows.Forms.ComboBox comboBoxExportWhat;
		private System.Windows.Forms.TabPage tabPageAdvanced;
		private HeaderFooterSettingsControl footerSettingsControl;
		private System.Windows.Forms.CheckBox checkBoxUseHeader;
		private System.Windows.Forms.GroupBox groupBoxGraphicalSettings;
		private System.Windows.Forms.Label labelGraphicalMode;
		private System.Windows.Forms.Button buttonRasterAll;
		private System.Windows.Forms.Button buttonVectorAll;
		private System.Windows.Forms.DataGridView dataGridViewGraphicalSettings;
		/// <summary>
		/// Data source of the graphics grid. UpdateGraphicalSettings replaces its list whenever the
		/// scope or the loaded settings change.
		/// </summary>
		private System.Windows.Forms.BindingSource graphicalSettingsPresentationBindingSource;
		private System.Windows.Forms.NumericUpDown numericUpDownResolutionMultiplier;
		private System.Windows.Forms.Label labelResolutionMultiplier;
		private System.Windows.Forms.TabPage tabPageBookmarks;
		private System.Windows.Forms.CheckBox checkBoxUseBookmarks;
		private System.Windows.Forms.CheckedListBox checkedListBoxBookmarks;
		private System.Windows.Forms.Button buttonDeselectAllBookmarks;
		private System.Windows.Forms.Button buttonSelectAllBookmarks;
		private System.Windows.Forms.TabPage tabPageFilters;
		private CheckedFilterValueControl checkedFilterValueControl;
		/// <summary>
		/// Upper bound on a filter's value count for it to be listed. Changing it rebuilds the
		/// filter combo through its ValueChanged handler.
		/// </summary>
		private System.Windows.Forms.NumericUpDown numericUpDownDistinctFilterValueLimit;
		private System.Windows.Forms.Label labelDistinctFilterValueLimit;
		private System.Windows.Forms.ComboBox comboBoxFilterCollections;
		private System.Windows.Forms.Label labelFilterCollection;
		private System.Windows.Forms.Label labelFilterValues;
		private System.Windows.Forms.ComboBox comboBoxFilters;
		private System.Windows.Forms.Label labelFilter;
		private System.Windows.Forms.CheckBox checkBoxUseFilters;
		private System.Windows.Forms.SplitContainer splitContainer;
		private System.Windows.Forms.Label labelDestinationPath;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.TextBox textBoxDestinationPath;
		private System.Windows.Forms.TableLayoutPanel rasterResolutionLayoutPanel;
		private LabelWithDivider labelWithDivider1;
		private System.Windows.Forms.CheckBox checkBoxUseFooter;
		private LabelWithDivider labelWithDivider2;
		private HeaderFooterSettingsControl headerSettingsControl;
		private System.Windows.Forms.DataGridViewTextBoxColumn itemNameDataGridViewTextBoxColumn;
		/// <summary>
		/// Bound to each row's localized mode text. Its items are added in PopulateComboBoxes
		/// rather than in the designer.
		/// </summary>
		private System.Windows.Forms.DataGridViewComboBoxColumn graphicsModeDataGridViewComboBoxColumn;
		private System.Windows.Forms.NumericUpDown footerHeight;
		private System.Windows.Forms.Label labelFooterHeight;
		private System.Windows.Forms.Label labelHeaderHeight;
		private System.Windows.Forms.NumericUpDown headerHeight;
		private System.Windows.Forms.Label exceedMaxLimitInfoTextLabel;
		private System.Windows.Forms.Label exceedMaxLimitInfoIconLabel;
		private System.Windows.Forms.CheckBox checkBoxIncludeAnnotations;
		private System.Windows.Forms.GroupBox marginsGroupBox;
		private System.Windows.Forms.NumericUpDown topMarginNumericUpDown;
		private System.Windows.Forms.NumericUpDown bottomMarginNumericUpDown;
		private System.Windows.Forms.Label bottomMarginLabel;
		private System.Windows.Forms.NumericUpDown rightMarginNumericUpDown;
		private System.Windows.Forms.Label rightMarginLabel;
		private System.Windows.Forms.Label topMarginLabel;
		private System.Windows.Forms.NumericUpDown leftMarginNumericUpDown;
		private System.Windows.Forms.Label leftMarginLabel;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PdfExportSettingsControl));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			this.tabControlMain = new System.Windows.Forms.TabControl();
			this.tabPageBasic = new System.Windows.Forms.TabPage();
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.textBoxDestinationPath = new System.Windows.Forms.TextBox();
			this.labelDestinationPath = new System.Windows.Forms.Label();
			this.marginsGroupBox = new System.Windows.Forms.GroupBox();
			this.topMarginNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.bottomMarginNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.bottomMarginLabel = new System.Windows.Forms.Label();
			this.rightMarginNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.rightMarginLabel = new System.Windows.Forms.Label();
			this.topMarginLabel = new System.Windows.Forms.Label();
			this.leftMarginNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.leftMarginLabel = new System.Windows.Forms.Label();
			this.labelExportWhat = new System.Windows.Forms.Label();
			this.groupBoxOptions = new System.Windows.Forms.GroupBox();
			this.labelPageLayout = new System.Windows.Forms.Label();
			this.checkBoxOpenPdfAfterExport = new System.Windows.Forms.CheckBox();
			this.comboBoxPageLayout = new System.Windows.Forms.ComboBox();
			this.comboBoxExportWhat = new System.Windows.Forms.ComboBox();
			this.groupBoxInclude = new System.Windows.Forms.GroupBox();
			this.checkBoxIncludeAnnotations = new System.Windows.Forms.CheckBox();
			this.checkBoxIncludeTrellisPanelsAndTableRowsNotVisible = new System.Windows.Forms.CheckBox();
			this.checkBoxIncludePageTitle = new System.Windows.Forms.CheckBox();
			this.checkBoxIncludeFilterSettings = new System.Windows.Forms.CheckBox();
			this.checkBoxIncludeDescription = new System.Windows.Forms.CheckBox();
			this.checkBoxIncludeVisualizationTitle = new System.Windows.Forms.CheckBox();
			this.checkBoxUseEntirePage = new System.Windows.Forms.CheckBox();
			this.tabPageAdvanced = new System.Windows.Forms.TabPage();
			this.footerHeight = new System.Windows.Forms.NumericUpDown();
			this.labelFooterHeight = new System.Windows.Forms.Label();
			this.labelHeaderHeight = new System.Windows.Forms.Label();
			this.headerHeight = new System.Windows.Forms.NumericUpDown();
			this.checkBoxUseFooter = new System.Windows.Forms.CheckBox();
			this.groupBoxGraphicalSettings = new System.Windows.Forms.GroupBox();
			this.rasterResolutionLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.numericUpDownResolutionMultiplier = new System.Windows.Forms.NumericUpDown();
			this.labelResolutionMultiplier = new System.Windows.Forms.Label();
			this.labelGraphicalMode = new System.Windows.Forms.Label();
			this.buttonRasterAll = new System.Windows.Forms.Button();
			this.buttonVectorAll = new System.Windows.Forms.Button();
			this.dataGridViewGraphicalSettings = new System.Windows.Forms.DataGridView();
			this.itemNameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.graphicsModeDataGridViewComboBoxColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.graphicalSettingsPresentationBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.checkBoxUseHeader = new System.Windows.Forms.CheckBox();
			this.labelWithDivider2 = new LabelWithDivider();
			this.labelWithDivider1 = new LabelWithDivider();
			this.footerSettingsControl = new HeaderFooterSettingsControl();
			this.headerSettingsControl = new HeaderFooterSettingsControl();
			this.tabPageBookmarks = new System.Windows.Forms.TabPage();
			this.checkBoxUseBookmarks = new System.Windows.Forms.CheckBox();
			this.checkedListBoxBookmarks = new System.Windows.Forms.CheckedListBox();
			this.buttonDeselectAllBookmarks = new System.Windows.Forms.Button();
			this.buttonSelectAllBookmarks = new System.Windows.Forms.Button();
			this.tabPageFilters = new System.Windows.Forms.TabPage();
			this.exceedMaxLimitInfoTextLabel = new System.Windows.Forms.Label();
			this.exceedMaxLimitInfoIconLabel = new System.Windows.Forms.Label();
			this.checkedFilterValueControl = new CheckedFilterValueControl();
			this.numericUpDownDistinctFilterValueLimit = new System.Windows.Forms.NumericUpDown();
			this.labelDistinctFilterValueLimit = new System.Windows.Forms.Label();
			this.comboBoxFilterCollections = new System.Windows.Forms.ComboBox();
			this.labelFilterCollection = new System.Windows.Forms.Label();
			this.labelFilterValues = new System.Windows.Forms.Label();
			this.comboBoxFilters = new System.Windows.Forms.ComboBox();
			this.labelFilter = new System.Windows.Forms.Label();
			this.checkBoxUseFilters = new System.Windows.Forms.CheckBox();
			this.tabControlMain.SuspendLayout();
			this.tabPageBasic.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.marginsGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.topMarginNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.bottomMarginNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rightMarginNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.leftMarginNumericUpDown)).BeginInit();
			this.groupBoxOptions.SuspendLayout();
			this.groupBoxInclude.SuspendLayout();
			this.tabPageAdvanced.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.footerHeight)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.headerHeight)).BeginInit();
			this.groupBoxGraphicalSettings.SuspendLayout();
			this.rasterResolutionLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownResolutionMultiplier)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewGraphicalSettings)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.graphicalSettingsPresentationBindingSource)).BeginInit();
			this.tabPageBookmarks.SuspendLayout();
			this.tabPageFilters.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownDistinctFilterValueLimit)).BeginInit();
			this.SuspendLayout();
			// 
			// tabControlMain
			// 
			this.tabControlMain.Controls.Add(this.tabPageBasic);
			this.tabControlMain.Controls.Add(this.tabPageAdvanced);
			this.tabControlMain.Controls.Add(this.tabPageBookmarks);
			this.tabControlMain.Controls.Add(this.tabPageFilters);
			resources.ApplyResources(this.tabControlMain, "tabControlMain");
			this.tabControlMain.Name = "tabControlMain";
			this.tabControlMain.SelectedIndex = 0;
			this.tabControlMain.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.TabControlMain_Selecting);
			// 
			// tabPageBasic
			// 
			this.tabPageBasic.Controls.Add(this.splitContainer);
			resources.ApplyResources(this.tabPageBasic, "tabPageBasic");
			this.tabPageBasic.Name = "tabPageBasic";
			this.tabPageBasic.UseVisualStyleBackColor = true;
			// 
			// splitContainer
			// 
			resources.ApplyResources(this.splitContainer, "splitContainer");
			this.splitContainer.Name = "splitContainer";
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.Controls.Add(this.buttonBrowse);
			this.splitContainer.Panel1.Controls.Add(this.textBoxDestinationPath);
			this.splitContainer.Panel1.Controls.Add(this.labelDestinationPath);
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.marginsGroupBox);
			this.splitContainer.Panel2.Controls.Add(this.labelExportWhat);
			this.splitContainer.Panel2.Controls.Add(this.groupBoxOptions);
			this.splitContainer.Panel2.Controls.Add(this.comboBoxExportWhat);
			this.splitContainer.Panel2.Controls.Add(this.groupBoxInclude);
			this.splitContainer.Panel2.Controls.Add(this.checkBoxUseEntirePage);
			// 
			// buttonBrowse
			// 
			resources.ApplyResources(this.buttonBrowse, "buttonBrowse");
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.ButtonBrowse_Click);
			// 
			// textBoxDestinationPath
			// 
			resources.ApplyResources(this.textBoxDestinationPath, "textBoxDestinationPath");
			this.textBoxDestinationPath.Name = "textBoxDestinationPath";
			this.textBoxDestinationPath.TextChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// labelDestinationPath
			// 
			resources.ApplyResources(this.labelDestinationPath, "labelDestinationPath");
			this.labelDestinationPath.Name = "labelDestinationPath";
			// 
			// marginsGroupBox
			// 
			resources.ApplyResources(this.marginsGroupBox, "marginsGroupBox");
			this.marginsGroupBox.Controls.Add(this.topMarginNumericUpDown);
			this.marginsGroupBox.Controls.Add(this.bottomMarginNumericUpDown);
			this.marginsGroupBox.Controls.Add(this.bottomMarginLabel);
			this.marginsGroupBox.Controls.Add(this.rightMarginNumericUpDown);
			this.marginsGroupBox.Controls.Add(this.rightMarginLabel);
			this.marginsGroupBox.Controls.Add(this.topMarginLabel);
			this.marginsGroupBox.Controls.Add(this.leftMarginNumericUpDown);
			this.marginsGroupBox.Controls.Add(this.leftMarginLabel);
			this.marginsGroupBox.Name = "marginsGroupBox";
			this.marginsGroupBox.TabStop = false;
			// 
			// topMarginNumericUpDown
			// 
			resources.ApplyResources(this.topMarginNumericUpDown, "topMarginNumericUpDown");
			this.topMarginNumericUpDown.Name = "topMarginNumericUpDown";
			this.topMarginNumericUpDown.ValueChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// bottomMarginNumericUpDown
			// 
			resources.ApplyResources(this.bottomMarginNumericUpDown, "bottomMarginNumericUpDown");
			this.bottomMarginNumericUpDown.Name = "bottomMarginNumericUpDown";
			this.bottomMarginNumericUpDown.ValueChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// bottomMarginLabel
			// 
			resources.ApplyResources(this.bottomMarginLabel, "bottomMarginLabel");
			this.bottomMarginLabel.Name = "bottomMarginLabel";
			// 
			// rightMarginNumericUpDown
			// 
			resources.ApplyResources(this.rightMarginNumericUpDown, "rightMarginNumericUpDown");
			this.rightMarginNumericUpDown.Name = "rightMarginNumericUpDown";
			this.rightMarginNumericUpDown.ValueChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// rightMarginLabel
			// 
			resources.ApplyResources(this.rightMarginLabel, "rightMarginLabel");
			this.rightMarginLabel.Name = "rightMarginLabel";
			// 
			// topMarginLabel
			// 
			resources.ApplyResources(this.topMarginLabel, "topMarginLabel");
			this.topMarginLabel.Name = "topMarginLabel";
			// 
			// leftMarginNumericUpDown
			// 
			resources.ApplyResources(this.leftMarginNumericUpDown, "leftMarginNumericUpDown");
			this.leftMarginNumericUpDown.Name = "leftMarginNumericUpDown";
			this.leftMarginNumericUpDown.ValueChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// leftMarginLabel
			// 
			resources.ApplyResources(this.leftMarginLabel, "leftMarginLabel");
			this.leftMarginLabel.Name = "leftMarginLabel";
			// 
			// labelExportWhat
			// 
			resources.ApplyResources(this.labelExportWhat, "labelExportWhat");
			this.labelExportWhat.Name = "labelExportWhat";
			// 
			// groupBoxOptions
			// 
			resources.ApplyResources(this.groupBoxOptions, "groupBoxOptions");
			this.groupBoxOptions.Controls.Add(this.labelPageLayout);
			this.groupBoxOptions.Controls.Add(this.checkBoxOpenPdfAfterExport);
			this.groupBoxOptions.Controls.Add(this.comboBoxPageLayout);
			this.groupBoxOptions.Name = "groupBoxOptions";
			this.groupBoxOptions.TabStop = false;
			// 
			// labelPageLayout
			// 
			resources.ApplyResources(this.labelPageLayout, "labelPageLayout");
			this.labelPageLayout.Name = "labelPageLayout";
			// 
			// checkBoxOpenPdfAfterExport
			// 
			resources.ApplyResources(this.checkBoxOpenPdfAfterExport, "checkBoxOpenPdfAfterExport");
			this.checkBoxOpenPdfAfterExport.Name = "checkBoxOpenPdfAfterExport";
			this.checkBoxOpenPdfAfterExport.UseVisualStyleBackColor = true;
			this.checkBoxOpenPdfAfterExport.CheckedChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// comboBoxPageLayout
			// 
			this.comboBoxPageLayout.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.comboBoxPageLayout, "comboBoxPageLayout");
			this.comboBoxPageLayout.FormattingEnabled = true;
			this.comboBoxPageLayout.Name = "comboBoxPageLayout";
			this.comboBoxPageLayout.SelectedIndexChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// comboBoxExportWhat
			// 
			this.comboBoxExportWhat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxExportWhat.FormattingEnabled = true;
			resources.ApplyResources(this.comboBoxExportWhat, "comboBoxExportWhat");
			this.comboBoxExportWhat.Name = "comboBoxExportWhat";
			this.comboBoxExportWhat.SelectedIndexChanged += new System.EventHandler(this.ComboBoxExportWhat_SelectedIndexChanged);
			// 
			// groupBoxInclude
			// 
			resources.ApplyResources(this.groupBoxInclude, "groupBoxInclude");
			this.groupBoxInclude.Controls.Add(this.checkBoxIncludeAnnotations);
			this.groupBoxInclude.Controls.Add(this.checkBoxIncludeTrellisPanelsAndTableRowsNotVisible);
			this.groupBoxInclude.Controls.Add(this.checkBoxIncludePageTitle);
			this.groupBoxInclude.Controls.Add(this.checkBoxIncludeFilterSettings);
			this.groupBoxInclude.Controls.Add(this.checkBoxIncludeDescription);
			this.groupBoxInclude.Controls.Add(this.checkBoxIncludeVisualizationTitle);
			this.groupBoxInclude.Name = "groupBoxInclude";
			this.groupBoxInclude.TabStop = false;
			// 
			// checkBoxIncludeAnnotations
			// 
			resources.ApplyResources(this.checkBoxIncludeAnnotations, "checkBoxIncludeAnnotations");
			this.checkBoxIncludeAnnotations.Name = "checkBoxIncludeAnnotations";
			this.checkBoxIncludeAnnotations.UseVisualStyleBackColor = true;
			this.checkBoxIncludeAnnotations.CheckedChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// checkBoxIncludeTrellisPanelsAndTableRowsNotVisible
			// 
			resources.ApplyResources(this.checkBoxIncludeTrellisPanelsAndTableRowsNotVisible, "checkBoxIncludeTrellisPanelsAndTableRowsNotVisible");
			this.checkBoxIncludeTrellisPanelsAndTableRowsNotVisible.Name = "checkBoxIncludeTrellisPanelsAndTableRowsNotVisible";
			this.checkBoxIncludeTrellisPanelsAndTableRowsNotVisible.UseVisualStyleBackColor = true;
			this.checkBoxIncludeTrellisPanelsAndTableRowsNotVisible.CheckedChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// checkBoxIncludePageTitle
			// 
			resources.ApplyResources(this.checkBoxIncludePageTitle, "checkBoxIncludePageTitle");
			this.checkBoxIncludePageTitle.Name = "checkBoxIncludePageTitle";
			this.checkBoxIncludePageTitle.UseVisualStyleBackColor = true;
			this.checkBoxIncludePageTitle.CheckedChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// checkBoxIncludeFilterSettings
			// 
			resources.ApplyResources(this.checkBoxIncludeFilterSettings, "checkBoxIncludeFilterSettings");
			this.checkBoxIncludeFilterSettings.Name = "checkBoxIncludeFilterSettings";
			this.checkBoxIncludeFilterSettings.UseVisualStyleBackColor = true;
			this.checkBoxIncludeFilterSettings.CheckedChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// checkBoxIncludeDescription
			// 
			resources.ApplyResources(this.checkBoxIncludeDescription, "checkBoxIncludeDescription");
			this.checkBoxIncludeDescription.Name = "checkBoxIncludeDescription";
			this.checkBoxIncludeDescription.UseVisualStyleBackColor = true;
			this.checkBoxIncludeDescription.CheckedChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// checkBoxIncludeVisualizationTitle
			// 
			resources.ApplyResources(this.checkBoxIncludeVisualizationTitle, "checkBoxIncludeVisualizationTitle");
			this.checkBoxIncludeVisualizationTitle.Name = "checkBoxIncludeVisualizationTitle";
			this.checkBoxIncludeVisualizationTitle.UseVisualStyleBackColor = true;
			this.checkBoxIncludeVisualizationTitle.CheckedChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// checkBoxUseEntirePage
			// 
			resources.ApplyResources(this.checkBoxUseEntirePage, "checkBoxUseEntirePage");
			this.checkBoxUseEntirePage.Name = "checkBoxUseEntirePage";
			this.checkBoxUseEntirePage.UseVisualStyleBackColor = true;
			this.checkBoxUseEntirePage.CheckedChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// tabPageAdvanced
			// 
			this.tabPageAdvanced.Controls.Add(this.footerHeight);
			this.tabPageAdvanced.Controls.Add(this.labelFooterHeight);
			this.tabPageAdvanced.Controls.Add(this.labelHeaderHeight);
			this.tabPageAdvanced.Controls.Add(this.headerHeight);
			this.tabPageAdvanced.Controls.Add(this.checkBoxUseFooter);
			this.tabPageAdvanced.Controls.Add(this.groupBoxGraphicalSettings);
			this.tabPageAdvanced.Controls.Add(this.checkBoxUseHeader);
			this.tabPageAdvanced.Controls.Add(this.labelWithDivider2);
			this.tabPageAdvanced.Controls.Add(this.labelWithDivider1);
			this.tabPageAdvanced.Controls.Add(this.footerSettingsControl);
			this.tabPageAdvanced.Controls.Add(this.headerSettingsControl);
			resources.ApplyResources(this.tabPageAdvanced, "tabPageAdvanced");
			this.tabPageAdvanced.Name = "tabPageAdvanced";
			this.tabPageAdvanced.UseVisualStyleBackColor = true;
			// 
			// footerHeight
			// 
			resources.ApplyResources(this.footerHeight, "footerHeight");
			this.footerHeight.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
			this.footerHeight.Name = "footerHeight";
			this.footerHeight.Value = new decimal(new int[] { 25, 0, 0, 0 });
			this.footerHeight.ValueChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// labelFooterHeight
			// 
			resources.ApplyResources(this.labelFooterHeight, "labelFooterHeight");
			this.labelFooterHeight.Name = "labelFooterHeight";
			// 
			// labelHeaderHeight
			// 
			resources.ApplyResources(this.labelHeaderHeight, "labelHeaderHeight");
			this.labelHeaderHeight.Name = "labelHeaderHeight";
			// 
			// headerHeight
			// 
			resources.ApplyResources(this.headerHeight, "headerHeight");
			this.headerHeight.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
			this.headerHeight.Name = "headerHeight";
			this.headerHeight.Value = new decimal(new int[] { 25, 0, 0, 0 });
			this.headerHeight.ValueChanged += new System.EventHandler(this.SaveSettingsHandler);
			// 
			// checkBoxUseFooter
			// 
			resources.ApplyResources(this.checkBoxUseFooter, "checkBoxUseFooter");
			this.checkBoxUseFooter.Name = "checkBoxUseFooter";
			this.checkBoxUseFooter.UseVisualStyleBackColor = true;
			this.checkBoxUseFooter.CheckedChanged += new System.EventHandler(this.CheckBoxUseFooter_CheckedChanged);
			// 
			// groupBoxGraphicalSettings
			// 
			resources.ApplyResources(this.groupBoxGraphicalSettings, "groupBoxGraphicalSettings");
			this.groupBoxGraphicalSettings.Controls.Add(this.rasterResolutionLayoutPanel);
			this.groupBoxGraphicalSettings.Controls.Add(this.labelGraphicalMode);
			this.groupBoxGraphicalSettings.Controls.Add(this.buttonRasterAll);
			this.groupBoxGraphicalSettings.Controls.Add(this.buttonVectorAll);
			this.groupBoxGraphicalSettings.Controls.Add(this.dataGridViewGraphicalSettings);
			this.groupBoxGraphicalSettings.Name = "groupBoxGraphicalSettings";
			this.groupBoxGraphicalSettings.TabStop = false;
			// 
			// rasterResolutionLayoutPanel
			// 
			resources.ApplyResources(this.rasterResolutionLayoutPanel, "rasterResolutionLayoutPanel");
			this.rasterResolutionLayoutPanel.Controls.Add(this.numericUpDownResolutionMultiplier, 1, 0);
			this.rasterResolutionLayoutPanel.Controls.Add(this.labelResolutionMultiplier, 0, 0);
			this.rasterResolutionLayoutPanel.Name = "rasterResolutionLayoutPanel";
			// 
			// numericUpDownResolutionMultiplier
			// 
			resources.ApplyResources(this.numericUpDownResolutionMultiplier, "numericUpDownResolutionMultiplier");
			this.numericUpDownResolutionMultiplier.DecimalPlaces = 1;
			this.numericUpDownResolutionMultiplier.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
			this.numericUpDownResolutionMultiplier.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
			this.numericUpDownResolutionMultiplier.Minimum = new decimal(new int[] { 5, 0, 0, 65536 });
			this.numericUpDownResolutionMultiplier.Name = "numericUpDownResolutionMultiplier";
			this.numericUpDownResolutionMultiplier.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.numericUpDownResolutionMultiplier.ValueChanged += new System.EventHandler(this.NumericUpDownResolutionMultiplier_ValueChanged);
			// 
			// labelResolutionMultiplier
			// 
			resources.ApplyResources(this.labelResolutionMultiplier, "labelResolutionMultiplier");
			this.labelResolutionMultiplier.AutoEllipsis = true;
			this.labelResolutionMultiplier.Name = "labelResolutionMultiplier";
			// 
			// labelGraphicalMode
			// 
			resources.ApplyResources(this.labelGraphicalMode, "labelGraphicalMode");
			this.labelGraphicalMode.Name = "labelGraphicalMode";
			// 
			// buttonRasterAll
			// 
			resources.ApplyResources(this.buttonRasterAll, "buttonRasterAll");
			this.buttonRasterAll.Name = "buttonRasterAll";
			this.buttonRasterAll.UseVisualStyleBackColor = true;
			this.buttonRasterAll.Click += new System.EventHandler(this.ButtonRasterAll_Click);
			// 
			// buttonVectorAll
			// 
			resources.ApplyResources(this.buttonVectorAll, "buttonVectorAll");
			this.buttonVectorAll.Name = "buttonVectorAll";
			this.buttonVectorAll.UseVisualStyleBackColor = true;
			this.buttonVectorAll.Click += new System.EventHandler(this.ButtonVectorAll_Click);
			// 
			// dataGridViewGraphicalSettings
			// 
			this.dataGridViewGraphicalSettings.AllowUserToAddRows = false;
			this.dataGridViewGraphicalSettings.AllowUserToDeleteRows = false;
			this.dataGridViewGraphicalSettings.AllowUserToResizeColumns = false;
			this.dataGridViewGraphicalSettings.AllowUserToResizeRows = false;
			resources.ApplyResources(this.dataGridViewGraphicalSettings, "dataGridViewGraphicalSettings");
			this.dataGridViewGraphicalSettings.AutoGenerateColumns = false;
			this.dataGridViewGraphicalSettings.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
			this.dataGridViewGraphicalSettings.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dataGridViewGraphicalSettings.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridViewGraphicalSettings.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.itemNameDataGridViewTextBoxColumn,
				this.graphicsModeDataGridViewComboBoxColumn});
			this.dataGridViewGraphicalSettings.DataSource = this.graphicalSettingsPresentationBindingSource;
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle1.Padding = new System.Windows.Forms.Padding(1);
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridViewGraphicalSettings.DefaultCellStyle = dataGridViewCellStyle1;
			this.dataGridViewGraphicalSettings.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
			this.dataGridViewGraphicalSettings.Name = "dataGridViewGraphicalSettings";
			this.dataGridViewGraphicalSettings.RowHeadersVisible = false;
			this.dataGridViewGraphicalSettings.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridViewGraphicalSettings.StandardTab = true;
			this.dataGridViewGraphicalSettings.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridViewGraphicalSettings_CellValueChanged);
			this.dataGridViewGraphicalSettings.CurrentCellDirtyStateChanged += new System.EventHandler(this.DataGridViewGraphicalSettings_CurrentCellDirtyStateChanged);
			this.dataGridViewGraphicalSettings.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.DataGridViewGraphicalSettings_EditingControlShowing);
			this.dataGridViewGraphicalSettings.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.DataGridViewGraphicalSettings_MouseDoubleClick);
			// 
			// itemNameDataGridViewTextBoxColumn
			// 
			this.itemNameDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.itemNameDataGridViewTextBoxColumn.DataPropertyName = "ItemName";
			resources.ApplyResources(this.itemNameDataGridViewTextBoxColumn, "itemNameDataGridViewTextBoxColumn");
			this.itemNameDataGridViewTextBoxColumn.Name = "itemNameDataGridViewTextBoxColumn";
			this.itemNameDataGridViewTextBoxColumn.ReadOnly = true;
			// 
			// graphicsModeDataGridViewComboBoxColumn
			// 
			this.graphicsModeDataGridViewComboBoxColumn.DataPropertyName = "GraphicsModeLocalText";
			resources.ApplyResources(this.graphicsModeDataGridViewComboBoxColumn, "graphicsModeDataGridViewComboBoxColumn");
			this.graphicsModeDataGridViewComboBoxColumn.Name = "graphicsModeDataGridViewComboBoxColumn";
			this.graphicsModeDataGridViewComboBoxColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.graphicsModeDataGridViewComboBoxColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// graphicalSettingsPresentationBindingSource
			// 
			this.graphicalSettingsPresentationBindingSource.DataSource = typeof(GraphicalSettingsPresentation);
			// 
			// checkBoxUseHeader
			// 
			resources.ApplyResources(this.checkBoxUseHeader, "checkBoxUseHeader");
			this.checkBoxUseHeader.Name = "checkBoxUseHeader";
			this.checkBoxUseHeader.UseVisualStyleBackColor = true;
			this.checkBoxUseHeader.CheckedChanged += new System.EventHandler(this.CheckBoxUseHeader_CheckedChanged);
			// 
			// labelWithDivider2
			// 
			resources.ApplyResources(this.labelWithDivider2, "labelWithDivider2");
			this.labelWithDivider2.Name = "labelWithDivider2";
			// 
			// labelWithDivider1
			// 
			resources.ApplyResources(this.labelWithDivider1, "labelWithDivider1");
			this.labelWithDivider1.Name = "labelWithDivider1";
			// 
			// footerSettingsControl
			// 
			resources.ApplyResources(this.footerSettingsControl, "footerSettingsControl");
			this.footerSettingsControl.ControlIndex = 0;
			this.footerSettingsControl.Name = "footerSettingsControl";
			// 
			// headerSettingsControl
			// 
			resources.ApplyResources(this.headerSettingsControl, "headerSettingsControl");
			this.headerSettingsControl.ControlIndex = 0;
			this.headerSettingsControl.Name = "headerSettingsControl";
			// 
			// tabPageBookmarks
			// 
			this.tabPageBookmarks.Controls.Add(this.checkBoxUseBookmarks);
			this.tabPageBookmarks.Controls.Add(this.checkedListBoxBookmarks);
			this.tabPageBookmarks.Controls.Add(this.buttonDeselectAllBookmarks);
			this.tabPageBookmarks.Controls.Add(this.buttonSelectAllBookmarks);
			resources.ApplyResources(this.tabPageBookmarks, "tabPageBookmarks");
			this.tabPageBookmarks.Name = "tabPageBookmarks";
			this.tabPageBookmarks.UseVisualStyleBackColor = true;
			// 
			// checkBoxUseBookmarks
			// 
			resources.ApplyResources(this.checkBoxUseBookmarks, "checkBoxUseBookmarks");
			this.checkBoxUseBookmarks.Name = "checkBoxUseBookmarks";
			this.checkBoxUseBookmarks.UseVisualStyleBackColor = true;
			this.checkBoxUseBookmarks.CheckedChanged += new System.EventHandler(this.CheckBoxUseBookmarks_CheckedChanged);
			// 
			// checkedListBoxBookmarks
			// 
			resources.ApplyResources(this.checkedListBoxBookmarks, "checkedListBoxBookmarks");
			this.checkedListBoxBookmarks.CheckOnClick = true;
			this.checkedListBoxBookmarks.FormattingEnabled = true;
			this.checkedListBoxBookmarks.Name = "checkedListBoxBookmarks";
			this.checkedListBoxBookmarks.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.CheckedListBoxBookmarks_ItemCheck);
			// 
			// buttonDeselectAllBookmarks
			// 
			resources.ApplyResources(this.buttonDeselectAllBookmarks, "buttonDeselectAllBookmarks");
			this.buttonDeselectAllBookmarks.Name = "buttonDeselectAllBookmarks";
			this.buttonDeselectAllBookmarks.UseVisualStyleBackColor = true;
			this.buttonDeselectAllBookmarks.Click += new System.EventHandler(this.ButtonSelectDeselectAllBookmarks_Click);
			// 
			// buttonSelectAllBookmarks
			// 
			resources.ApplyResources(this.buttonSelectAllBookmarks, "buttonSelectAllBookmarks");
			this.buttonSelectAllBookmarks.Name = "buttonSelectAllBookmarks";
			this.buttonSelectAllBookmarks.UseVisualStyleBackColor = true;
			this.buttonSelectAllBookmarks.Click += new System.EventHandler(this.ButtonSelectDeselectAllBookmarks_Click);
			// 
			// tabPageFilters
			// 
			this.tabPageFilters.Controls.Add(this.exceedMaxLimitInfoTextLabel);
			this.tabPageFilters.Controls.Add(this.exceedMaxLimitInfoIconLabel);
			this.tabPageFilters.Controls.Add(this.checkedFilterValueControl);
			this.tabPageFilters.Controls.Add(this.numericUpDownDistinctFilterValueLimit);
			this.tabPageFilters.Controls.Add(this.labelDistinctFilterValueLimit);
			this.tabPageFilters.Controls.Add(this.comboBoxFilterCollections);
			this.tabPageFilters.Controls.Add(this.labelFilterCollection);
			this.tabPageFilters.Controls.Add(this.labelFilterValues);
			this.tabPageFilters.Controls.Add(this.comboBoxFilters);
			this.tabPageFilters.Controls.Add(this.labelFilter);
			this.tabPageFilters.Controls.Add(this.checkBoxUseFilters);
			resources.ApplyResources(this.tabPageFilters, "tabPageFilters");
			this.tabPageFilters.Name = "tabPageFilters";
			this.tabPageFilters.UseVisualStyleBackColor = true;
			// 
			// exceedMaxLimitInfoTextLabel
			// 
			resources.ApplyResources(this.exceedMaxLimitInfoTextLabel, "exceedMaxLimitInfoTextLabel");
			this.exceedMaxLimitInfoTextLabel.Name = "exceedMaxLimitInfoTextLabel";
			// 
			// exceedMaxLimitInfoIconLabel
			// 
			resources.ApplyResources(this.exceedMaxLimitInfoIconLabel, "exceedMaxLimitInfoIconLabel");
			this.exceedMaxLimitInfoIconLabel.Name = "exceedMaxLimitInfoIconLabel";
			// 
			// checkedFilterValueControl
			// 
			resources.ApplyResources(this.checkedFilterValueControl, "checkedFilterValueControl");
			this.checkedFilterValueControl.AsynchronMode = false;
			this.checkedFilterValueControl.Name = "checkedFilterValueControl";
			// 
			// numericUpDownDistinctFilterValueLimit
			// 
			resources.ApplyResources(this.numericUpDownDistinctFilterValueLimit, "numericUpDownDistinctFilterValueLimit");
			this.numericUpDownDistinctFilterValueLimit.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
			this.numericUpDownDistinctFilterValueLimit.Name = "numericUpDownDistinctFilterValueLimit";
			this.numericUpDownDistinctFilterValueLimit.Value = new decimal(new int[] { 100, 0, 0, 0 });
			this.numericUpDownDistinctFilterValueLimit.ValueChanged += new System.EventHandler(this.NumericUpDownDistinctFilterValueLimit_ValueChanged);
			// 
			// labelDistinctFilterValueLimit
			// 
			this.labelDistinctFilterValueLimit.AutoEllipsis = true;
			resources.ApplyResources(this.labelDistinctFilterValueLimit, "labelDistinctFilterValueLimit");
			this.labelDistinctFilterValueLimit.Name = "labelDistinctFilterValueLimit";
			// 
			// comboBoxFilterCollections
			// 
			resources.ApplyResources(this.comboBoxFilterCollections, "comboBoxFilterCollections");
			this.comboBoxFilterCollections.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFilterCollections.FormattingEnabled = true;
			this.comboBoxFilterCollections.Name = "comboBoxFilterCollections";
			this.comboBoxFilterCollections.SelectedIndexChanged += new System.EventHandler(this.ComboBoxFilterCollection_SelectedIndexChanged);
			// 
			// labelFilterCollection
			// 
			this.labelFilterCollection.AutoEllipsis = true;
			resources.ApplyResources(this.labelFilterCollection, "labelFilterCollection");
			this.labelFilterCollection.Name = "labelFilterCollection";
			// 
			// labelFilterValues
			// 
			this.labelFilterValues.AutoEllipsis = true;
			resources.ApplyResources(this.labelFilterValues, "labelFilterValues");
			this.labelFilterValues.Name = "labelFilterValues";
			// 
			// comboBoxFilters
			// 
			resources.ApplyResources(this.comboBoxFilters, "comboBoxFilters");
			this.comboBoxFilters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFilters.FormattingEnabled = true;
			this.comboBoxFilters.Name = "comboBoxFilters";
			this.comboBoxFilters.SelectedIndexChanged += new System.EventHandler(this.ComboBoxFilters_SelectedIndexChanged);
			// 
			// labelFilter
			// 
			this.labelFilter.AutoEllipsis = true;
			resources.ApplyResources(this.labelFilter, "labelFilter");
			this.labelFilter.Name = "labelFilter";
			// 
			// checkBoxUseFilters
			// 
			resources.ApplyResources(this.checkBoxUseFilters, "checkBoxUseFilters");
			this.checkBoxUseFilters.Name = "checkBoxUseFilters";
			this.checkBoxUseFilters.UseVisualStyleBackColor = true;
			this.checkBoxUseFilters.CheckedChanged += new System.EventHandler(this.CheckBoxUseFilters_CheckedChanged);
			// 
			// PdfExportSettingsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControlMain);
			this.Name = "PdfExportSettingsControl";
			this.tabControlMain.ResumeLayout(false);
			this.tabPageBasic.ResumeLayout(false);
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel1.PerformLayout();
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
			this.splitContainer.ResumeLayout(false);
			this.marginsGroupBox.ResumeLayout(false);
			this.marginsGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.topMarginNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.bottomMarginNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rightMarginNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.leftMarginNumericUpDown)).EndInit();
			this.groupBoxOptions.ResumeLayout(false);
			this.groupBoxOptions.PerformLayout();
			this.groupBoxInclude.ResumeLayout(false);
			this.groupBoxInclude.PerformLayout();
			this.tabPageAdvanced.ResumeLayout(false);
			this.tabPageAdvanced.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.footerHeight)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.headerHeight)).EndInit();
			this.groupBoxGraphicalSettings.ResumeLayout(false);
			this.groupBoxGraphicalSettings.PerformLayout();
			this.rasterResolutionLayoutPanel.ResumeLayout(false);
			this.rasterResolutionLayoutPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownResolutionMultiplier)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewGraphicalSettings)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.graphicalSettingsPresentationBindingSource)).EndInit();
			this.tabPageBookmarks.ResumeLayout(false);
			this.tabPageBookmarks.PerformLayout();
			this.tabPageFilters.ResumeLayout(false);
			this.tabPageFilters.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownDistinctFilterValueLimit)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
