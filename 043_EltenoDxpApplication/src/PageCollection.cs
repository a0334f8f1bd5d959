using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

using log4net;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Represents a collection of pages in a document.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(9, 0)]
	public sealed class PageCollection : DocumentNodeListBase<Page>
	{
		#region Readonly fields

        /// <summary>
        /// The active page and both history stacks are undoable view properties; the history stacks
        /// are only written inside invisible transactions.
        /// </summary>
        private readonly UndoableCrossReferenceViewProperty<Page> activePage;
		private readonly UndoableViewProperty<PageHistoryStack> backPageHistory;
		private readonly UndoableViewProperty<PageHistoryStack> forwardPageHistory;
		private readonly VisualizationAreaSize visualizationAreaSize;

		private static readonly ILog Log = LogManager.GetLogger(typeof(PageCollection));

		#endregion

		#region Constructors

		[DoNotUseOutsideAssemblyAttribute]
		internal PageCollection()
		{
			CreateProperty<Page>(PropertyNames.ActivePage, out activePage, null);
			CreateProperty<PageHistoryStack>(PropertyNames.BackPageHistory, out backPageHistory, null);
			CreateProperty<PageHistoryStack>(PropertyNames.ForwardPageHistory, out forwardPageHistory, null);
			CreateReadOnlyProperty(PrivatePropertyNames.VisualizationAreaSize, new VisualizationAreaSize(), out visualizationAreaSize);
			InitRuntimeNodes();
		}

		#endregion

		#region Private functions

		private void InitRuntimeNodes()
		{
			// Relays changes of the PageManager NavigationMode so that this collection's
			// NavigationMode property raises change events, since the value itself is stored on
			// the ancestor.
			this.CreateEventRelay(PropertyNames.NavigationMode, NavigationModeTrigger);
		}

		private static Trigger NavigationModeTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node.Context.GetAncestor<PageManager>(), PageManager.PropertyNames.NavigationMode);
		}

		/// <summary>The static instance of the <see cref="NavigationModeTrigger"/>.</summary>
		private static readonly StatelessDependencyDeclarer NavigationModeTrigger = NavigationModeTrigger_;

		#endregion

		#region Public properties and methods

		/// <summary>
		/// Gets or sets the mode used by the Back and Forward buttons.
		/// </summary>
		public PageNavigationMode NavigationMode 
		{
			[ApiVersion("2.0")]
			get
			{
				// Requires an attached collection with a PageManager ancestor; there is no local
				// copy of the mode.
				return Context.GetAncestor<PageManager>().NavigationMode;
			}

			[ApiVersion("2.0")]
			set
			{
				Context.GetAncestor<PageManager>().NavigationMode = value;
			}
		}

		/// <summary>
		/// Adds a new page with a default title.
		/// </summary>
		/// <returns>A new page.</returns>
		[ApiVersion("2.0")]
		public Page AddNew()
		{
			return AddNew(string.Empty);
		}

		/// <summary>
		/// Adds a new page with a specified title.
		/// </summary>
		/// <param name="suggestedTitle">Suggested page title.</param>
		/// <returns>A new page.</returns>
		[ApiVersion("2.0")]
		public Page AddNew(string suggestedTitle)
		{
			Robustness.ValidateArgumentNotNull("suggestedTitle", suggestedTitle);
			// Whitespace-only titles count as empty, so "   " gets the basic page title.
			suggestedTitle = suggestedTitle.Trim();
			if (suggestedTitle.Length == 0)
			{
				suggestedTitle = Resources.PageTitleBasic;
			}

			// The unique name is generated before the transaction, so two calls produce different
			// titles only because the first page is added before the second name is generated.
			string title = Context.GetService<IUniqueNameGenerator>().GenerateUniqueName(suggestedTitle);
			Page newPage = null;
			var mgr = Context.GetService<LicenseManager>();
			bool createDataPanel = mgr.IsEnabled(LicensedFeatures.DataPanel);

			InternalTransaction(delegate
			{
				newPage = new Page(title, createDataPanel);
				InternalAdd(newPage);

				// The first page is activated in every document view; later pages only set the
				// active page of the current view.
				if (Count == 1)
				{
					DocumentView.ForEach(this, () => ActivePage = newPage);
				}
				else
				{
					ActivePage = newPage;
				}
			});
			return newPage;
		}

		/// <summary>
		/// Returns a new page, a duplicate of an existing page. Visual layout and content, titles and custom nodes are copied. Those which cannot be duplicated (e.g. stand-ins and placeholders) are excluded. Note that the page need not exist in the current document, nor neccessarily the same type of document, but it must be attached.
		/// </summary>
		/// <param name="page">The page to be duplicated.</param>
		/// <returns>The duplicated copy.</returns>
		[ApiVersion("2.2.1")]
		public Page AddDuplicate(Page page)
		{
			Robustness.ValidateArgumentNotNull("page", page);
			if (!page.IsAttached)
			{
				throw new ArgumentException("The page must be attached to the document to be duplicated.");
			}
			var dup = page.InternalDuplicate();
			InternalTransaction(() =>
			{
				// Insert gives the copy a unique title and makes it the active page.
				Insert(Count, dup);
				dup.CustomNodes.RemoveStandIns();
			});
			return dup;
		}

		/// <summary>
		/// Clears the page collection.
		/// </summary>
		[ApiVersion("2.0")]
		public void Clear()
		{
			InternalClear(); 
		}

		/// <summary>
		/// Removes a page from the page collection.
		/// </summary>
		/// <param name="item">The page to remove.</param>
		/// <returns>Whether the item was successfully removed.</returns>
		[ApiVersion("2.0")]
		public bool Remove(Page item)
		{
			bool removed = false;
       		InternalTransaction(delegate
			{
				DocumentView.ForEach(this, delegate
				{
					// The replacement active page is picked per view before the page is removed,
					// while IndexOf(item) is still valid. The next page is preferred; the previous
					// page is used only when the removed page is last.
					if (ReferenceEquals(ActivePage, item))
					{
						if (Count == 1)
						{
							// Removing the only page leaves no active page.
							ActivePage = null;
						}
						else
						{
							int nextIndex = IndexOf(item) + 1;
							int previousIndex = IndexOf(item) - 1;
							if (nextIndex <= Count - 1)
							{
								ActivePage = this[nextIndex];
							}
							else if (previousIndex >= 0)
							{
								ActivePage = this[previousIndex];
							}
						}
					}
				});
			    removed = InternalRemove(item);
			});
			return removed;
		}

		/// <summary>
		/// Moves a page in the page collection.
		/// </summary>
		/// <param name="fromIndex">Where to move the page from.</param>
		/// <param name="toIndex">Where to move the page to.</param>
		[ApiVersion("2.0")]
		public void Move(int fromIndex, int toIndex)
		{
			Robustness.ValidateArgumentIndex("fromIndex", Count, fromIndex);
			Robustness.ValidateArgumentIndex("toIndex", Count, toIndex);
			// A move to the same index is skipped so that no change or undo entry is recorded.
			if (fromIndex != toIndex)
			{
				InternalMove(fromIndex, toIndex);
			}
		}

		/// <summary>
		/// Removes the page at the given index.
		/// </summary>
		/// <param name="index">Index of the page to remove.</param>
		[ApiVersion("2.0")]
		public void RemoveAt(int index)
		{
			Remove(this[index]);
		}

		/// <summary>
		/// Moves a visual to a different page.
		/// </summary>
		/// <param name="visualPanel">The visual to move.</param>
		/// <param name="page">The new page for <paramref name="visualPanel"/>.</param>
		[ApiVersion("2.0")]
		public void MoveVisualTo(Visual visualPanel, Page page)
		{
			Robustness.ValidateArgumentNotNull("visualPanel", visualPanel);
			Robustness.ValidateArgumentNotNull("page", page);

			if (!visualPanel.IsAttached)
			{
				throw new ArgumentException("The given visual is not attached to the current document.");
			}
			if (!Contains(page))
			{
				throw new ArgumentException("The given page does not exist in the current document.");
			}
			var oldPage = visualPanel.Context.GetAncestor<Page>();
			// Moving a visual to the page it is already on does nothing.
			if (!page.Equals(oldPage))
			{  // moving visual panel
				InternalTransaction(delegate
				{
					// Removal from the old page and addition to the new one share one transaction
					// so an undo restores both.
					oldPage.Visuals.Remove(visualPanel);
					page.Visuals.InternalAdd(visualPanel);
				});
			}
		}

		/// <summary>
		/// Try to find a page with the given id in the collection.
		/// </summary>
		/// <param name="id">The id to search for.</param>
		/// <param name="page">The found item or null if not found.</param>
		/// <returns>True if found otherwise false.</returns>
		[ApiVersion("2.0")]
		public bool TryGetPage(Guid id, out Page page)
		{
			foreach (Page p in this)
			{
				if (p.Id == id)
				{
					page = p;
					return true;
				}
			}
			page = null;
			return false;
		}

		#endregion

		#region Internal properties and methods

		/// <summary>
		/// Adds a new auto-configured page to the document.
		/// </summary>
		/// <returns>The new page.</returns>
		internal Page AddNewAutoConfigured()
		{
			return AddNewAutoConfigured(ActivePage);
		}

		/// <summary>
		/// Returns only visible pages
		/// </summary>
		internal IEnumerable<Page> OnlyVisible
		{
			get
			{
				return FindAll(p => p.Visible);
			}
		}

		/// <summary>
		/// Returns all pages which are the same as this
		/// </summary>
		internal IEnumerable<Page> AllPages
		{
			get
			{
				return this;
			}
		}


		/// <summary>
		/// Adds a new auto-configured page to the document.
		/// </summary>
		/// <param name="sourcePage">The page to use as a data source when creating the new page.</param>
		/// <returns>The new page.</returns>
		internal Page AddNewAutoConfigured(Page sourcePage)
		{
			Page newPage = null;

			InternalTransaction(() =>
			{
				newPage = AddNew();
				newPage.AutoConfigure(sourcePage);
			});
			return newPage;
		}

		/// <summary>
		/// Gets or sets the active page.
		/// </summary>
		internal Page ActivePage
		{
			get
			{
				return activePage.Value;
			}
			set
			{
				// Setting the current page again is ignored so that it does not push a duplicate
				// history entry or clear forward history.
				if (!ReferenceEquals(activePage.Value, value))
				{
					Transactions.ExecuteInvisibleTransaction(delegate
					{
						if (activePage.Value != null)
						{
							var pageId = activePage.Value.DocumentNodeId;
							// The page being left is pushed by id, not by reference, so deleted
							// pages stay in history and are skipped later when popping.
							backPageHistory.Value = PageHistoryStack.Create(pageId, backPageHistory.Value);
						}
						// Any new navigation discards forward history, as in a browser.
						forwardPageHistory.Value = null;
						activePage.Value = value;
					});
				}
			}
		}

		/// <summary>
		/// Gets the size of the visualization area.
		/// </summary>
		public VisualizationAreaSize VisualizationAreaSize
		{
			[ApiVersion("4.0.0")]
			get
			{
				return visualizationAreaSize;
			}
		}

		/// <summary>
		/// Whether navigating back is possible.
		/// </summary>
		/// <returns>True if possible.</returns>
		internal bool CanBack()
		{
			return HistoryHasValidPage(backPageHistory.Value);
		}

		private bool HistoryHasValidPage(PageHistoryStack pageHistoryStack)
		{
			// The set of valid ids is built lazily, so an empty history costs nothing. Example:
			// history [A, X, B], where X is deleted, returns true at A.
			HashSet<Guid> validPageIds = null;
			for (; pageHistoryStack != null; pageHistoryStack = pageHistoryStack.HistoryStack)
			{
				if (validPageIds == null)
				{
					validPageIds = new HashSet<Guid>();
					foreach (var page in this)
					{
						validPageIds.Add(page.DocumentNodeId);
					}
				}
				if (validPageIds.Contains(pageHistoryStack.PageId))
				{
					return true;
				}
			}
			return false;
		}

		private bool TryPopValidPage(PageHistoryStack pageHistoryStack, out Page poppedPage, out PageHistoryStack poppedStack)
		{
			Dictionary<Guid, Page> validPages = null;
			for (; pageHistoryStack != null; pageHistoryStack = pageHistoryStack.HistoryStack)
			{
				if (validPages == null)
				{
					validPages = new Dictionary<Guid, Page>();
					foreach (var page in this)
					{
						validPages.Add(page.DocumentNodeId, page);
					}
				}
				// Entries for pages no longer in the collection are dropped while walking. The
				// returned stack starts below the found entry, so popping skips stale ids.
				if (validPages.TryGetValue(pageHistoryStack.PageId, out poppedPage))
				{
					poppedStack = pageHistoryStack.HistoryStack;
					return true;
				}
			}
			poppedPage = null;
			poppedStack = null;
			return false;
		}
		
		/// <summary>
		/// Navigates back.
		/// </summary>
		internal void Back()
		{
			if (TryPopValidPage(backPageHistory.Value, out Page page, out PageHistoryStack stack))
			{
				Transactions.ExecuteInvisibleTransaction(delegate
				{
					// Assumes an active page exists whenever back history holds a valid page.
					forwardPageHistory.Value = PageHistoryStack.Create(activePage.Value.DocumentNodeId, forwardPageHistory.Value);
					activePage.Value = page;
					backPageHistory.Value = stack;
				});
			}
		}

		/// <summary>
		/// Whether navigating forward is possible.
		/// </summary>
		/// <returns>True if possible.</returns>
		internal bool CanForward()
		{
			return HistoryHasValidPage(forwardPageHistory.Value);
		}

		/// <summary>
		/// Navigates forward.
		/// </summary>
		internal void Forward()
		{
			if (TryPopValidPage(forwardPageHistory.Value, out Page page, out PageHistoryStack stack))
			{
				Transactions.ExecuteInvisibleTransaction(delegate
				{
					backPageHistory.Value = PageHistoryStack.Create(activePage.Value.DocumentNodeId, backPageHistory.Value);
					activePage.Value = page;
					forwardPageHistory.Value = stack;
				});
			}
		}

		internal void ClearPageHistory()
		{
			Transactions.ExecuteInvisibleTransaction(delegate
			{
				forwardPageHistory.Value = null;
				backPageHistory.Value = null;
			});
		}

		/// <summary>
		/// Sets the next page to be current. After the last page, the first page becomes current.
		/// </summary>
		internal void GoToNextPage()
		{
			if (ActivePage != null && Count > 0)
			{
				// Wraps around: with 3 pages and index 2 active, (2+1)%3 = 0.
				int index = (IndexOf(ActivePage) + 1) % Count;
				ActivePage = this[index];
			}
		}

		/// <summary>
		/// Sets the previous page to be current.
		/// </summary>
		internal void GoToPreviousPage()
		{
			if (ActivePage != null && Count > 0)
			{
				int activeIndex = IndexOf(ActivePage);
				// Index 0 wraps to the last page; Math.Max keeps the result non-negative if
				// IndexOf returns -1.
				int index = activeIndex == 0 ? Count - 1 : Math.Max(0, activeIndex - 1);
				ActivePage = this[index];
			}
		}

		/// <summary>
		/// Inserts a page at the specific index.
		/// </summary>
		/// <param name="index">Index where to insert page.</param>
		/// <param name="item">Page to insert.</param>
		internal void Insert(int index, Page item)
		{
			Robustness.ValidateArgumentNotNull("item", item);

			if (Contains(item))
			{
				throw new InvalidOperationException("Cannot insert already existing item.");
			}

			InternalTransaction(delegate
			{
				// The unique title is computed before the page joins the collection, so the page's
				// own title does not collide with itself.
				string title = Context.GetService<IUniqueNameGenerator>().GenerateUniqueName(item.TitleExpression);
				base.InternalInsert(index, item);
				item.TitleExpression = title;
				item.RemoveStandIns();
				//Ensure the newly added page is shown
				ActivePage = item;
			});
		}

		/// <summary>
		/// Adds new pages from a bookmark bytes
		/// </summary>
		/// <param name="zippedBookmark">bookmark as bytes</param>
		/// <returns>The new page or <c>null</c> if given bookmark is invalid</returns>
		internal Page PastePageBookmarkBytes(byte[] zippedBookmark)
		{
			if (zippedBookmark != null)
			{
				try
				{
					AnalyticItems.Bookmark bookmark = AnalyticItems.Bookmark.ReadFromZip(zippedBookmark);
					BookmarkManager bookmarkManager = Context.GetService<BookmarkManager>();

					BookmarkApplyContext context = bookmarkManager.CreateContext();
					context.AddContent = true;
					context.Components = BookmarkComponentFlags.PageConfiguration;

                    Transactions.ExecuteTransaction(delegate
					{
						Document document = this.GetAncestor<Document>();
						bookmark.Apply(document, context);
					});

					// Assumes the bookmark appends its page at the end of the collection.
					return this.LastOrDefault();
				}
				catch (Exception exception)
				{
					// Any failure in reading or applying the bookmark is logged and results in
					// null rather than an exception.
					Log.Error("Failed to create page from bookmark.", exception);
				}
			}
			return null;
		}
		/// <summary>
		/// Adds new pages from a bookmark bytes
		/// </summary>
		/// <param name="zippedBookmark">bookmark as bytes</param>
		/// <param name="insertAt">the index where to insert the page.</param>
		/// <returns>The new page or <c>null</c> if given bookmark is invalid</returns>
		internal Page PastePageBookmarkBytes(byte[] zippedBookmark, int insertAt)
		{
			// insertAt may equal Count, although Move then validates it against indexes of the
			// enlarged collection.
			Robustness.ValidateArgumentRange("insertAt", 0, Count, insertAt);
			Page page = null;

			Transactions.ExecuteTransaction(delegate
			{
				page = PastePageBookmarkBytes(zippedBookmark);

				if (page != null)
				{
					// The page is moved from the end to the requested slot inside the same
					// transaction as the paste.
					Move(IndexOf(page), insertAt);
				}

				AnalysisApplication.LogAction(AnalysisAction.CreatePage, true, null, null, "Paste");
			});

			return page;
		}

		internal Visual GetVisualWithDocumentNodeId(Guid id)
		{
			foreach (Page page in this)
		    {
		        foreach (Visual visual in page.Visuals)
		        {
                    if (visual.DocumentNodeId == id)
		            {
                        return visual;
		            }
		        }
		    }
		    return null;
		}

		#endregion

		#region De(serialization) and persistence code

		internal PageCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.ActivePage, out activePage);
			// History stacks are only carried by non-persistence serialization, such as copying;
			// documents loaded from storage start with empty history.
			if (context.State != StreamingContextStates.Persistence)
			{
				DeserializeProperty(info, context, PropertyNames.BackPageHistory, out backPageHistory);
				DeserializeProperty(info, context, PropertyNames.ForwardPageHistory, out forwardPageHistory);
			}
			else
			{
				CreateProperty<PageHistoryStack>(PropertyNames.BackPageHistory, out backPageHistory, null);
				CreateProperty<PageHistoryStack>(PropertyNames.ForwardPageHistory, out forwardPageHistory, null);
			}
			// Files saved before version 9 carry no visualization area size, so a default one is
			// created.
			if (GetPersistedVersion(info, context, typeof(PageCollection)).MajorVersion < 9)
			{
				CreateReadOnlyProperty(PrivatePropertyNames.VisualizationAreaSize, new VisualizationAreaSize(), out visualizationAreaSize);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.VisualizationAreaSize, out visualizationAreaSize);
			}

			InitRuntimeNodes();
		}

		/// <summary>
		/// Implementation detail of <see cref="ISerializable"/>.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, activePage);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.VisualizationAreaSize, visualizationAreaSize);
			if (context.State != StreamingContextStates.Persistence)
			{
				SerializeProperty(info, context, backPageHistory);
				SerializeProperty(info, context, forwardPageHistory);
			}
		}

		private IEnumerable<Page> RepairLayout()
		{
			foreach (Page page in this)
			{
				// A page is first checked and repaired only if its layout fails verification. It
				// is reported only if it still fails after the repair attempt, including when the
				// repair threw.
				if (!new Page.PageLayoutChecker(page).VerifyLayoutIntegrity())
				{
					PageLayoutRepairer plr = new PageLayoutRepairer(page);
					bool success = false;
					try
					{
						plr.RepairLayout();
						success = true;
					}
					catch (Exception ex)
					{
						string message = Localization.FormatInvariant("Could not repair layout for page '{0}'.", page.Title ?? page.TitleExpression);
						Log.Warn(message, ex);
					}
					if (success)
					{
						// The model is changed only when the repair finished; a partial repair is
						// never applied.
						plr.ApplyToModel();
					}

					// now check the final layout
					if (!new Page.PageLayoutChecker(page).VerifyLayoutIntegrity())
					{
						yield return page;
					}
				}
			}
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			// Materialized into a list because RepairLayout is lazy: the repair itself runs while
			// this list is filled.
			List<Page> corruptedPages = new List<Page>(RepairLayout());

			if (corruptedPages.Count > 0)
			{
				string title = Resources.PagesCorruptSavedLayoutTitle;
                string summary = Resources.PagesCorruptSavedLayoutSummary;

				StringBuilder pageNames = new StringBuilder();
				bool first = true;
				foreach (Page p in corruptedPages)
				{
					if (!first)
					{
						pageNames.Append(", ");
					}
					pageNames.Append(p.Title ?? p.TitleExpression);
					first = false;
				}

				string description = Localization.Format(Resources.PagesCorruptSavedLayoutProfessionalDescription, pageNames);

				NotificationService ns = Context.GetService<NotificationService>();
				// Without a notification service, the repairs still happen but no warning is
				// shown.
				if (ns != null)
				{
					ns.AddWarningNotification(title, summary, description);
				}
			}
		}

		#endregion

		#region Property names

		/// <summary>
		/// Contains property names for the <see cref="PageCollection"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract new class PropertyNames : DocumentNodeListBase<Page>.PropertyNames
		{
			/// <summary>Prevents construction of the <see cref="PropertyNames"/> class outside the internal assembly.</summary>
			protected PropertyNames()
			{
			}

			/// <summary>The name of the NavigationMode property.</summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName NavigationMode = DocumentNode.PropertyNames.CreatePropertyName("NavigationMode");

			/// <summary>The name of the ActivePage property.</summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ActivePage = DocumentNode.PropertyNames.CreatePropertyName("ActivePage");

			internal static readonly PropertyName BackPageHistory = DocumentNode.PropertyNames.CreatePropertyName("BackPageHistory");

			internal static readonly PropertyName ForwardPageHistory = DocumentNode.PropertyNames.CreatePropertyName("ForwardPageHistory");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			[DoNotUseOutsideAssemblyAttribute]
			internal static readonly PropertyName VisualizationAreaSize = DocumentNode.PropertyNames.CreatePropertyName("VisualizationAreaSize");
		}

		#endregion
	}
}
