/*
 * Lets a user edit a library entry's title, description, keywords, analysis document settings and
 * geocoding table settings, working on a clone of the entry that callers read back through Entry.
 * The constructor clones the entry and hands the clone to the embedded entry properties control.
 * It then fills the document and geocoding tabs from the clone's stored properties and, for
 * library administrators, a read-only metadata list. While the dialog is open, the field-change,
 * preview mode and browse handlers recompute whether OK is enabled from field validity and, in
 * custom preview mode, whether an image is present. On OK, control values are written back into
 * the clone, turning combo box indexes into preview modes and bookmark levels with the inverse of
 * the mappings used at load.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
using System.Linq;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Drawing;
using System.Globalization;

namespace Elteno.Dxp.Forms.Application.Library
{
    /// <summary>
    /// Provides the ability to edit properties for a library item.
    /// </summary>
    internal partial class EditLibraryPropertiesDialog : Form
    {
        /// <summary>
        /// Working copy of the edited entry; every read and write in this dialog goes to this
        /// clone, not to the entry passed to the constructor.
        /// </summary>
        private readonly LibraryEntry entry;

        /// <summary>
        /// Set by InitGeocodingProperties and read again in OkButton_Click to decide whether the
        /// geocoding values are checked and saved.
        /// </summary>
        private bool isGeocodingTable;

        /// <summary>
        /// Creates a new instance of the <see cref="EditLibraryPropertiesDialog"/> class.
        /// </summary>
        /// <param name="manager">Manager that owns the entries.</param>
        /// <param name="parentEntry">Parent entry</param>
        /// <param name="entry">Entry to edit</param>
        internal EditLibraryPropertiesDialog(InternalLibraryManager manager, LibraryEntry parentEntry, LibraryEntry entry)
            : this()
        {
            // Cloning comes first because the properties control, the Init methods and the OK
            // handler all touch this.entry, so edits stay off the caller's object until it reads
            // Entry.
            this.entry = entry.Clone(entry.ValidFields);
            entryPropertiesControl1.Init(manager, parentEntry, this.entry);
            // Both Init calls set control values, and some of those settings fire change handlers
            // such as the bookmark and preview mode handlers, so they must run after the control
            // has been given the clone.
            InitAnalysisProperties();
            InitGeocodingProperties();
            if (InternalLibraryManager.IsLibraryAdministrator())
            {
                // Inside this block the unqualified entry is the constructor parameter, so the
                // metadata rows show the original entry's values rather than the clone's.
                propertiesListView.Items.Add(new ListViewItem(new string[] { "Id", entry.IdAsString }));
                if (!String.IsNullOrWhiteSpace(entry.FormatVersion))
                {
                    propertiesListView.Items.Add(new ListViewItem(new string[] { "Format Version", entry.FormatVersion }));
                }
                propertiesListView.Items.Add(new ListViewItem(new string[] { "Created By", entry.CreatedByDisplayName }));
                propertiesListView.Items.Add(new ListViewItem(new string[] { "Date Created", Localization.Format("{0}", entry.CreatedDate) }));
                propertiesListView.Items.Add(new ListViewItem(new string[] { "Modified By", entry.ModifiedByDisplayName }));
                propertiesListView.Items.Add(new ListViewItem(new string[] { "Date Modified", Localization.Format("{0}", entry.ModifiedDate) }));
                // DateTime.MinValue is treated as "no access date recorded", and the row is left
                // out.
                if (entry.AccessedDate != DateTime.MinValue)
                {
                    propertiesListView.Items.Add(new ListViewItem(new string[] { "Date Last Accessed", Localization.Format("{0}", entry.AccessedDate) }));
                }
                if (entry.ItemType.Type != InternalLibraryItemType.KnownType.AnalysisScript)
                {
                    // Analysis scripts get no Size row; every other item type shows the size as
                    // formatted by ByteMeasureConverter.
                    propertiesListView.Items.Add(new ListViewItem(new string[] { "Size", ByteMeasureConverter.Convert(entry.Size) }));
                }
                foreach (string property in entry.Properties.Names)
                {
                    // A property can hold several values, which are joined into one cell, so
                    // values "a" and "b" appear as "a,b".
                    ListViewItem nextItem = new ListViewItem(new string[] { property, String.Join(",", entry.Properties.GetProperty(property)) });
                    propertiesListView.Items.Add(nextItem);
                }
                propertiesTabPage.Enabled = true;
                propertiesTabPage.Visible = true;
            }
            else
            {
                // Disabling and hiding are not enough on a TabControl, which still shows a header
                // for a hidden page, so the page is also removed below.
                propertiesTabPage.Enabled = false;
                propertiesTabPage.Visible = false;
                // It's not a library adminstrator, so removing the tab page all together so that they don't get confused by changing properties at runtime.
                this.propertiesTabControl.TabPages.Remove(this.propertiesTabPage);
            }
        }

        /// <summary>
        /// Runs first for the public constructor through the this() chain, so every control exists
        /// before the entry is loaded into them.
        /// </summary>
        private EditLibraryPropertiesDialog()
        {
            this.InitializeComponent();
            // The columns box is display-only; UpdateGeocodingProperties never writes the columns
            // property back.
            this.geocodingTableColumnsTextBox.ReadOnly = true;
        }

        /// <summary>
        /// Exposes the working entry
        /// </summary>
        public LibraryEntry Entry
        {
            get
            {
                // Returns the clone, including any changes OK has written into it; the caller
                // reads the result from here.
                return entry;
            }
        }

        /// <summary>
        /// Retrieve a scalar value from a property.
        /// If the property is not available or the value cannot be converted to the destination type, then the default value is returned.
        /// </summary>
        /// <typeparam name="T">The destination type of the property value</typeparam>
        /// <param name="properties">The source properties collection.</param>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="defaultValue">The default value to be returned on bad conversion or if the property is not available.</param>
        /// <returns>The converted scalar value.</returns>
        private static T GetPropertyScalarValueOrDefault<T>(LibraryPropertyCollection properties, string propertyName, T defaultValue)
        {
            // Only a property with exactly one value counts as a scalar; a missing property, or
            // one holding two or more values, falls straight through to the default.
            if (properties.TryGetProperty(propertyName, out List<string> values)
                && values.Count == 1)
            {
                try
                {
                    // Invariant culture makes parsing match how UpdateGeocodingProperties writes
                    // values, so "True" becomes true and "42" becomes 42 regardless of the user's
                    // locale; for string T the stored text comes back as is.
                    var scalarValue = Convert.ChangeType(values[0], typeof(T), CultureInfo.InvariantCulture);
                    return scalarValue == null ? defaultValue : (T)scalarValue;
                }
                catch (InvalidCastException)
                {
                    // Invalid cast, invalid value
                }
                catch (FormatException)
                {
                    // Could not convert, invalid value
                }
                catch (OverflowException)
                {
                    // Could not convert, impossible value
                }
                catch (ArgumentNullException)
                {
                    // Could not convert from null, impossible value
                }
            }

            // Reached when the property is absent or not single-valued, or when one of the caught
            // conversion exceptions occurs, for example "abc" read as int.
            return defaultValue;
        }

        private void AllowBookmarksCheckBoxCheckedChanged(object sender, EventArgs e)
        {
			// Keeps the level choice usable only while bookmarks are allowed; setting Checked
			// during loading also fires this, so the combo box matches the loaded state.
			this.bookmarkPermissionsComboBox.Enabled = this.allowBookmarksCheckBox.Checked;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
        }

        private void EntryPropertiesControl1_TextFieldChanged(object sender, EventArgs e)
        {
            // The general tab's title and other fields decide ValidFields, so every text change
            // rechecks whether OK can be pressed.
            SetOKButtonState();
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            // Uses whatever help keyword PropertiesTabControl_SelectedIndexChanged last set for
            // the form, so help follows the selected tab.
            Help.ShowHelp(this, helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        private void InitAnalysisProperties()
        {
            // Every item type other than Analysis gets the document tab disabled and none of its
            // controls loaded, which also means OkButton_Click skips saving them.
            if (this.entry.ItemType.Type != InternalLibraryItemType.KnownType.Analysis)
            {
                this.documentTabPage.Enabled = false;
                return;
            }

            // Resume
			this.allowResumeCheckBox.Checked = AnalysisLibraryProperties.GetLibraryPropertyWebPlayerResume(entry);

            // Bookmarks
            InitBookmarkPermissions();

            // Comments
            InitCommentsPermissions();

            // Preview image
            InitPreview();

            // Make read-only unless the user has admin or write permissions for the analysis.
            if ((entry.Permissions & Permissions.Write) != Permissions.Write)
            {
				// Without the Write flag these controls show the stored settings but cannot be
				// changed; OkButton_Click also refuses to save in that case.
				this.bookmarkPermissionsComboBox.Enabled = false;
				this.allowBookmarksCheckBox.Enabled = false;
                this.allowCommentsCheckBox.Enabled = false;
                this.previewModeComboBox.Enabled = false;
                this.previewBrowseButton.Enabled = false;
                this.previewPictureBox.Enabled = false;
            }
        }

        private void InitBookmarkPermissions()
        {
            // Reads both levels from the clone; the checkbox is ticked when at least one of them
            // is not Disabled.
            BookmarkPermissions.Level privatePermissions = BookmarkPermissions.GetPrivatePermissions(entry);
            BookmarkPermissions.Level publicPermissions = BookmarkPermissions.GetPublicPermissions(entry);
            this.allowBookmarksCheckBox.Checked = privatePermissions != BookmarkPermissions.Level.Disabled || publicPermissions != BookmarkPermissions.Level.Disabled;

            // Calculate combobox selected index.
            // (0) Private: read, Public: none
            // (1) Private: read, Public: write
            // (2) Private: full, Public: write
            // (3) Private: read, Public: read
            int selectedIndex = 0;
            // Order matters: private read with public read-and-write must be tested before the
            // bare public read-and-write case, or it would land on index 2. Example: private
            // Disabled, public Disabled gives index 0 with the checkbox cleared, while private
            // read and public read gives index 3.
            if (privatePermissions == BookmarkPermissions.Level.RequiresReadAccess && publicPermissions == BookmarkPermissions.Level.RequiresReadAndWriteAccess)
            {
                selectedIndex = 1;
            }
            else if (publicPermissions == BookmarkPermissions.Level.RequiresReadAndWriteAccess)
            {
                selectedIndex = 2;
            }
            else if (publicPermissions == BookmarkPermissions.Level.RequiresReadAccess)
            {
                selectedIndex = 3;
            }
            // This index mapping must stay the inverse of the bookmark switch in OkButton_Click,
            // or saving would change permissions the user never touched.
            this.bookmarkPermissionsComboBox.SelectedIndex = selectedIndex;
        }

        private void InitCommentsPermissions()
        {
            // Comments use the same level type as bookmarks, but only two states reach the UI:
            // Disabled unticks the box, and any other level ticks it.
            BookmarkPermissions.Level commentsPermissions = BookmarkPermissions.GetCommentsPermissions(entry);
            allowCommentsCheckBox.Checked = commentsPermissions != BookmarkPermissions.Level.Disabled;
        }

        private void InitGeocodingProperties()
        {
            // A missing, multi-valued or unparsable flag counts as false, so only entries
            // explicitly marked as geocoding tables get an active geocoding tab.
            isGeocodingTable = GetPropertyScalarValueOrDefault(this.entry.Properties, "MapChart.IsGeocodingTable", false);
            if (!isGeocodingTable)
            {
                this.geocodingTabPage.Enabled = false;
                return;
            }

            bool isEnabled = GetPropertyScalarValueOrDefault(this.entry.Properties, "MapChart.IsGeocodingEnabled", true);
            // T is inferred as bool and int from the defaults, so these nullables always receive a
            // value and the .Value reads below cannot fail.
            bool? autoLoad = GetPropertyScalarValueOrDefault(this.entry.Properties, "MapChart.GeocodingAutoload", true);
            int? priority = GetPropertyScalarValueOrDefault(this.entry.Properties, "MapChart.GeocodingHierarchyPriority", 0);
            string version = GetPropertyScalarValueOrDefault(this.entry.Properties, "MapChart.GeocodingHierarchyVersion", string.Empty);
            string name = GetPropertyScalarValueOrDefault(this.entry.Properties, "MapChart.GeocodingHierarchyName", string.Empty);
            string columns = GetPropertyScalarValueOrDefault(this.entry.Properties, "MapChart.GeocodingColumns", string.Empty);

            // Parsing and re-formatting normalises the stored version text into the form
            // GeocodingHierarchy produces, so the text box shows a consistent format.
            DateTime versionDateTime = GeocodingHierarchy.ParseGeocodingHierarchyVersion(version);
            version = GeocodingHierarchy.FormatVersion(versionDateTime);

            // The priority is clamped to the range 0 to 100 by resetting it, so a stored 150 or -5
            // shows as 0 instead of being assigned out of range to the numeric box.
            if (priority < 0 || priority > 100)
            {
                priority = 0;
            }

            isGeocodingTableEnabledCheckBox.Checked = isEnabled;
            geocodingHierarchyAutoloadCheckBox.Checked = autoLoad.Value;
            geocodingHierarchyPriorityNumericUpDown.Value = priority.Value;
            geocodingHierarchyVersionTextBox.Text = version;
            geocodingHierarchyNameTextBox.Text = name;
            geocodingTableColumnsTextBox.Text = columns;
        }

        private void InitPreview()
        {
            // The image is loaded whatever the mode; for mode NotAllowed the preview mode handler
            // then hides the picture box.
            Image preview = FormsLibraryPreviews.GetLibraryPropertyPreviewImage(entry);
            previewPictureBox.Image = preview;
            // Setting SelectedIndex fires PreviewModeComboBox_SelectedIndexChanged, which sets
            // control visibility and OK state. Modes not listed fall back to Automatic.
            switch (LibraryPreviews.GetLibraryPropertyPreviewMode(entry))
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

        private void OkButton_Click(object sender, EventArgs e)
        {
            // The designer's DialogResult.OK on this button is applied before Click runs;
            // assigning Cancel here overrides it, so the dialog closes without the clone being
            // updated.
            if ((entry.Permissions & Permissions.Write) != Permissions.Write)
            {
                DialogResult = DialogResult.Cancel;
                return;
            }
            
            // Check if values are valid
            if (!entryPropertiesControl1.ValidFields)
            {
                // Invalid general fields also close the dialog as cancelled, with nothing copied
                // into the clone.
                DialogResult = DialogResult.Cancel;
                return;
            }
            if (entry.ItemType.Type == InternalLibraryItemType.KnownType.Analysis)
            {
                LibraryPreviews.Mode previewMode = LibraryPreviews.Mode.Automatic;
                Image previewImage = null;
                // Index 0 is no preview, 1 automatic and 2 custom, matching InitPreview; only
                // custom mode carries the picture box image, so an automatic image is never saved
                // as manual.
                switch (previewModeComboBox.SelectedIndex)
                {
                    case 0:
                        previewMode = LibraryPreviews.Mode.NotAllowed;
                        break;
                    case 1:
                        previewMode = LibraryPreviews.Mode.Automatic;
                        break;
                    case 2:
                        previewMode = LibraryPreviews.Mode.Manual;
                        previewImage = previewPictureBox.Image;
                        break;
                }
                // Custom mode with no image cannot be saved and closes the dialog as cancelled;
                // SetOKButtonState normally keeps OK disabled in this state.
                if (previewMode == LibraryPreviews.Mode.Manual && previewImage == null)
                {
                    DialogResult = DialogResult.Cancel;
                    return;
                }

                using (SfImage img = previewImage.ConvertToSfImage(false))
                {
				    LibraryPreviews.SetLibraryProperties(entry, previewMode, img);
				    AnalysisLibraryProperties.SetLibraryPropertyWebPlayerResume(entry, allowResumeCheckBox.Checked);

				    BookmarkPermissions.Level privatePermissions = BookmarkPermissions.Level.Disabled;
				    BookmarkPermissions.Level publicPermissions = BookmarkPermissions.Level.Disabled;
				    // When bookmarks are unticked both levels stay Disabled whatever the combo box
				    // shows. Example: index 2 with the box ticked saves read-and-write for both
				    // private and public.
				    if (allowBookmarksCheckBox.Checked)
				    {
					    switch (bookmarkPermissionsComboBox.SelectedIndex)
					    {
						    case 0:
							    privatePermissions = BookmarkPermissions.Level.RequiresReadAccess;
							    publicPermissions = BookmarkPermissions.Level.Disabled;
							    break;
						    case 1:
							    privatePermissions = BookmarkPermissions.Level.RequiresReadAccess;
							    publicPermissions = BookmarkPermissions.Level.RequiresReadAndWriteAccess;
							    break;
						    case 2:
							    privatePermissions = BookmarkPermissions.Level.RequiresReadAndWriteAccess;
							    publicPermissions = BookmarkPermissions.Level.RequiresReadAndWriteAccess;
							    break;
						    case 3:
							    privatePermissions = BookmarkPermissions.Level.RequiresReadAccess;
							    publicPermissions = BookmarkPermissions.Level.RequiresReadAccess;
							    break;
					    }
				    }
				    BookmarkPermissions.SetRequiredPermissions(entry.Properties, privatePermissions, publicPermissions);

                    // Comments are stored as either read access or Disabled, so a stored level
                    // other than those two becomes read access after saving with the box ticked.
                    BookmarkPermissions.Level commentsPermissions = allowCommentsCheckBox.Checked ? BookmarkPermissions.Level.RequiresReadAccess : BookmarkPermissions.Level.Disabled;
				    BookmarkPermissions.SetRequiredCommentsPermissions(entry.Properties, commentsPermissions);
                }
            }

            // Copy values from working entry to the real entry
            EntryCreationData temp = entryPropertiesControl1.Entry;

			// Title, description and keywords are copied before the geocoding check, so they are
			// already in the clone even if that check keeps the dialog open.
			entry.Title = temp.Title;
			entry.Description = temp.Description;
			entry.Properties.Keywords = LibraryPropertyCollection.MakeKeywordList(temp.Keywords);

			if (this.isGeocodingTable)
			{
				if (!this.UpdateGeocodingProperties())
				{
					// None overrides the button's OK so the dialog stays open with the version
					// error shown, and the user can correct it and press OK again.
					this.DialogResult = DialogResult.None;
					return;
				}
			}

			DialogResult = DialogResult.OK;
        }

		private void PreviewBrowseButton_Click(object sender, EventArgs e)
        {
            Image preview = null;
            // The callback sets preview only on a successful load; ScaleToPreview turns the chosen
            // file into a preview-sized image.
            bool result = Elteno.Dxp.Forms.Framework.Utilities.LoadFileHelper.LoadFile(
                Forms.Properties.Resources.Previews_BrowseDialogTitle, 
                Forms.Properties.Resources.Previews_BrowseFileFilter,
                null, null, null, 
                delegate(Elteno.Dxp.Forms.Framework.Utilities.LoadFileHelper.LoadCallbackParameters parameters)
                {
                    if (!parameters.Success)
                    {
                        return;
                    }
                    preview = FormsLibraryPreviews.ScaleToPreview(parameters.Filename);
                }, this);
            // A failed or cancelled browse clears the image instead of keeping the previous one,
            // which in custom mode then disables OK.
            previewPictureBox.Image = result ? preview : null;

            SetOKButtonState();
        }

        private void PreviewModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 hides the picture box, 2 allows browsing for a custom image, and 1 shows the
            // image without browsing.
            switch (this.previewModeComboBox.SelectedIndex)
            {
                case 0:
                    // None
                    this.currentPreviewImageLabel.Enabled = false;
                    this.previewPictureBox.Visible = false;
                    this.previewPictureBox.Enabled = false;
                    this.previewBrowseButton.Enabled = false;
                    break;
                case 2:
                    // Custom
                    this.currentPreviewImageLabel.Enabled = true;
                    this.previewPictureBox.Visible = true;
                    this.previewPictureBox.Enabled = true;
                    this.previewBrowseButton.Enabled = true;
                    break;
                case 1:
                    // Automatic
                    this.currentPreviewImageLabel.Enabled = true;
                    this.previewPictureBox.Visible = true;
                    this.previewPictureBox.Enabled = true;
                    this.previewBrowseButton.Enabled = false;
                    // The stored image is reloaded only if the saved mode is Automatic; otherwise
                    // the picture box keeps whatever image it already had.
                    if (LibraryPreviews.GetLibraryPropertyPreviewMode(this.entry) == LibraryPreviews.Mode.Automatic)
                    {
                        this.previewPictureBox.Image = FormsLibraryPreviews.GetLibraryPropertyPreviewImage(this.entry);
                    }
                    break;
            }

            SetOKButtonState();
        }

        private void PropertiesListView_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+C copies the value column of a single selected metadata row; rows without
            // exactly two cells are ignored.
            if (e.Modifiers.HasFlag(Keys.Control) && e.KeyCode == Keys.C && this.propertiesListView.SelectedItems.Count == 1)
            {
                ListViewItem item = this.propertiesListView.SelectedItems[0];
                if (item.SubItems.Count == 2)
                {
                    ClipboardHelper.TrySetText(item.SubItems[1].Text, true);
                }
            }
        }

        private void PropertiesTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each tab sets its own help keyword on the form, which HelpButton_Click and the help
            // provider read when help is requested.
            if (this.propertiesTabControl.SelectedTab == this.generalTabPage)
            {
                this.helpProvider.SetHelpKeyword(this, "216008");
                return;
			}
			
			if (this.propertiesTabControl.SelectedTab == this.documentTabPage)
            {
                this.helpProvider.SetHelpKeyword(this, "216009");
				return;
			}

			if (this.propertiesTabControl.SelectedTab == this.geocodingTabPage)
			{
				this.helpProvider.SetHelpKeyword(this, "216015");
				return;
			}

			if (this.propertiesTabControl.SelectedTab == this.propertiesTabPage)
			{
				this.helpProvider.SetHelpKeyword(this, "216016");
				return;
			}
		}

        private void SetOKButtonState()
        {
            // OK depends on the general fields being valid and, in custom preview mode, on an
            // image being loaded; other modes need no image.
            bool state = entryPropertiesControl1.ValidFields;
            if (this.previewModeComboBox.SelectedIndex == 2)
            {
				state = state && this.previewPictureBox.Image != null;
            }
            this.okButton.Enabled = state;
        }

		private bool UpdateGeocodingProperties()
		{
			// Communication with the Geocoding Sample Data Function does not support the time part of DateTime.
			// Use Geocoding.GeocodingHierarchy to parse the version text.
			if (GeocodingHierarchy.ParseGeocodingHierarchyVersion(this.geocodingHierarchyVersionTextBox.Text) == DateTime.MinValue)
			{
				// DateTime.MinValue is the parse failure signal here, and the error icon is placed
				// next to the version box before the caller keeps the dialog open.
				errorProvider.SetError(this.geocodingHierarchyVersionTextBox, Properties.Resources.UpdateGeocodingPropertiesInvalidGeocodingVersionFormat);
				return false;
			}


			bool isEnabled = this.isGeocodingTableEnabledCheckBox.Checked;
			bool autoLoad = this.geocodingHierarchyAutoloadCheckBox.Checked;
			int priority = (int)this.geocodingHierarchyPriorityNumericUpDown.Value;
			string version = this.geocodingHierarchyVersionTextBox.Text;
			string name = this.geocodingHierarchyNameTextBox.Text;

			// Values are written as invariant-culture text, so true becomes "True" and a priority
			// of 42 becomes "42", matching what GetPropertyScalarValueOrDefault parses at the next
			// load.
			this.entry.Properties.SetProperty("MapChart.IsGeocodingEnabled", isEnabled.ToString(CultureInfo.InvariantCulture));
			this.entry.Properties.SetProperty("MapChart.GeocodingAutoload", autoLoad.ToString(CultureInfo.InvariantCulture));
			this.entry.Properties.SetProperty("MapChart.GeocodingHierarchyPriority", priority.ToString(CultureInfo.InvariantCulture));
			// The version text is stored as typed once it has passed the parse check, not in the
			// re-formatted form used at load.
			this.entry.Properties.SetProperty("MapChart.GeocodingHierarchyVersion", version);
			this.entry.Properties.SetProperty("MapChart.GeocodingHierarchyName", name);

			return true;
		}
	}
}
