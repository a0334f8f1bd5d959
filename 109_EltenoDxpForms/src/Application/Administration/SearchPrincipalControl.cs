using System;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.UserDirectory;

namespace Elteno.Dxp.Forms.Application.Administration
{
    [DoNotUseOutsideAssembly]
    internal partial class SearchPrincipalControl : UserControl, IMessageFilter
    {
        #region member variables

        private IUserDirectoryHandler handler;
        private PrincipalSearchResult searchResult;
        private PrincipalSearchResultCache searchResultCache;
        private int oldPageIndex;

        #endregion

        #region events

        /// <summary>
        /// Occurs when the selection in the member list view has changed.
        /// </summary>
        public event EventHandler<EventArgs> SelectedIndexChanged;

        /// <summary>
        /// Occurs when an item in the search result list view is double clicked.
        /// </summary>
        public event EventHandler<EventArgs> DoubleClick;

        #endregion

        #region constructors

        /// <summary>
        /// Constructs a new SearchPrincipalControl instance.
        /// </summary>
        public SearchPrincipalControl()
        {
            InitializeComponent();

            // Index 2 is the third item, which SearchMembers maps to PrincipalType.All; index 0 is
            // groups and index 1 is users.
            searchTypeComboBox.SelectedIndex = 2;
            availableView.HeaderText = Properties.Resources.AdminListViewNameHeader;
            availableView.UseContextMenu = true;
        }

        #endregion

        #region public variables and methods

        /// <summary>
        /// Initializes the <see cref="SearchPrincipalControl"/> by setting the underlying UserDirectoryHandler.
        /// </summary>
        /// <param name="handler">The UserDirectoryHandler that performs the administration actions.</param>
        public void Init(IUserDirectoryHandler handler)
        {
            // Page 1 is the page shown after a fresh search; it is replaced only when a missing
            // server result forces a re-search of the current page.
            oldPageIndex = 1;
            this.handler = handler;

            availableView.SelectedIndexChanged += availableView_SelectedIndexChanged;
            availableView.DoubleClick += availableView_DoubleClick;
            availableView.AdministrationHandler = handler;
            // The text box limit follows the server's limit, so it must be set after the handler
            // is assigned.
            searchTextBox.MaxLength = this.handler.MaxPrincipalNameLength;

            paginationControl.PageNavigationChanged += paginationControl_PageNavigationChanged;
            // The filter lets Return run a search even when no button has focus; Dispose removes
            // it again.
            System.Windows.Forms.Application.AddMessageFilter(this);
        }

        /// <summary>
        /// Restricts the search to only search for groups. Should be called before the SearchPrincipalControl is initialized.
        /// </summary>
        public void SetGroupSearch()
        {
            searchTypeComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Gets the selected principals in <c>Root</c> format.
        /// </summary>
        public Root SelectedPrincipals
        {
            get { return availableView.SelectedPrincipals; }
        }

        #endregion

        #region private methods

        private void SearchMembers()
        {
            // Text longer than the server limit is ignored silently, so no search is sent.
            if (searchTextBox.Text.Length > handler.MaxPrincipalNameLength)
                return;

            PrincipalType principalType = PrincipalType.All;
            if (searchTypeComboBox.SelectedIndex == 0)
                principalType = PrincipalType.Groups;
            else if (searchTypeComboBox.SelectedIndex == 1)
                principalType = PrincipalType.Users;

            try
            {
                Cursor = Cursors.WaitCursor;
                // The previous server-side result is released before it is replaced, so only one
                // search stays alive per control.
                DiscardSearchResults();
                searchResultCache = new PrincipalSearchResultCache();
                searchResult = handler.SearchPrincipals(principalType, searchTextBox.Text);
                // This restores the page the user was on when a re-search was forced, otherwise
                // page 1; the index is then reset so later searches start at page 1.
                paginationControl.SetNumberOfItems(searchResult.Size, oldPageIndex);
                oldPageIndex = 1;
            }
            catch (UserDirectoryServiceException exception)
            {
                var message = UserDirectoryServiceExceptionHelper.GetMessage(exception, Properties.Resources.AdminFailedActionGetPrincipals);
                MessageBoxUtilities.ShowLocalizedError(this, message);
                AdministrationHandler.Log.Error(message, exception);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Loads one page of at most 100 principals, from the cache if possible; an empty search
        /// result loads an empty list.
        /// </summary>
        private void PopulateSearchResult(int pageIndex)
        {
            Root principals;

            if (!searchResultCache.IsCached(pageIndex))
            {
                principals = new Root();
                try
                {
                    Cursor = Cursors.WaitCursor;
                    if (searchResult != null && searchResult.Size > 0)
                    {
                        principals = handler.GetSearchResult(searchResult.SearchId, pageIndex, 100);
                        searchResultCache.CachePage(pageIndex, principals);
                    }
                }
                catch (UserDirectoryServiceException exception)
                {
                    // The server has dropped the search, for example after it expired. The search
                    // runs again and returns to this page through oldPageIndex; all other faults
                    // go to the caller.
                    if (exception.FaultCode == "Server.UserDirectoryService.MissingSearchResultError")
                    {
                        oldPageIndex = pageIndex;
                        SearchMembers();
                        return;
                    }

                    throw;
                }
                finally
                {
                    Cursor = Cursors.Default;
                }
            }
            else
                principals = searchResultCache.GetCachedPage(pageIndex);

            availableView.Load(principals);

            // Raised after every load because replacing the list contents changes what is
            // selected.
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, new EventArgs());
        }

        /// <summary>
        /// The reference is kept after discarding, so a second call discards the same result again.
        /// </summary>
        private void DiscardSearchResults()
        {
            if (searchResult != null)
                handler.DiscardSearchResults(searchResult);
        }

        /// <summary>
        /// Triggers the <c>DoubleClick</c> event.
        /// </summary>
        private void availableView_DoubleClick(object sender, EventArgs e)
        {
            if (DoubleClick != null)
                DoubleClick(sender, e);
        }

        private void availableView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(sender, e);
        }

        private void searchButton_Click(object sender, EventArgs e)
        {
            SearchMembers();
        }

        private void searchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                SearchMembers();
        }

        private void paginationControl_PageNavigationChanged(object sender, PageNavigationChangedArgs args)
        {
            PopulateSearchResult(args.CurrentPageNumber);
        }

        #region IMessageFilter Members

        /// <summary>
        /// Filters out a message before it is dispatched.
        /// </summary>
        /// <param name="m">The message to be dispatched. You cannot modify this message.</param>
        /// <returns></returns>
        /// <remarks>We have to make sure that the search button is clicked even if no button on the form has focus. The reason is
        /// primarily historical and there are workarounds in newer Windows version (AcceptsEnter, GetDialogCode(), MessageFilter).</remarks>
        bool IMessageFilter.PreFilterMessage(ref Message m)
        {
            // Filter out the WM_KEYDOWN (256) messages
            if (IsHandleCreated && !IsDisposed && m.Msg == 256 && searchTextBox.Focused)
            {
                // WParam contains the Keys of the pressed key. Filter if the key is VK_RETURN (13)
                if (((int)m.WParam & 0xFFFF) == 0x0D)
                {
                    // Returning true consumes the key so the text box does not also handle it;
                    // searchTextBox_KeyDown would otherwise start a second search.
                    SearchMembers();
                    return true;
                }
            }
            return false;
        }

        #endregion

        #endregion
    }
}
