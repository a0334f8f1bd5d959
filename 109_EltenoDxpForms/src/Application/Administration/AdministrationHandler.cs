using System;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences.Administration;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Services.Library;
using Elteno.Dxp.Services.UserDirectory;

namespace Elteno.Dxp.Forms.Application.Administration
{
    [DoNotUseOutsideAssembly]
    internal class AdministrationHandler : IUserDirectoryHandler
    {
        private readonly IServiceProvider serviceProvider;

        private readonly AdministrationServerConnection serverConnection;
        private readonly ConnectivityService connectivityService;

        private GroupViewMode groupViewMode;

        private readonly PreferenceAdministrationManager preferenceManager;
        private readonly InternalLibraryManager internalLibraryManager;

        private readonly Group administratorGroup;
        private readonly Group everyoneGroup;

        private string currentlyLoggedOnUserId = string.Empty;

        private Root groups = new Root();
        private Root users = new Root();

        private bool? isAdministrator;
        private bool? userWritingAllowed;
        private bool? groupWritingAllowed;

        private string lastUserSearchExpression = "";

        /// <summary>
        /// Servers at or above this technical version accept principal names up to 200 characters.
        /// Older servers, or an unknown server, are held to 50.
        /// </summary>
        private static readonly Version MinimumServerVersionPrincipalNameLimits = new Version("38.0.5625.2989");

        internal static readonly ILog Log = LogManager.GetLogger(typeof(AdministrationHandler));

        /// <summary>
        /// Initializes a new instance of the <see cref="AdministrationHandler"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        public AdministrationHandler(IServiceProvider serviceProvider)
        {
            // Validated before the try block, so a null provider surfaces as an argument error
            // rather than being wrapped.
            Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);

            // Creating the connection and resolving the administrator and Everyone groups both go
            // to the server. Library and directory service failures are rewrapped as
            // LibraryException so callers handle a single exception type from construction.
            try
            {
                this.serviceProvider = serviceProvider;

                connectivityService = GetService<ConnectivityService>();
                serverConnection = new AdministrationServerConnection();

                // Resolved once and kept for the lifetime of the handler. IsAdministratorGroup and
                // IsEveryoneGroup compare against these copies by id only.
                administratorGroup = serverConnection.GetAdministrationGroup();
                everyoneGroup = serverConnection.GetEveryoneGroup();

                internalLibraryManager = GetService<InternalLibraryManager>();
                preferenceManager = GetService<PreferenceAdministrationManager>();

                // New handlers start in tree mode. UpdateGroupView reads this on every refresh.
                groupViewMode = GroupViewMode.Hierarchical;
            }
            catch (LibraryServiceException libraryException)
            {
                throw new LibraryException(libraryException);
            }
            catch (UserDirectoryServiceException userDirectoryException)
            {
                throw new LibraryException(userDirectoryException);
            }
        }

        /// <summary>
        /// Occurs when group view data is updated.
        /// </summary>
        public event EventHandler<SimpleEventArgs<Root>> GroupsUpdated;

        /// <summary>
        /// Occurs when user view data is updated.
        /// </summary>
        public event EventHandler<SimpleEventArgs<Root>> UsersUpdated;

        /// <summary>
        /// Gets a value indicating whether the current user is a member of the administrator group.
        /// </summary>
        public bool IsAdministrator
        {
            get
            {
                // The answer is cached after the first server call, so a change in the current
                // user's rights is not seen until a new handler is created.
                if (!isAdministrator.HasValue)
                {
                    // The connection reports true when the service call throws a ServiceException,
                    // so a failed check caches as true here.
                    isAdministrator = serverConnection.IsAdministrator();
                }

                return isAdministrator.Value;
            }
        }

        /// <summary>
        /// Get whether writing of user objects is allowed.
        /// </summary>
        public bool UserWritingAllowed
        {
            get
            {
                // Cached like IsAdministrator. A ServiceException during the check also yields and
                // caches true.
                if (!userWritingAllowed.HasValue)
                {
                    userWritingAllowed = serverConnection.IsUserModificationAllowed();
                }

                return userWritingAllowed.Value;
            }
        }

        /// <summary>
        /// Indicates whether it is possible to call SetDisplayName.
        /// </summary>
        public bool HasChangeDisplayName
        {
            get
            {
                // Each step is null-checked, so a missing service or an unknown server reports
                // false instead of throwing.
                return connectivityService != null &&
                       connectivityService.Server != null &&
                       connectivityService.Server.SupportChangeDisplayNameOfUser;
            }
        }

        /// <summary>
        /// Get whether writing of group objects is allowed.
        /// </summary>
        public bool GroupWritingAllowed
        {
            get
            {
                // Cached after the first query. The connection requires both administrator rights
                // and server support, or a ServiceException, to return true.
                if (!groupWritingAllowed.HasValue)
                {
                    groupWritingAllowed = serverConnection.IsGroupModificationAllowed();
                }

                return groupWritingAllowed.Value;
            }
        }

        /// <summary>
        /// Prevent usernames and groups from being longer than the current limit on server.
        /// </summary>
        public int MaxPrincipalNameLength
        {
            get
            {
                // A null server info falls through to the smaller limit of 50.
                var info = ConnectivityService.Server;
                if (info != null && info.TechnicalVersion >= MinimumServerVersionPrincipalNameLimits)
                {
                    return 200;
                }

                return 50;
            }
        }

        /// <summary>
        /// Gets the connectivity service.
        /// </summary>
        /// <value>The connectivity service.</value>
        public ConnectivityService ConnectivityService
        {
            get { return connectivityService; }
        }

        /// <summary>
        /// Gets the preference manager.
        /// </summary>
        /// <value>The preference manager.</value>
        public PreferenceAdministrationManager PreferenceManager
        {
            get { return preferenceManager; }
        }

        /// <summary>
        /// Gets the internal library manager.
        /// </summary>
        /// <value>The internal library manager.</value>
        public InternalLibraryManager InternalLibraryManager
        {
            get { return internalLibraryManager; }
        }

        /// <summary>
        /// Gets the modules service.
        /// </summary>
        /// <value>The modules service.</value>
        public ModulesService ModulesService
        {
            // Resolved from the provider on every access rather than cached like the other
            // services.
            get { return GetService<ModulesService>(); }
        }

        /// <summary>
        /// Gets the progress service.
        /// </summary>
        /// <value>The progress service.</value>
        public ProgressService ProgressService
        {
            get { return GetService<ProgressService>(); }
        }

        /// <summary>
        /// Gets or sets a value indicating how groups are viewed.
        /// </summary>
        /// <value>The group view mode.</value>
        public GroupViewMode GroupViewMode
        {
            // Changing the mode does not refresh anything. Callers must call UpdateGroupView to
            // fetch data in the new layout.
            get { return groupViewMode; }
            set { groupViewMode = value; }
        }

        #region Generic

        /// <summary>
        /// Replaces the cached user root with a fresh server query and remembers the expression so
        /// RepeatUsersSearch can rerun it.
        /// </summary>
        private void UpdateUserList(string expression)
        {
            // Clears the old root before it is replaced, so any listener still holding the
            // previous root sees it emptied.
            users.Clear();
            users = serverConnection.GetUserList(expression);
            // Recorded only after the query succeeds. If the server call throws, the previous
            // expression stays but the old root has already been cleared.
            lastUserSearchExpression = expression;
            SendUsersUpdated(users);
        }

        /// <summary>
        /// Perform the last users search again to refresh the user list.
        /// </summary>
        public void RepeatUsersSearch()
        {
            UpdateUserList(lastUserSearchExpression);
        }

        /// <summary>
        /// Fetches groups and updates the view.
        /// </summary>
        public void UpdateGroupView()
        {
            // Exactly one branch runs for the two known modes. Any other mode value leaves the
            // previous groups in place and still raises the event.
            if (groupViewMode == GroupViewMode.Hierarchical)
            {
                // The old root is emptied before replacement, so earlier event receivers see an
                // empty collection rather than stale data.
                groups.Clear();
                groups = serverConnection.GetGroupTree();
            }

            if (groupViewMode == GroupViewMode.Alphabetical)
            {
                groups.Clear();
                groups = serverConnection.GetGroupList();
            }

            SendGroupsUpdated(groups);
        }

        private void SendUsersUpdated(Root eventArgument)
        {
            // Skipped when nobody subscribes. SimpleEventArgs rejects a null argument, and users
            // is always assigned from the server result here.
            if (UsersUpdated != null)
            {
                UsersUpdated(this, new SimpleEventArgs<Root>(eventArgument));
            }
        }

        private void SendGroupsUpdated(Root eventArgument)
        {
            if (GroupsUpdated != null)
            {
                GroupsUpdated(this, new SimpleEventArgs<Root>(eventArgument));
            }
        }

        /// <summary>
        /// Gets a group tree for a specific user.
        /// </summary>
        /// <param name="user">The user to get the tree for.</param>
        /// <returns>The group tree.</returns>
        public Root GetGroupTree(User user)
        {
            // Refreshes the shared group root first, so the returned tree is the same instance
            // that was just sent through GroupsUpdated and it is then decorated with the user.
            UpdateGroupView();

            Root owners = GetOwnerList(user);

            // Each parent group of the user receives the user as a child node, so the tree shows
            // where the user sits. The cast assumes every owner is a Group.
            foreach (IPrincipal owner in owners)
            {
                groups.AddPrincipalToGroup(user, owner as Group);
            }

            return groups;
        }

        /// <summary>
        /// Gets a list of principals of the specified type.
        /// </summary>
        /// <param name="type">Type of the principals to get.</param>
        /// <returns>A list of principals.</returns>
        public Root GetPrincipalList(PrincipalType type)
        {
            // "All" returns groups first and then users, and uses the match-everything expression.
            return serverConnection.GetPrincipalList(type);
        }

        /// <summary>
        /// Gets the members of a specific group.
        /// </summary>
        /// <param name="group">The group to get the members for.</param>
        /// <returns>The list of members of the group.</returns>
        public Root GetMemberList(Group group)
        {
            return serverConnection.GetMemberList(group);
        }

        /// <summary>
        /// Sets the members of a group.
        /// </summary>
        /// <param name="group">The group to set the members for.</param>
        /// <param name="members">The members.</param>
        public void SetMemberList(Group group, Root members)
        {
            serverConnection.SetMemberList(group, members);
        }

        /// <summary>
        /// Sets the owners of a principal.
        /// </summary>
        /// <param name="principal">The principal to set the owners for.</param>
        /// <param name="owners">The owners.</param>
        public void SetOwnerList(IPrincipal principal, Root owners)
        {
            serverConnection.SetOwnerList(principal, owners);
        }

        /// <summary>
        /// Gets the owners of a specific principal.
        /// </summary>
        /// <param name="principal">The principal to get the owners for.</param>
        /// <returns>The owners.</returns>
        public Root GetOwnerList(IPrincipal principal)
        {
            return serverConnection.GetOwnerList(principal);
        }

        #endregion Generic

        #region User

        /// <summary>
        /// Creates a user.
        /// </summary>
        /// <param name="name">The name of the user.</param>
        /// <param name="password">The password of the user.</param>
        public void CreateUser(string name, string password)
        {
            serverConnection.CreateUser(name, password);
        }

        /// <summary>
        /// Removes a specific user.
        /// </summary>
        /// <param name="user">The user to remove.</param>
        public void RemoveUser(User user)
        {
            serverConnection.RemoveUser(user);
        }

        /// <summary>
        /// Changes the password of a specific user.
        /// </summary>
        /// <param name="user">The user to change the password for.</param>
        /// <param name="password">The new password.</param>
        public void ChangePassword(User user, string password)
        {
            serverConnection.SetPassword(user, password);
        }

        /// <summary>
        /// Changes the username of a specific principal.
        /// </summary>
        /// <param name="principal">The principal to change the name for.</param>
        /// <param name="name">The new name.</param>
        public void ChangeName(IPrincipal principal, string name)
        {
            serverConnection.SetName(principal, name);
        }

        /// <summary>
        /// Changes the display name of a specified object.
        /// </summary>
        /// <param name="principal">The object.</param>
        /// <param name="name">The display name.</param>
        /// <exception cref="ArgumentException">Thrown if object is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown if object is null.</exception>
        /// <exception cref="ConnectionFailedException">Thrown if server cannot be reached.</exception>
        /// <exception cref="AuthenticationFailedException">Thrown if authentication failed.</exception>
        /// <exception cref="AuthorizationFailedException">Thrown if not authorized.</exception>
        /// <exception cref="PrincipalAlreadyExistsException">Thrown if principal already exists.</exception>
        /// <exception cref="UserDirectoryOperationFailedException">Thrown if operation failed.</exception>
        public void ChangeDisplayName(IPrincipal principal, string name)
        {
            serverConnection.SetDisplayName(principal, name);
        }

        #endregion User

        #region Group

        /// <summary>
        /// Creates a group.
        /// </summary>
        /// <param name="name">The name of the group.</param>
        /// <param name="parent">The parent group. Null if no group.</param>
        public void CreateGroup(string name, Group parent)
        {
            // With no parent the group is created at the top level. Otherwise it is created as a
            // subgroup of the parent, identified by name and id.
            if (parent == null)
            {
                serverConnection.CreateGroup(name);
            }
            else
            {
                serverConnection.CreateGroup(name, parent);
            }
        }

        /// <summary>
        /// Removes a specific group.
        /// </summary>
        /// <param name="group">The group to remove.</param>
        public void RemoveGroup(Group group)
        {
            serverConnection.RemoveGroup(group);
        }

        #endregion Group

        #region Queries

        /// <summary>
        /// Indicates whether a specific group is a protected group.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns><c>true</c> if the specified group is protected; otherwise, <c>false</c>.</returns>
        public bool IsProtected(Group group)
        {
            // Reads the group's own flag. No server call is made, so the value is only as current
            // as the Group instance.
            return group.Fixed;
        }

        /// <summary>
        /// Indicates whether a specific group is an immutable group.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns><c>true</c> if the specified group is immutable; otherwise, <c>false</c>.</returns>
        public bool IsImmutable(Group group)
        {
            return group.Immutable;
        }

        /// <summary>
        /// Indicates whether a specific group is the administrator group.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns><c>true</c> if the group is the administrator group; otherwise, <c>false</c>.</returns>
        public bool IsAdministratorGroup(Group group)
        {
            // Compares ids only, so a renamed administrator group still matches.
            return administratorGroup.EqualsById(group);
        }

        /// <summary>
        /// Indicates whether a specific group is the Everyone group.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns><c>true</c> if the group is the everyone group; otherwise, <c>false</c>.</returns>
        public bool IsEveryoneGroup(Group group)
        {
            return everyoneGroup.EqualsById(group);
        }

        /// <summary>
        /// The id of the everyone group.
        /// </summary>
        public string EveryoneGroupId
        {
            get { return everyoneGroup.Id; }
        }

        /// <summary>
        /// Determines whether a specified user is the current user.
        /// </summary>
        /// <param name="user">The user to test.</param>
        /// <returns><c>true</c> if user is the current user; otherwise, <c>false</c>.</returns>
        public bool IsCurrentUser(User user)
        {
            // Throws for a null user before any lookup, even when the id is already cached.
            Robustness.ValidateArgumentNotNull("user", user);

            // The current user's id is resolved lazily by looking up the current principal name.
            // The result is cached only when the lookup yields exactly one match.
            if (String.IsNullOrEmpty(currentlyLoggedOnUserId))
            {
                // The name goes through wildcard conversion, so '*' or '?' in it would act as
                // patterns.
                Root result = serverConnection.GetUserList(EltenoPrincipal.CurrentEltenoPrincipalName);
                if (result.Count == 1)
                {
                    currentlyLoggedOnUserId = result[0].Id;
                }
                else
                {
                    // For zero or several matches nothing is cached and the answer is whether any
                    // match has this user's id. Zero matches always gives false, and the lookup is
                    // repeated on every later call.
                    return result.ContainsById(user.Id);
                }
            }

            return user.EqualsById(currentlyLoggedOnUserId);
        }

        /// <summary>
        /// Sets the primary group of a principal.
        /// </summary>
        /// <param name="principal">The principal.</param>
        /// <param name="primaryGroup">The group to set as primary group.</param>
        public void SetPrimaryGroup(IPrincipal principal, Group primaryGroup)
        {
            serverConnection.SetPrimaryGroup(principal, primaryGroup);
        }

        /// <summary>
        /// Gets the primary group for a principal.
        /// </summary>
        /// <param name="principal">The principal.</param>
        /// <returns>The primary group on the server. Null if no group.</returns>
        public Group GetPrimaryGroup(IPrincipal principal)
        {
            return serverConnection.GetPrimaryGroup(principal);
        }

        /// <summary>
        /// Returns whether the principal still exists on the server.
        /// </summary>
        /// <param name="principal">The principal.</param>
        /// <returns><c>true</c> if the principal is present; otherwise, <c>false</c>.</returns>
        public bool IsPrincipalPresent(IPrincipal principal)
        {
            // Looks the principal up by id, so a principal renamed on the server still counts as
            // present.
            return serverConnection.IsPrincipalPresent(principal);
        }

        #endregion Queries

        #region Searching

        /// <summary>
        /// Performs a search for principals.
        /// </summary>
        /// <param name="principalType">The type of principal to search.</param>
        /// <param name="searchExpression">The search expression.</param>
        /// <returns>The search result.</returns>
        public PrincipalSearchResult SearchPrincipals(PrincipalType principalType, String searchExpression)
        {
            // Storing the expression here means RepeatUsersSearch reruns this expression through
            // the user list query, even when this search was for groups or for all principals.
            lastUserSearchExpression = searchExpression;

            // Display-name matching is used only when the connected server advertises it.
            // Otherwise only user names are matched.
            if (connectivityService != null &&
                connectivityService.Server != null &&
                connectivityService.Server.SupportsSearchPrincipalMatchUserOrDisplayName)
            {
                return serverConnection.SearchPrincipals(principalType, searchExpression, true);
            }
            else
            {
                return serverConnection.SearchPrincipals(principalType, searchExpression, false);
            }
        }

        /// <summary>
        /// Returns the members of a group.
        /// </summary>
        /// <param name="group">The group to find the members for.</param>
        /// <returns>The search result.</returns>
        public PrincipalSearchResult SearchMembers(Group group)
        {
            return serverConnection.SearchMembers(group);
        }

        /// <summary>
        /// Retrieves a subset of the results found by a search.
        /// </summary>
        /// <param name="searchId">The id of the search to get result from.</param>
        /// <param name="pageIndex">The 0-based index of the search result collection.</param>
        /// <param name="itemsPerPage">The number of hits in the collection.</param>
        /// <returns>The search result.</returns>
        public Root GetSearchResult(String searchId, int pageIndex, int itemsPerPage)
        {
            // Duplicates within the page are dropped by id. Entries that are neither users nor
            // groups are skipped, so a page may hold fewer than itemsPerPage items.
            return serverConnection.GetSearchResult(searchId, pageIndex, itemsPerPage);
        }

        /// <summary>
        /// Cancels and frees a pending or complete search
        /// </summary>
        /// <param name="search">The search result to discard.</param>
        public void DiscardSearchResults(PrincipalSearchResult search)
        {
            // Also disposes the HTTP context the search kept open. A null search is ignored.
            serverConnection.DiscardSearchResults(search);
        }

        #endregion Searching

        #region Import, export

        /// <summary>
        /// Exports groups.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <returns>The id of the exported file.</returns>
        public string ExportGroups(UserDirectoryService.ExportGroupsFlags flags)
        {
            return serverConnection.ExportGroups(flags);
        }

        /// <summary>
        /// Exports users.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <returns>The id of the exported file.</returns>
        public string ExportUsers(UserDirectoryService.ExportUsersFlags flags)
        {
            return serverConnection.ExportUsers(flags);
        }

        /// <summary>
        /// Imports groups.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <param name="attachmentId">The id of the file previously uploaded to server.</param>
        /// <returns>The id of the response file on the server.</returns>
        public string ImportGroups(UserDirectoryService.ImportGroupsFlags flags, string attachmentId)
        {
            return serverConnection.ImportGroups(flags, attachmentId);
        }

        /// <summary>
        /// Imports users.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <param name="attachmentId">The id of the file previously uploaded to server.</param>
        /// <returns>The id of the response file on the server.</returns>
        public string ImportUsers(UserDirectoryService.ImportUsersFlags flags, string attachmentId)
        {
            return serverConnection.ImportUsers(flags, attachmentId);
        }

        #endregion Import, export

        /// <summary>
        /// Gets a service by class type.
        /// </summary>
        /// <typeparam name="T">The type of the service.</typeparam>
        /// <returns>The service.</returns>
        private T GetService<T>() where T : class
        {
            return serviceProvider.GetService<T>();
        }
    }
}
