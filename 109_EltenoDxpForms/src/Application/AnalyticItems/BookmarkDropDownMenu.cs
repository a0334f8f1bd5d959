/*
 * Builds and drives the right-click menu for one bookmark: the constructor stores the bookmark,
 * its manager, a host control and a callback, and InitializeContextMenu creates every menu item,
 * fills the caller's ContextMenuStrip, sets the checked and enabled state and wires the click
 * handlers. The selection is always a one-item list holding that bookmark, so every command works
 * on it. Commands that change bookmarks filter the selection through the manager's
 * author-or-administrator check and warn the user first when some bookmarks would be skipped.
 * InitializeContextMenu must run before the menu is shown or disposed, since all item fields stay
 * null until then.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Bookmarks;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Forms.Framework.Menu;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Properties=Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Application.AnalyticItems
{
	using Bookmark = Elteno.Dxp.Application.AnalyticItems.Bookmark;
	using BookmarkManager = Elteno.Dxp.Application.AnalyticItems.BookmarkManager;
	/// <summary>
	/// Displays the drop-down menu associated with bookmarks and handles their events.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class BookmarkDropDownMenu: IDisposable
	{
		/// <summary>
		/// Bound to the manager's author-or-administrator check, so it returns true for bookmarks
		/// the current user may remove or change.
		/// </summary>
		private readonly Predicate<Bookmark> allowedToRemove;
		private readonly Bookmark bookmark;
		/// <summary>
		/// Callback given a fixed script text by the rename command; this class never reads
		/// anything back from it.
		/// </summary>
		private readonly Action<string> updateMethod;

		/// <summary>
		/// Owned by the caller; this class clears and refills its items but never disposes the
		/// strip itself.
		/// </summary>
		private readonly ContextMenuStrip bookmarkContextMenuStrip;
		private readonly BookmarkManager bookmarkManager;
		private readonly Control parentControl;
		private ToolStripMenuItem applySpecialToolStripMenuItem;
		private ToolStripMenuItem applyToolStripMenuItem;
		private ToolStripMenuItem copyBookmarkURLToolStripMenuItem;
		private ToolStripMenuItem copyBookmarkXmlToolStripMenuItem;
		private ToolStripSeparator debugToolStripSeparator;
		private ToolStripMenuItem deleteToolStripMenuItem;
		private ToolStripMenuItem directMelbeNoURLToolStripMenuItem;
		private ToolStripMenuItem privateBookmarkToolStripMenuItem;
		private ToolStripMenuItem publicBookmarkToolStripMenuItem;
		private ToolStripMenuItem redirectPageForUnknownClientsToolStripMenuItem;
		private ToolStripMenuItem renameToolStripMenuItem;
		private ToolStripMenuItem saveAsPrivateBookmarkToolStripMenuItem;
		private ToolStripMenuItem shareToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem updateStateToolStripMenuItem;
		private ToolStripMenuItem webPlayerURLToolStripMenuItem;

		public BookmarkDropDownMenu(ContextMenuStrip bookmarkContextMenuStrip, Control parentControl, BookmarkManager bookmarkManager, Bookmark bookmark, Action<string> updateMethod)
		{
			this.parentControl = parentControl;
			this.bookmarkManager = bookmarkManager;
			this.bookmark = bookmark;
			this.updateMethod = updateMethod;
			this.bookmarkContextMenuStrip = bookmarkContextMenuStrip;
			// Passes the method group rather than calling it, so permission is checked again for
			// each bookmark at the moment a command runs.
			allowedToRemove = this.bookmarkManager.IsCurrentUserAuthorOrAdministrator;
		}

		/// <summary>
		/// True only when the user may add new bookmarks and at least one selected bookmark passes
		/// allowedToRemove.
		/// </summary>
		private bool IsModifyEnabled
		{
			get
			{
				return GetBookmarksToModify().Count > 0;
			}
		}

		/// <summary>
		/// RemoveAll drops the bookmarks the user is allowed to change, so what is left are the
		/// ones they cannot. For example, a selection of A (own) and B (someone else's) yields just
		/// B.
		/// </summary>
		private IList<Bookmark> SelectedBookmarksThatCannotBeModified
		{
			get
			{
				var selectionThatCannotBeRemoved = new List<Bookmark>(GetSelectedBookmarks());
				selectionThatCannotBeRemoved.RemoveAll(allowedToRemove);
				return selectionThatCannotBeRemoved;
			}
		}

		/// <summary>
		/// Sets each item's Enabled flag from the user's rights and the selection size. Apply and
		/// share need exactly one bookmark. Update, private and rename also need add-new rights
		/// plus authorship of at least one bookmark. Public additionally needs publish rights. For
		/// example, an author without add-new rights gets Apply enabled but Update, Rename and
		/// Private disabled.
		/// </summary>
		private  void EnableMenuItems(List<Bookmark> bookmarks)
		{
			bool applyEnabled = IsAuthorOrAdministratorOfAtLeastOneBookmark(bookmarks);
			bool addNewEnabled = bookmarkManager.IsAddNewAvailableForCurrentUser();
			bool publishEnabled = applyEnabled && bookmarkManager.IsPublishAvailableForCurrentUser();
			bool updateEnabled = addNewEnabled && applyEnabled;
			bool singleBookmarkSelected = (bookmarks.Count == 1);
			bool webPlayerEnabled = false;
			bool copyWebPlayerUrlEnabled = false;
			bool copyRedirectUrlEnabled = false;
			// The two submenus are rebuilt here, before the Enabled flags below, so their contents
			// match the current bookmark. With no single selection they keep whatever they held
			// before.
			if (singleBookmarkSelected)
			{
				MelbeNoLink link;
#pragma warning disable 0618
				// No link means the whole direct-URL item stays disabled. With a link, each copy
				// item is enabled only if its own URL exists.
				if (bookmarkManager.TryGetMelbeNoLink(bookmarks[0], out link))
				{
					webPlayerEnabled = true;
					copyWebPlayerUrlEnabled = link.GetWebPlayerUrl(MelbeNoLink.PreferredOutput.WebPlayer) != null;
					copyRedirectUrlEnabled = link.GetRedirectUrl(MelbeNoLink.PreferredOutput.WebPlayer) != null; ;
				}
#pragma warning restore 0618
				BuildApplySpecialSubMenu(bookmarks[0]);
				BuildShareSubMenu(bookmarks[0]);
			}

			applySpecialToolStripMenuItem.Enabled = singleBookmarkSelected;
			applyToolStripMenuItem.Enabled = singleBookmarkSelected;
			updateStateToolStripMenuItem.Enabled = updateEnabled;
			renameToolStripMenuItem.Enabled = singleBookmarkSelected && updateEnabled;
			copyBookmarkURLToolStripMenuItem.Enabled = singleBookmarkSelected;
			directMelbeNoURLToolStripMenuItem.Enabled = webPlayerEnabled;
			shareToolStripMenuItem.Enabled = singleBookmarkSelected;
			webPlayerURLToolStripMenuItem.Enabled = copyWebPlayerUrlEnabled;
			redirectPageForUnknownClientsToolStripMenuItem.Enabled = copyRedirectUrlEnabled;
			privateBookmarkToolStripMenuItem.Enabled = updateEnabled;
			publicBookmarkToolStripMenuItem.Enabled = publishEnabled;
			// Saving a private copy needs add-new rights but not authorship, because it creates a
			// new bookmark instead of changing the selected one.
			saveAsPrivateBookmarkToolStripMenuItem.Enabled = addNewEnabled && bookmarks.Count > 0;
			deleteToolStripMenuItem.Enabled = IsModifyEnabled;
			copyBookmarkXmlToolStripMenuItem.Enabled = singleBookmarkSelected;
		}

		/// <summary>
		/// Sorts the given list in place and returns that same list. The comparer's arguments are
		/// swapped, so the result is the reverse of the manager's default order.
		/// </summary>
		private static IEnumerable<Bookmark> GetBookmarksSortedDefaultReverse(List<Bookmark> bookmarks)
		{
			bookmarks.Sort((x, y) => BookmarkManager.DefaultCompareBookmarks(y, x));
			return bookmarks;
		}

		/// <summary>
		/// Produces the warning text, then a space-separated, comma-terminated name for each
		/// bookmark, then turns the final comma into a period and adds the question on a new line.
		/// For example, "Cannot change:" with A and B gives "Cannot change: A, B." followed by the
		/// question. Every caller checks that the list is non-empty first, so the removed character
		/// is always that trailing comma.
		/// </summary>
		private static string GetDialogTextForNonModifiableBookmarks(IEnumerable<Bookmark> bookmarksThatCannotBeRemoved, string warningText, string questionText)
		{
			var warningStringBuilder = new StringBuilder();
			warningStringBuilder.Append(warningText);
			foreach (var bookmark in bookmarksThatCannotBeRemoved)
			{
				warningStringBuilder.Append(" " + bookmark.Name + ",");
			}
			warningStringBuilder.Remove(warningStringBuilder.Length - 1, 1);
			warningStringBuilder.Append(".");
			warningStringBuilder.AppendLine();
			warningStringBuilder.Append(questionText);
			return warningStringBuilder.ToString();
		}

		private void ApplyToolStripMenuItemClick(object sender, EventArgs e)
		{
			ExecuteApplyCommandIfPossible();
		}

		/// <summary>
		/// Rebuilds the Apply Special submenu with one item per bookmark component, in the
		/// manager's official order. Each item is enabled only when the bookmark's Components flags
		/// contain that component.
		/// </summary>
		private void BuildApplySpecialSubMenu(Bookmark bookmark)
		{
			applySpecialToolStripMenuItem.DropDownItems.Clear();
			BookmarkManager.ForEachBookmarkComponentInOfficialOrder(value =>
			{
				var menuItem = new ToolStripMenuItem { Text = BookmarkManager.GetDisplayName(value, false) };
				var image = value.GetIcon();
				if (image != null)
				{
					menuItem.Image = image;
				}
				// Each item's click handler applies that component alone, using this copy of it.
				var captureValue = value;
				if (bookmark != null)
				{
					menuItem.Enabled = (bookmark.Components & captureValue) > 0;
					// Filter settings get three child items, one per FilterBookmarkApplyMethod.
					// Every other component applies directly on click using SetAllFilters.
					if (captureValue == BookmarkComponentFlags.FilterSettings)
					{
						menuItem.DropDownItems.Add(Properties.Resources.BookmarkApplySetAllFilters).Click += (sender, args) => bookmarkManager.Apply(bookmark, captureValue, FilterBookmarkApplyMethod.SetAllFilters);
						menuItem.DropDownItems.Add(Properties.Resources.BookmarkApplySetOnlyAdjustedFilters).Click += (sender, args) => bookmarkManager.Apply(bookmark, captureValue, FilterBookmarkApplyMethod.SetOnlyAdjustedFilters);
						menuItem.DropDownItems.Add(Properties.Resources.BookmarkApplyMarkFilteredRows).Click += (sender, args) => bookmarkManager.Apply(bookmark, captureValue, FilterBookmarkApplyMethod.MarkRowsFromFiltering);
					}
					else
					{
						menuItem.Click += (sender, args) => bookmarkManager.Apply(bookmark, captureValue, FilterBookmarkApplyMethod.SetAllFilters);
					}
				}
				else
				{
					menuItem.Enabled = false;
				}
				applySpecialToolStripMenuItem.DropDownItems.Add(menuItem);
			});
		}

		/// <summary>
		/// Asks ToolsMenuHelper for the Share-category tools, given a context built from this
		/// bookmark and the manager. If none are returned the Share item is hidden, and this method
		/// never makes it visible again.
		/// </summary>
		private void BuildShareSubMenu(Bookmark bookmark)
		{
			shareToolStripMenuItem.DropDownItems.Clear();
			var buttons = new ToolStripItemCollection(bookmarkContextMenuStrip, new ToolStripItem[0]);
			var manager = bookmarkManager;
			var context = new BookmarkContext(bookmark, manager);
			ToolsMenuHelper.PopulateToolsMenu(manager, MenuCategory.Share, context, buttons);
			if (buttons.Count > 0)
			{
				shareToolStripMenuItem.DropDownItems.AddRange(buttons);
			}
			else
			{
				shareToolStripMenuItem.Visible = false;
			}
		}

		/// <summary>
		/// Serialises the bookmark as XML into an in-memory stream, using the session obtained from
		/// AnalysisServices. The stream is rewound to the start before reading, because after the
		/// write its position is at the end and ReadToEnd would return nothing. The result goes to
		/// the clipboard.
		/// </summary>
		private void CopyBookmarkXmlToolStripMenuItemClick(object sender, EventArgs e)
		{
			using (var stream = new ChunkedMemoryStream())
			{
				bookmark.SaveXml(stream, AnalysisServices.GetService<CxxSession>());
				stream.Flush();
				stream.Seek(0, SeekOrigin.Begin);
				using (var reader = new StreamReader(stream))
				{
					ClipboardHelper.TrySetText(reader.ReadToEnd(), false);
				}
			}
		}

		private void DeleteToolStripMenuItemClick(object sender, EventArgs e)
		{
			ExecuteDeleteCommandIfPossible();
		}

		/// <summary>
		/// Copies the link's URI, built with both WebPlayer and ImageExport preferred outputs.
		/// Nothing happens when the manager has no link for the bookmark.
		/// </summary>
		private void DirectMelbeNoUrlToolStripMenuItemClick(object sender, EventArgs e)
		{
			MelbeNoLink link;
			if (bookmarkManager.TryGetMelbeNoLink(bookmark, out link))
			{
				ClipboardHelper.TrySetText(link.GetUri(MelbeNoLink.PreferredOutput.WebPlayer | MelbeNoLink.PreferredOutput.ImageExport).AbsoluteUri, true);
			}
		}

		private void EditToolStripMenuItemClick(object sender, EventArgs e)
		{
			ExecuteRenameCommandIfPossible();
		}

		/// <summary>
		/// Applies every component with SetAllFilters. Multi-selections are ignored;
		/// GetSelectedBookmarks always returns one bookmark, so indexing the first is in range.
		/// </summary>
		private void ExecuteApplyCommandIfPossible()
		{
			var selection = GetSelectedBookmarks().ToList();
			if (selection.Count > 1)
			{
				return;
			}
			var bookmark = selection[0];
			bookmarkManager.Apply(bookmark, BookmarkComponentFlags.All, FilterBookmarkApplyMethod.SetAllFilters);
		}

		/// <summary>
		/// Asks for confirmation before removing anything. When every selected bookmark may be
		/// removed the plain warning is shown; otherwise the dialog names the ones that will be
		/// kept. After OK, only bookmarks from GetBookmarksToModify are removed.
		/// </summary>
		private void ExecuteDeleteCommandIfPossible()
		{
			if (!IsModifyEnabled)
			{
				return;
			}
			if (!IsModifyEnabled)
			{
				return;
			}
			var selectionThatCannotBeRemoved = SelectedBookmarksThatCannotBeModified;

			var deleteString =  selectionThatCannotBeRemoved.Count == 0 ? Properties.Resources.BookmarkDeleteWarningText : GetDialogTextForNonModifiableBookmarks(selectionThatCannotBeRemoved, Properties.Resources.BookmarkPartialDeleteWarningText, Properties.Resources.BookmarkPartialDeleteQuestionText);
			var result = MessageBox.Show(deleteString, Properties.Resources.BookmarkDeleteCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(parentControl));
			if (result != DialogResult.OK)
			{
				return;
			}
			var modifyAbleBookmarks = GetBookmarksToModify();
			foreach (var bookmark in modifyAbleBookmarks)
			{
				bookmarkManager.Remove(bookmark);
			}
		}

		/// <summary>
		/// Rename is not done here. It passes a fixed script call to the callback supplied by the
		/// constructor's caller.
		/// </summary>
		private void ExecuteRenameCommandIfPossible()
		{
			updateMethod("Elteno.BookmarkPanel.renameCurrentBookmark();");
		}

		/// <summary>
		/// Saves a private copy of each selected bookmark, whoever wrote it, in reverse default
		/// order.
		/// </summary>
		private void ExecuteSavePrivateCopies()
		{
			var selection = GetSelectedBookmarks();
			var sortedSelection = GetBookmarksSortedDefaultReverse(selection);
			foreach (var bookmark in sortedSelection)
			{
				bookmarkManager.SavePrivateCopy(bookmark);
			}
		}

		/// <summary>
		/// When some selected bookmarks cannot be changed, the user must confirm first, and Cancel
		/// stops the whole command. Bookmarks already in the target state are skipped, so the
		/// manager is called only for real changes.
		/// </summary>
		private void ExecuteSetPublicVisibilityCommand(bool setPublic)
		{
			var proceed = true;
			var selectionThatCannotBeChanged = SelectedBookmarksThatCannotBeModified;
			if (selectionThatCannotBeChanged.Count > 0)
			{
				var warningText = setPublic ? Properties.Resources.BookmarkPartialSetPublicQuestionText : Properties.Resources.BookmarkPartialSetPrivateQuestionText;
				var captionText = setPublic ? Properties.Resources.BookmarkSetPublicCaption : Properties.Resources.BookmarkSetPrivateCaption;
				proceed = MessageBox.Show(GetDialogTextForNonModifiableBookmarks(selectionThatCannotBeChanged, Properties.Resources.BookmarkPartialModifyWarningText, warningText), captionText,
										MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(parentControl)) == DialogResult.OK;
			}
			if (!proceed)
			{
				return;
			}
			var modifyAbleSelection = GetBookmarksToModify();
			var sortedSelection = GetBookmarksSortedDefaultReverse(modifyAbleSelection);
			foreach (var bookmark in sortedSelection)
			{
				if (bookmark.IsPublic != setPublic)
				{
					bookmarkManager.SetPublicVisibility(bookmark, setPublic);
				}
			}
		}

		/// <summary>
		/// Uses the same confirm-then-filter flow as the visibility command, then calls Update on
		/// each bookmark the user may change, in reverse default order.
		/// </summary>
		private void ExecuteUpdateCommand()
		{
			var proceed = true;
			var selectionThatCannotBeChanged = SelectedBookmarksThatCannotBeModified;
			if (selectionThatCannotBeChanged.Count > 0)
			{
				proceed = MessageBox.Show(GetDialogTextForNonModifiableBookmarks(selectionThatCannotBeChanged, Properties.Resources.BookmarkPartialModifyWarningText, Properties.Resources.BookmarkPartialUpdateQuestionText), Properties.Resources.BookmarkUpdateCaption,
										MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(parentControl)) == DialogResult.OK;
			}
			if (!proceed)
			{
				return;
			}
			var modifyAbleSelection = GetBookmarksToModify();
			var sortedSelection = GetBookmarksSortedDefaultReverse(modifyAbleSelection);
			foreach (var bookmark in sortedSelection)
			{
				bookmarkManager.Update(bookmark);
			}
		}

		/// <summary>
		/// Returns an empty list whenever the user lacks add-new rights, which disables Delete and
		/// turns every modify command into a no-op. Otherwise it returns the selection minus the
		/// bookmarks allowedToRemove rejects.
		/// </summary>
		private List<Bookmark> GetBookmarksToModify()
		{
			var bookmarkList = new List<Bookmark>();
			if (bookmarkManager.IsAddNewAvailableForCurrentUser())
			{
				bookmarkList.AddRange(GetSelectedBookmarks());
				bookmarkList.RemoveAll(bookmark => !allowedToRemove(bookmark));
			}
			return bookmarkList;
		}

		/// <summary>
		/// Always builds a new one-item list, so callers may sort or filter the result without
		/// affecting each other.
		/// </summary>
		private List<Bookmark> GetSelectedBookmarks()
		{
			return new List<Bookmark> { bookmark };
		}

		/// <summary>
		/// Creates all items afresh, so any previous items in the strip are cleared before the new
		/// ones are added. The copy-URL item carries the three URL items as children. The checked
		/// marks show the bookmark's current public or private state. The XML debug item is added
		/// only while a debugger is attached. EnableMenuItems runs last because it needs every item
		/// field already assigned.
		/// </summary>
		public void InitializeContextMenu()
		{
			applyToolStripMenuItem = new ToolStripMenuItem();
			applySpecialToolStripMenuItem = new ToolStripMenuItem();
			toolStripSeparator3 = new ToolStripSeparator();
			renameToolStripMenuItem = new ToolStripMenuItem();
			copyBookmarkURLToolStripMenuItem = new ToolStripMenuItem();
			directMelbeNoURLToolStripMenuItem = new ToolStripMenuItem();
			webPlayerURLToolStripMenuItem = new ToolStripMenuItem();
			redirectPageForUnknownClientsToolStripMenuItem = new ToolStripMenuItem();
			toolStripSeparator1 = new ToolStripSeparator();
			privateBookmarkToolStripMenuItem = new ToolStripMenuItem();
			publicBookmarkToolStripMenuItem = new ToolStripMenuItem();
			toolStripSeparator2 = new ToolStripSeparator();
			saveAsPrivateBookmarkToolStripMenuItem = new ToolStripMenuItem();
			updateStateToolStripMenuItem = new ToolStripMenuItem();
			deleteToolStripMenuItem = new ToolStripMenuItem();
			debugToolStripSeparator = new ToolStripSeparator();
			copyBookmarkXmlToolStripMenuItem = new ToolStripMenuItem();
			shareToolStripMenuItem = new ToolStripMenuItem();
			//
			// applyToolStripMenuItem
			//
			applyToolStripMenuItem.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
			applyToolStripMenuItem.Name = "applyToolStripMenuItem";
			applyToolStripMenuItem.Size = new Size(235, 22);
			applyToolStripMenuItem.Text = Properties.Resources.BookmarkDropDownMenu_Apply;
			applyToolStripMenuItem.Click += ApplyToolStripMenuItemClick;
			//
			// applySpecialToolStripMenuItem
			//
			applySpecialToolStripMenuItem.Name = "applySpecialToolStripMenuItem";
			applySpecialToolStripMenuItem.Size = new Size(235, 22);
			applySpecialToolStripMenuItem.Text = Properties.Resources.BookmarkDropDownMenu_ApplySpecial;
			//
			// toolStripSeparator3
			//
			toolStripSeparator3.Name = "toolStripSeparator3";
			toolStripSeparator3.Size = new Size(232, 6);
			//
			// renameToolStripMenuItem
			//
			renameToolStripMenuItem.Name = "renameToolStripMenuItem";
			renameToolStripMenuItem.Size = new Size(235, 22);
			renameToolStripMenuItem.Text = Properties.Resources.BookmarkDropDownMenu_Rename;
			renameToolStripMenuItem.Click += EditToolStripMenuItemClick;
			//
			// copyBookmarkURLToolStripMenuItem
			// 
			copyBookmarkURLToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.webPlayerURLToolStripMenuItem,
            this.directMelbeNoURLToolStripMenuItem,
            this.redirectPageForUnknownClientsToolStripMenuItem});
			copyBookmarkURLToolStripMenuItem.Name = "copyBookmarkURLToolStripMenuItem";
			copyBookmarkURLToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
			copyBookmarkURLToolStripMenuItem.Text = Properties.Resources.BookmarkDropDownMenu_CopyBookmarkURL;
			// 
			// directMelbeNoURLToolStripMenuItem
			// 
			directMelbeNoURLToolStripMenuItem.Name = "directMelbeNoURLToolStripMenuItem";
			directMelbeNoURLToolStripMenuItem.Size = new System.Drawing.Size(257, 22);
			directMelbeNoURLToolStripMenuItem.Text = Properties.Resources.BookmarkDropDownMenu_DirectMelbeNoURL;
			directMelbeNoURLToolStripMenuItem.Click += DirectMelbeNoUrlToolStripMenuItemClick;
			directMelbeNoURLToolStripMenuItem.ToolTipText = Properties.Resources.BookmarkDropDownMenu_DirectMelbeNoURL_Tooltip;
			webPlayerURLToolStripMenuItem.Name = "webPlayerURLToolStripMenuItem";
			webPlayerURLToolStripMenuItem.Size = new System.Drawing.Size(257, 22);
			webPlayerURLToolStripMenuItem.Text = Properties.Resources.BookmarkDropDownMenu_WebPlayerURL;
			webPlayerURLToolStripMenuItem.Click += WebPlayerUrlToolStripMenuItemClick;
			webPlayerURLToolStripMenuItem.ToolTipText = Properties.Resources.BookmarkDropDownMenu_WebPlayerURL_Tooltip;
			// 
			// redirectPageForUnknownClientsToolStripMenuItem
			// 
			redirectPageForUnknownClientsToolStripMenuItem.Name = "redirectPageForUnknownClientsToolStripMenuItem";
			redirectPageForUnknownClientsToolStripMenuItem.Size = new System.Drawing.Size(257, 22);
			redirectPageForUnknownClientsToolStripMenuItem.Text = Properties.Resources.BookmarkDropDownMenu_RedirectPageForUnknownClients;
			redirectPageForUnknownClientsToolStripMenuItem.Click += RedirectPageForUnknownClientsMenuItemClick;
			redirectPageForUnknownClientsToolStripMenuItem.ToolTipText = Properties.Resources.BookmarkDropDownMenu_RedirectPageForUnknownClients_Tooltip;
			// 
			// shareToolStripMenuItem
			// 
			shareToolStripMenuItem.Enabled = false;
			shareToolStripMenuItem.Name = "shareToolStripMenuItem";
			shareToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
			shareToolStripMenuItem.Text = Properties.Resources.BookmarkDropDownMenu_Share;
			//
			// toolStripSeparator1
			//
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new System.Drawing.Size(232, 6);
			//
			// privateBookmarkToolStripMenuItem
			//
			privateBookmarkToolStripMenuItem.Name = "privateBookmarkToolStripMenuItem";
			privateBookmarkToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
			privateBookmarkToolStripMenuItem.Text = Properties.Resources.BookmarkDropDownMenu_PrivateBookmark;
			privateBookmarkToolStripMenuItem.Click += PrivateBookmarkToolStripMenuItemClick;
			//
			// publicBookmarkToolStripMenuItem
			//
			publicBookmarkToolStripMenuItem.Name = "publicBookmarkToolStripMenuItem";
			publicBookmarkToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
			publicBookmarkToolStripMenuItem.Text = Properties.Resources.BookmarkDropDownMenu_PublicBookmark;
			publicBookmarkToolStripMenuItem.Click += PublicBookmarkToolStripMenuItemClick;
			//
			// toolStripSeparator2
			//
			toolStripSeparator2.Name = "toolStripSeparator2";
			toolStripSeparator2.Size = new System.Drawing.Size(232, 6);
			//
			// saveAsPrivateBookmarkToolStripMenuItem
			//
			saveAsPrivateBookmarkToolStripMenuItem.Name = "saveAsPrivateBookmarkToolStripMenuItem";
			saveAsPrivateBookmarkToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
			saveAsPrivateBookmarkToolStripMenuItem.Text = Properties.Resources.BookmarkDropDownMenu_SaveAsPrivateBookmark;
			saveAsPrivateBookmarkToolStripMenuItem.Click += SaveAsPrivateBookmarkToolStripMenuItemClick;
			//
			// updateStateToolStripMenuItem
			//
			updateStateToolStripMenuItem.Name = "updateStateToolStripMenuItem";
			updateStateToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
			updateStateToolStripMenuItem.Text = Properties.Resources.BookmarkDropDownMenu_UpdateBookmark;
			updateStateToolStripMenuItem.Click += UpdateStateToolStripMenuItemClick;
			//
			// deleteToolStripMenuItem
			//
			deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
			deleteToolStripMenuItem.ShortcutKeys = Keys.Delete;
			deleteToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
			deleteToolStripMenuItem.Text = Properties.Resources.BookmarkDropDownMenu_Delete;
			deleteToolStripMenuItem.Click += DeleteToolStripMenuItemClick;
			//
			// debugToolStripSeparator
			//
			debugToolStripSeparator.Name = "debugToolStripSeparator";
			debugToolStripSeparator.Size = new Size(232, 6);
			//
			// copyBookmarkXmlToolStripMenuItem
			//
			copyBookmarkXmlToolStripMenuItem.Name = "copyBookmarkXmlToolStripMenuItem";
			copyBookmarkXmlToolStripMenuItem.Size = new Size(235, 22);
			copyBookmarkXmlToolStripMenuItem.Text = Properties.Resources.BookmarkListControlDebugCopyBookmarkXML;
			copyBookmarkXmlToolStripMenuItem.Click += CopyBookmarkXmlToolStripMenuItemClick;
			//
			bookmarkContextMenuStrip.Items.Clear();
			bookmarkContextMenuStrip.Items.Add(applyToolStripMenuItem);
			bookmarkContextMenuStrip.Items.Add(applySpecialToolStripMenuItem);
			bookmarkContextMenuStrip.Items.Add(toolStripSeparator1);
			bookmarkContextMenuStrip.Items.Add(renameToolStripMenuItem);
			bookmarkContextMenuStrip.Items.Add(copyBookmarkURLToolStripMenuItem);
			bookmarkContextMenuStrip.Items.Add(shareToolStripMenuItem);
			bookmarkContextMenuStrip.Items.Add(toolStripSeparator2);
			bookmarkContextMenuStrip.Items.Add(privateBookmarkToolStripMenuItem);
			bookmarkContextMenuStrip.Items.Add(publicBookmarkToolStripMenuItem);
			bookmarkContextMenuStrip.Items.Add(toolStripSeparator3);
			bookmarkContextMenuStrip.Items.Add(saveAsPrivateBookmarkToolStripMenuItem);
			bookmarkContextMenuStrip.Items.Add(updateStateToolStripMenuItem);
			bookmarkContextMenuStrip.Items.Add(deleteToolStripMenuItem);
			// Exactly one of the two visibility items is checked, and it reflects the bookmark's
			// state when the menu was built.
			publicBookmarkToolStripMenuItem.Checked = bookmark.IsPublic;
			privateBookmarkToolStripMenuItem.Checked = !bookmark.IsPublic;
			if (Debugger.IsAttached)
			{
				bookmarkContextMenuStrip.Items.Add(debugToolStripSeparator);
				bookmarkContextMenuStrip.Items.Add(copyBookmarkXmlToolStripMenuItem);
			}
			EnableMenuItems(GetSelectedBookmarks());
		}

		/// <summary>
		/// True as soon as any bookmark passes the manager's author-or-administrator check; false
		/// for an empty list.
		/// </summary>
		private bool IsAuthorOrAdministratorOfAtLeastOneBookmark(IEnumerable<Bookmark> bookmarks)
		{
			return bookmarks.Any(bookmarkManager.IsCurrentUserAuthorOrAdministrator);
		}

		private void PrivateBookmarkToolStripMenuItemClick(object sender, EventArgs e)
		{
			ExecuteSetPublicVisibilityCommand(false);
		}

		private void PublicBookmarkToolStripMenuItemClick(object sender, EventArgs e)
		{
			ExecuteSetPublicVisibilityCommand(true);
		}

		/// <summary>
		/// Copies the redirect URL only when a link exists and it yields a non-null URL; otherwise
		/// the click does nothing.
		/// </summary>
		private void RedirectPageForUnknownClientsMenuItemClick(object sender, EventArgs e)
		{
			MelbeNoLink link;
			if (!bookmarkManager.TryGetMelbeNoLink(bookmark, out link))
				return;

			var uri = link.GetRedirectUrl(MelbeNoLink.PreferredOutput.WebPlayer);
			if (uri != null) 
				ClipboardHelper.TrySetText(uri.AbsoluteUri, true);
		}

		private void SaveAsPrivateBookmarkToolStripMenuItemClick(object sender, EventArgs e)
		{
			ExecuteSavePrivateCopies();
		}

		private void UpdateStateToolStripMenuItemClick(object sender, EventArgs e)
		{
			ExecuteUpdateCommand();
		}

		/// <summary>
		/// Same pattern as the redirect handler, but it copies the web player URL.
		/// </summary>
		private void WebPlayerUrlToolStripMenuItemClick(object sender, EventArgs e)
		{
			MelbeNoLink link;
			if (!bookmarkManager.TryGetMelbeNoLink(bookmark, out link))
				return;

			var uri = link.GetWebPlayerUrl(MelbeNoLink.PreferredOutput.WebPlayer);
			if (uri != null)
				ClipboardHelper.TrySetText(uri.AbsoluteUri, true);
		}

		/// <summary>
		/// Disposes only the items created in InitializeContextMenu. The ContextMenuStrip belongs
		/// to the caller and is left alone.
		/// </summary>
		public void Dispose()
		{
			applyToolStripMenuItem.Dispose();
			applySpecialToolStripMenuItem.Dispose();
			toolStripSeparator3.Dispose();
			renameToolStripMenuItem.Dispose();
			copyBookmarkURLToolStripMenuItem.Dispose();
			directMelbeNoURLToolStripMenuItem.Dispose();
			webPlayerURLToolStripMenuItem.Dispose();
			redirectPageForUnknownClientsToolStripMenuItem.Dispose();
			toolStripSeparator1.Dispose();
			privateBookmarkToolStripMenuItem.Dispose();
			publicBookmarkToolStripMenuItem.Dispose();
			toolStripSeparator2.Dispose();
			saveAsPrivateBookmarkToolStripMenuItem.Dispose();
			updateStateToolStripMenuItem.Dispose();
			deleteToolStripMenuItem.Dispose();
			debugToolStripSeparator.Dispose();
			copyBookmarkXmlToolStripMenuItem.Dispose();
			shareToolStripMenuItem.Dispose();
		}
	}
}
