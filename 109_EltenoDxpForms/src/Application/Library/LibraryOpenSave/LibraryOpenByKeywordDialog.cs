/*
 * A modal picker that lists library entries found by a text search and narrows them by keyword.
 * The constructor runs one search for "*", gathers every keyword returned and fills the keyword
 * list behind an All entry. After that, typing (debounced by SearchTimer) or picking a keyword
 * reruns PopulateAvailableFunctionsListView, which rebuilds the list and keeps the current
 * selection. OK or a double-click hands the chosen entry to the prompt model, whose answer decides
 * whether the dialog closes. The search-box handlers share searchPattern and
 * textSearchBoxContainsUserData so that the placeholder text is never searched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;


namespace Elteno.Dxp.Forms.Application.Library.LibraryOpenSave
{
	internal sealed partial class LibraryOpenByKeywordDialog : Form
	{
		private readonly LibraryOpenByKeyWordPromptModel model;

		/// <summary>
		/// Last search text that was actually run; empty means no user search, which makes
		/// SetSearchText show the placeholder when the box loses focus.
		/// </summary>
		private string searchPattern = string.Empty;
		/// <summary>
		/// False while the search box shows the placeholder, so SearchTimer_Tick ignores the
		/// placeholder text.
		/// </summary>
		private bool textSearchBoxContainsUserData;

		public LibraryOpenByKeywordDialog(LibraryOpenByKeyWordPromptModel promptModel):this()
        {

            this.model = promptModel;

            Text = promptModel.Title;

            helpProvider.SetHelpKeyword(this, promptModel.HelpTopicId);

            availableItemsLabel.Text = promptModel.AvailableItemsText;

            AvailableFunctionsListView.ShowGroups = false;

            MessageTextBox.Visible = false;

            MessageTextBox.TextAlign = HorizontalAlignment.Center;
                        
            SetSearchText(SearchLibraryTextBox.ContainsFocus);

          
            // KeywordsListBox is still empty here, so its SelectedIndex is -1 and no keyword
            // filter applies; the returned set holds every keyword of the matching entries.
            Set<string> entryKeyWords = PopulateAvailableFunctionsListView("*");

            List<string> allKeyWords = new List<string>();
            allKeyWords.AddRange(entryKeyWords);
            allKeyWords.Sort(new NaturalStringNonDataComparer(StringComparer.CurrentCulture));

            // The All entry sits at index 0, which is why the filter treats SelectedIndex <= 0 as
            // showing everything.
            KeywordsListBox.Items.Add(Properties.Resources.ExecuteFunctionsDialog_AllKeyword);
            foreach (var keyword in allKeyWords)
            {
                KeywordsListBox.Items.Add(keyword);
            }            
            KeywordsListBox.SelectedIndex = 0;            
            AvailableFunctionsListView.ShowItemToolTips = false;           
            // Subscribed only after SelectedIndex is set to 0, so setting the initial selection
            // does not trigger a second search.
            KeywordsListBox.SelectedIndexChanged += KeywordsListBox_SelectedIndexChanged;

        }

        	
		
		/// <summary>
		/// Used only through the public constructor, which chains here so that the designer
		/// controls exist before they are configured.
		/// </summary>
		private LibraryOpenByKeywordDialog()
		{
			InitializeComponent();
		}



		/// <summary>
		/// Runs a library search for the given pattern, rebuilds the list filtered by the selected
		/// keyword and returns the keywords of all matching entries, whatever the filter.
		/// </summary>
		private Set<string> PopulateAvailableFunctionsListView(string search)
		{


            // Ids selected before the rebuild, so that the same entries are selected again
            // afterwards.
            Set<Guid> alreadySelectedIds = new Set<Guid>();
            foreach (ListViewItem selected in AvailableFunctionsListView.SelectedItems)
            {
                alreadySelectedIds.Add(((LibraryEntry)selected.Tag).Id);
            }

			Set<string> keyWords = new Set<string>();

            
            AvailableFunctionsListView.BeginUpdate();
			AvailableFunctionsListView.Items.Clear();
			// OK stays disabled until the list selection changes and
			// AvailableFunctionsListView_SelectedIndexChanged turns it back on.
			okButton.Enabled = false;
			MessageTextBox.Visible = true;
			MessageTextBox.Text = Properties.Resources.SearchingLibrary;

			try
			{
				InternalLibraryManager libraryManager = model.GetService<InternalLibraryManager>();
				SearchParameters searchParameters = new SearchParameters();
                
				foreach (InternalLibraryItemType type in model.SearchTypes)
					searchParameters.AddItemType(type);

                if (!String.IsNullOrEmpty(model.AdditionalSearchExpression))
                {
                    // Example: with an additional expression E, a search for "*" or "" runs just
                    // E, while "abc" runs "abc AND E".
                    if (search == "*" || String.IsNullOrEmpty(search))
                    {
                        searchParameters.SearchPattern = model.AdditionalSearchExpression;
                    }
                    else
                    {
                        searchParameters.SearchPattern = search + " AND " + model.AdditionalSearchExpression;
                    }
                }
                else
                {
                    searchParameters.SearchPattern = search;
                }

                List<LibraryEntry> libraryEntries =
					libraryManager.Search(searchParameters, LibraryEntry.Fields.Title | LibraryEntry.Fields.Description);

                List<string> itemParameters = new List<string>();

                libraryEntries.Sort(new LibraryEntryComparer());
                foreach (var libEntry in libraryEntries)
                {
                    // Just take the first line of the description
                    string description = libEntry.Description;
                    // Empty lines are removed, so "A\n\nB" gives two lines and becomes "A" plus
                    // the ellipsis, while "A\n" leaves one line and keeps the whole description.
                    string[] lines = libEntry.Description.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    if (lines.Length > 1)
                    {
                        description = lines[0] + Properties.Resources.CheckBoxFilterEllipsis;
                    }

                    itemParameters.Clear();
                    itemParameters.Add(libEntry.Title);
                    itemParameters.Add(description);
                    itemParameters.Add(libEntry.Path);

                    List<string> entryKeyWords = libEntry.Properties.Keywords;
                    if (entryKeyWords.Count == 0)
                    {
                        var coreItem = new ListViewItem(itemParameters.ToArray()) { Tag = libEntry };
                        // Stores the full description on the description cell so that the
                        // mouse-move tooltip can show more than the shortened text.
                        if (coreItem.SubItems.Count > 2)
                        {
                            coreItem.SubItems[1].Tag = libEntry.Description;
                        }

                        // Only display items with no keywords for all or none.
                        if (KeywordsListBox.SelectedIndex <= 0)
                        {
                            AvailableFunctionsListView.Items.Add(coreItem);
                            // && binds tighter than ||: an entry is selected if it was selected
                            // before, or, when nothing was selected before, if the model's
                            // InitialSelector accepts it.
                            coreItem.Selected = alreadySelectedIds.Contains(libEntry.Id) || alreadySelectedIds.Count == 0 &&
                                                                                            model.InitialSelector(libEntry);
                        }
                    }
                    else
                    {
                        // Makes an entry appear at most once even when it has several keywords;
                        // with a specific keyword chosen, it appears if any of its keywords equals
                        // that choice.
                        bool displayOnce = false;
                        foreach (var libItemProperty in entryKeyWords)
                        {
                            // Each keyword is collected whether or not the entry passes the
                            // keyword filter, so the returned set does not depend on the current
                            // selection.
                            keyWords.Add(libItemProperty);
                            var coreItem = new ListViewItem(itemParameters.ToArray()) { Tag = libEntry };
                            
                            //Only display at most one for each item, but display all entries
                            if (!displayOnce)
                            {
                                // First entry, an item can have several keywords so for an item add only once
                                if (KeywordsListBox.SelectedIndex <= 0 || KeywordsListBox.SelectedItem.Equals(libItemProperty))
                                {
                                    displayOnce = true;
                                    AvailableFunctionsListView.Items.Add(coreItem);
                                    coreItem.Selected = alreadySelectedIds.Contains(libEntry.Id) || alreadySelectedIds.Count == 0 &&
                                                                                                    model.InitialSelector(libEntry);
                                }
                            }
                        }
                    }
                }

				// Shown both when the search finds nothing and when the keyword filter hides every
				// result.
				if (AvailableFunctionsListView.Items.Count == 0)
				{
                    // No items, either a search result with no result or all items are affected by
                    // keywordlist and text filter.
                    MessageTextBox.Visible = true;
					MessageTextBox.Text =
                        Elteno
						.Dxp.Forms.Properties.Resources.LibraryNoItemsMatchSearch;
				}
				else
				{
					MessageTextBox.Visible = false;
					MessageTextBox.Text = String.Empty;
				}
			}
			catch (LibraryException libraryException)
			{
				// A failed search leaves the list empty and shows the library's message in its
				// place.
				MessageTextBox.Visible = true;
				MessageTextBox.Text = libraryException.Message;
			}
            
            // Reached after a LibraryException too, so the list always leaves update mode.
            AvailableFunctionsListView.EndUpdate();            

            return keyWords;
		}

        
        private void KeywordsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // searchPattern holds the last debounced query; the box text is only checked for
            // emptiness here.
            if (!String.IsNullOrEmpty(SearchLibraryTextBox.Text))
            {
                PopulateAvailableFunctionsListView(searchPattern);
            }
            else
            {
                PopulateAvailableFunctionsListView("*");
            }
        }

        private void HelpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void AvailableFunctionsListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			ConnectivityService connectivityService = model.GetService<ConnectivityService>();
			bool isLibraryConnected = connectivityService.IsOnline;

			// The OK button needs both a selection and an online library connection.
			okButton.Enabled = AvailableFunctionsListView.SelectedIndices.Count > 0 & isLibraryConnected;
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			OnLibraryEntrySelected();
		}

		private void AvailableFunctionsListView_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			OnLibraryEntrySelected();
		}

		/// <summary>
		/// Setting DialogResult to None keeps the modal dialog open; this overrides the OK result
		/// that the OK button sets before its Click handler runs.
		/// </summary>
		private void OnLibraryEntrySelected()
		{
			if (AvailableFunctionsListView.SelectedItems.Count == 0)
			{
				DialogResult = DialogResult.None;
				return;
			}

			try
			{
				LibraryManager libraryManager = model.GetService<LibraryManager>();
				LibraryEntry libraryEntry = (LibraryEntry)AvailableFunctionsListView.SelectedItems[0].Tag;

				// The model decides whether the entry is accepted; false keeps the dialog open.
				DialogResult = model.OnLibraryEntrySelected(libraryManager, libraryEntry) ? DialogResult.OK : DialogResult.None;
			}
			catch (LibraryException libException)
			{
				// An offline client gets its own message; every other library fault goes through
				// the general error display.
				if (libException.FaultCode == LibraryExceptionFaultCode.ClientIsOffline)
				{
					LibraryUtilities.ShowErrorMessage(Properties.Resources.LibraryClientOfflineMessage);
					DialogResult = DialogResult.None;
					return;
				}

				LibraryUtilities.ShowLibraryExceptionErrorMessage(libException);
				DialogResult = DialogResult.None;
			}
		}

		private void SearchLibraryTextBox_TextChanged(object sender, EventArgs e)
		{
			// Restarting on each keystroke means the search runs only after 400 ms pass with no
			// typing.
			SearchTimer.Stop();
			SearchTimer.Start();
			SearchTimer.Enabled = true;
		}

		private void SearchLibraryTextBox_Leave(object sender, EventArgs e)
		{
			SetSearchText(false);
		}

		private void SearchLibraryTextBox_Enter(object sender, EventArgs e)
		{
			SetSearchText(true);
		}

		/// <summary>
		/// Shows the grey placeholder when there is no search and the box is unfocused; otherwise
		/// shows the last search text in black. Changing Text here fires TextChanged, but the
		/// resulting tick returns early.
		/// </summary>
		private void SetSearchText(bool hasFocus)
		{
			if (searchPattern.Length == 0 && !hasFocus)
			{
				textSearchBoxContainsUserData = false;
				SearchLibraryTextBox.Text = Properties.Resources.TypeToSearch;
				SearchLibraryTextBox.ForeColor = GlobalColors.Frame.ToColor();
			}
			else
			{
				textSearchBoxContainsUserData = true;
				SearchLibraryTextBox.Text = searchPattern;
				SearchLibraryTextBox.ForeColor = Color.Black;
			}
		}

		/// <summary>
		/// Searches the library when search timer expires (ie no text changed for a specified interval)
		/// </summary>
		private void SearchTimer_Tick(object sender, EventArgs e)
		{
			SearchTimer.Stop();
			SearchTimer.Enabled = false;

			// Skips the search when the text is unchanged or is the placeholder.
			if (searchPattern == SearchLibraryTextBox.Text || !textSearchBoxContainsUserData)
			{
				return;
			}

			searchPattern = SearchLibraryTextBox.Text;
            
			if (!String.IsNullOrEmpty(SearchLibraryTextBox.Text))
			{
				PopulateAvailableFunctionsListView(searchPattern);
			}
			else
			{
				PopulateAvailableFunctionsListView("*");
			}
		}

		/// <summary>
		/// Tooltip handling to show the full property information.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AvailableFunctionsListView_MouseMove(object sender, MouseEventArgs e)
		{
			ListViewHitTestInfo item = AvailableFunctionsListView.HitTest(e.X, e.Y);
			if (item.Item != null && item.SubItem != null && item.Location == ListViewHitTestLocations.Label)
			{
				string tooltipClip = (string)item.SubItem.Tag;
				if (String.IsNullOrEmpty(tooltipClip))
				{
					tooltipClip = item.SubItem.Text;
				}

				// Updating only when the text differs keeps the tooltip from restarting while the
				// mouse moves within one cell.
				if (availableFunctionsToolTip.GetToolTip(AvailableFunctionsListView) != tooltipClip)
				{
					availableFunctionsToolTip.SetToolTip(AvailableFunctionsListView, String.Empty); // reset the tooltip time
					availableFunctionsToolTip.SetToolTip(AvailableFunctionsListView, tooltipClip);
				}
			}
			else
			{
				availableFunctionsToolTip.SetToolTip(AvailableFunctionsListView, String.Empty);
			}
		}

		/// <summary>
		/// Sorts entries by title with NaturalStringNonDataComparer over the current culture; null
		/// entries sort first.
		/// </summary>
		private sealed class LibraryEntryComparer : IComparer<LibraryEntry>
		{
			private readonly IComparer<string> comparer;

			public LibraryEntryComparer()
			{
				comparer = new NaturalStringNonDataComparer(StringComparer.CurrentCulture);
			}

			public int Compare(LibraryEntry x, LibraryEntry y)
			{
				if (x == null && y == null)
				{
					return 0;
				}

				if (x == null)
				{
					return -1;
				}

				if (y == null)
				{
					return 1;
				}

				return comparer.Compare(x.Title, y.Title);
			}
		}
	}
}
