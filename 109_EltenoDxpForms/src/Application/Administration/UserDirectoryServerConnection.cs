using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Services.UserDirectory;
using EltenoPrincipal = Elteno.Dxp.Services.ZalviniaSoapServices.EltenoPrincipal;

namespace Elteno.Dxp.Forms.Application.Administration
{
    using UserDirectoryService = Elteno.Dxp.Services.UserDirectory.UserDirectoryService;
    /// <summary>
    /// Wraps the user directory web service. It converts between the client's User and Group
    /// objects and the service's principal types, and turns '*' and '?' wildcard patterns into
    /// anchored regular expressions.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class AdministrationServerConnection
    {
        private const String EveryoneGroupName = "Everyone";

        /// <summary>
        /// Fetched again on every access, bound to the principal that is current at the time of the
        /// call.
        /// </summary>
        private UserDirectoryService UserDirectory
        {
            get { return Servers.GetWebService<UserDirectoryService>(Elteno.Dxp.Services.EltenoPrincipal.Current); }
        }

        #region User

        /// <summary>
        /// The expression uses '*' and '?' wildcards and is anchored, so "ann" matches only a
        /// principal named exactly "ann".
        /// </summary>
        public Root GetUserList(string searchExpression)
        {
            return this.GetPrincipalList(PrincipalType.Users, searchExpression);
        }

        public void CreateUser(string name, string password)
        {
            UserDirectory.CreateUser(name, password);
        }

        public void RemoveUser(User user)
        {
            RemovePrincipal(user);
        }

        #endregion User

        #region Group

        public Root GetGroupList()
        {
            return this.GetPrincipalList(PrincipalType.Groups);
        }

        public Group GetAdministrationGroup()
        {
            return ConvertGroupPrincipalToGroup(UserDirectory.GetAdministratorGroup());
        }

        public Group GetEveryoneGroup()
        {
            // Looked up by the fixed name "Everyone". A rename on the server would break this
            // lookup.
            return ConvertGroupPrincipalToGroup(UserDirectory.GetGroup(EveryoneGroupName));
        }

        public void CreateGroup(String name)
        {
            UserDirectory.CreateGroup(name);
        }

        public void CreateGroup(String name, Group parent)
        {
            UserDirectory.CreateSubGroup(ConvertGroupToGroupPrincipal(parent), name);
        }

        public void RemoveGroup(Group group)
        {
            RemovePrincipal(group);
        }

        #endregion Group

        #region Generic

        public Root GetPrincipalList(PrincipalType typeToReturn)
        {
            // "*" becomes "^.*$" and matches every principal.
            return this.GetPrincipalList(typeToReturn, "*");
        }

        /// <summary>
        /// Groups are added before users in the returned root, whatever the request order.
        /// </summary>
        private Root GetPrincipalList(PrincipalType typeToReturn, string expression)
        {
            Root retVal = new Root();

            UserPrincipal[] users = null;
            GroupPrincipal[] groups = null;

            // Groups and users are filtered by the same pattern.
            if (typeToReturn == PrincipalType.All || typeToReturn == PrincipalType.Groups)
            {
                String groupRegex = ConvertToRegularExpression(expression);
                groups = UserDirectory.GetGroups(groupRegex);
            }

            if (typeToReturn == PrincipalType.All || typeToReturn == PrincipalType.Users)
            {
                String userRegex = ConvertToRegularExpression(expression);
                users = UserDirectory.GetUsers(userRegex);
            }

            if (groups != null)
            {
                foreach (GroupPrincipal groupPrincipal in groups)
                {
                    retVal.Add(ConvertGroupPrincipalToGroup(groupPrincipal));
                }
            }

            if (users != null)
            {
                foreach (UserPrincipal userPrincipal in users)
                {
                    retVal.Add(ConvertUserPrincipalToUser(userPrincipal));
                }
            }

            return retVal;
        }

        public Root GetGroupTree()
        {
            Root allGroupsList = GetGroupList();

            // The hierarchy nodes carry only ids. Each one is filled in from the flat list, so a
            // node whose id is missing from that list gets a null source.
            Root groupTree = ConvertTree(UserDirectory.GetGroupHierarchy(), allGroupsList);

            // The tree holds copies built through the Group constructor, so the temporary flat
            // list can be emptied.
            allGroupsList.Clear();

            return groupTree;
        }

        public Root GetMemberList(Group group)
        {
            EltenoPrincipal[] members = UserDirectory.GetMembers(ConvertGroupToGroupPrincipal(group));

            Root retVal = new Root();

            // Any member that is not a group is cast to UserPrincipal, and that cast throws for
            // any other principal type.
            foreach (EltenoPrincipal principal in members)
            {
                if (principal is GroupPrincipal)
                {
                    retVal.Add(new Group((GroupPrincipal)principal));
                }
                else
                {
                    retVal.Add(new User((UserPrincipal)principal));
                }
            }

            return retVal;
        }

        public Root GetOwnerList(IPrincipal principal)
        {
            Root retVal = new Root();

            GroupPrincipal[] owners = UserDirectory.GetParentGroups(ConvertPrincipalToEltenoPrincipal(principal));

            foreach (GroupPrincipal owner in owners)
            {
                retVal.Add(ConvertGroupPrincipalToGroup(owner));
            }

            return retVal;
        }

        public void SetName(IPrincipal principal, string name)
        {
            EltenoPrincipal p = ConvertPrincipalToEltenoPrincipal(principal);

            UserDirectory.RenamePrincipal(p, name);
        }

        public void SetDisplayName(IPrincipal principal, String name)
        {
            EltenoPrincipal p = ConvertPrincipalToEltenoPrincipal(principal);

            UserDirectory.SetPrincipalDisplayName(p, name);
        }

        public void SetPassword(User user, String password)
        {
            // Only the name and id are sent, and the server identifies the user from those.
            UserDirectory.SetPassword(ConvertUserToUserPrincipal(user), password);
        }

        public void SetMemberList(Group group, Root members)
        {
            var memberList = new List<EltenoPrincipal>();

            // This replaces the whole member list. Members left out of the root are removed from
            // the group on the server.
            foreach (IPrincipal principal in members)
            {
                memberList.Add(ConvertPrincipalToEltenoPrincipal(principal));
            }

            UserDirectory.SetMembers(ConvertGroupToGroupPrincipal(group), memberList.ToArray());
        }

        public void SetOwnerList(IPrincipal principal, Root owners)
        {
            var ownerList = new List<GroupPrincipal>();

            // Replaces every parent group of the principal. The loop casts each entry to Group and
            // throws for anything else.
            foreach (Group owner in owners)
            {
                ownerList.Add(ConvertGroupToGroupPrincipal(owner));
            }

            UserDirectory.SetGroups(ConvertPrincipalToEltenoPrincipal(principal), ownerList.ToArray());
        }

        /// <summary>
        /// A ServiceException is treated as permission granted, and this true is what
        /// AdministrationHandler caches.
        /// </summary>
        public bool IsAdministrator()
        {
            try
            {
                return UserDirectory.IsAdministrator();
            }
            catch (ServiceException)
            {
                return true;
            }
        }

        /// <summary>
        /// Indicates whether group modification is allowed on the server.
        /// </summary>
        public bool IsGroupModificationAllowed()
        {
            try
            {
                // Short-circuits, so the capability check runs only for administrators. A
                // ServiceException from either call yields true.
                return UserDirectory.IsAdministrator() && UserDirectory.IsGroupModificationSupported();
            }
            catch (ServiceException)
            {
                return true;
            }
        }

        /// <summary>
        /// Indicates whether user modification is allowed on the server.
        /// </summary>
        public bool IsUserModificationAllowed()
        {
            try
            {
                return UserDirectory.IsAdministrator() && UserDirectory.IsUserModificationSupported();
            }
            catch (ServiceException)
            {
                return true;
            }
        }

        /// <summary>
        /// Sets the primary group of a principal.
        /// </summary>
        /// <param name="principal">The principal.</param>
        /// <param name="primaryGroup">The group to set as primary group.</param>
        /// <exception cref="ArgumentNullException">Thrown if principal is null.</exception>
        /// <exception cref="ArgumentException">Thrown if principal is invalid.</exception>
        /// <exception cref="ConnectionFailedException">Thrown if server cannot be reached.</exception>
        /// <exception cref="AuthenticationFailedException">Thrown if authentication failed.</exception>
        /// <exception cref="AuthorizationFailedException">Thrown if not authorized.</exception>
        /// <exception cref="PrincipalAlreadyExistsException">Thrown if principal already exists.</exception>
        /// <exception cref="UserDirectoryOperationFailedException">Thrown if operation failed.</exception>
        public void SetPrimaryGroup(IPrincipal principal, Group primaryGroup)
        {
            Robustness.ValidateArgumentNotNull("principal", principal);

            // A null primary group is passed on as null rather than converted.
            GroupPrincipal groupPrincipal = null;
            if (primaryGroup != null)
            {
                groupPrincipal = ConvertGroupToGroupPrincipal(primaryGroup);
            }

            UserDirectory.SetPrimaryGroup(ConvertPrincipalToEltenoPrincipal(principal), groupPrincipal);
        }

        /// <summary>
        /// Gets the primary group for a principal.
        /// </summary>
        /// <param name="principal">The principal.</param>
        /// <returns>The primary group on the server. Null if no group.</returns>
        /// <exception cref="ArgumentNullException">Thrown if principal is null.</exception>
        /// <exception cref="ArgumentException">Thrown if principal is invalid.</exception>
        /// <exception cref="ConnectionFailedException">Thrown if server cannot be reached.</exception>
        /// <exception cref="AuthenticationFailedException">Thrown if authentication failed.</exception>
        /// <exception cref="AuthorizationFailedException">Thrown if not authorized.</exception>
        /// <exception cref="UserDirectoryOperationFailedException">Thrown if operation failed.</exception>
        public Group GetPrimaryGroup(IPrincipal principal)
        {
            GroupPrincipal groupPrincipal = UserDirectory.GetPrimaryGroup(ConvertPrincipalToEltenoPrincipal(principal));

            if (groupPrincipal != null)
            {
                return ConvertGroupPrincipalToGroup(groupPrincipal);
            }

            return null;
        }

        /// <summary>
        /// Returns whether the principal still exists on the server.
        /// </summary>
        /// <param name="principal">The principal.</param>
        /// <returns><c>true</c> if the principal is present; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException">Thrown if principal is null.</exception>
        /// <exception cref="ArgumentException">Thrown if principal is invalid.</exception>
        /// <exception cref="ConnectionFailedException">Thrown if server cannot be reached.</exception>
        /// <exception cref="AuthenticationFailedException">Thrown if authentication failed.</exception>
        /// <exception cref="AuthorizationFailedException">Thrown if not authorized.</exception>
        /// <exception cref="UserDirectoryOperationFailedException">Thrown if operation failed.</exception>
        public bool IsPrincipalPresent(IPrincipal principal)
        {
            return UserDirectory.GetPrincipal(principal.Id) != null;
        }

        /// <summary>
        /// Performs a search for principals.
        /// </summary>
        /// <param name="principalType">The type of principal to search.</param>
        /// <param name="searchExpression">The search expression.</param>
        /// <param name="matchDisplayName">true to search by display name; false to search by user name.</param>
        /// <returns>The search result.</returns>
        /// <exception cref="ArgumentNullException">Thrown if search expression is null.</exception>
        /// <exception cref="ArgumentException">Thrown if search is invalid.</exception>
        /// <exception cref="ConnectionFailedException">Thrown if server cannot be reached.</exception>
        /// <exception cref="AuthenticationFailedException">Thrown if authentication failed.</exception>
        /// <exception cref="AuthorizationFailedException">Thrown if not authorized.</exception>
        /// <exception cref="UserDirectoryOperationFailedException">Thrown if operation failed.</exception>
        public PrincipalSearchResult SearchPrincipals(PrincipalType principalType, String searchExpression, bool matchDisplayName)
        {
            SearchResult result = null;
            String regex = ConvertToRegularExpression(searchExpression);

            // The context stays open with the result, so the server-side search can be paged
            // later. It is disposed here only on failure, and otherwise by DiscardSearchResults.
            HttpOperationContext context = HttpOperationContext.Create();

            try
            {
                // A type outside the three cases leaves result null, which produces an empty
                // search with an empty id and size 0.
                switch (principalType)
                {
                    case PrincipalType.Groups:
                        result = UserDirectory.SearchGroups(regex);
                        break;
                    case PrincipalType.Users:
                        if (matchDisplayName)
                        {
                            result = UserDirectory.SearchUsersMatchUserAndDisplayName(regex);
                        }
                        else
                        {
                            result = UserDirectory.SearchUsers(regex);
                        }
                        break;
                    case PrincipalType.All:
                        if (matchDisplayName)
                        {
                            result = UserDirectory.SearchUsersAndGroupsMatchUserAndDisplayName(regex);
                        }
                        else
                        {
                            result = UserDirectory.SearchUsersAndGroups(regex);
                        }
                        break;
                }

                return new PrincipalSearchResult(result, context);
            }
            catch (Exception)
            {
                if (context != null)
                {
                    context.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// Wildcards become placeholder words before escaping so they survive Regex.Escape. For
        /// example "a*b?" becomes "aTAGSTARbTAGQUESTION", then "^a.*b.$". Runs of '*' collapse into
        /// one. Input that already contains the placeholder words is rewritten as well.
        /// </summary>
        private static string ConvertToRegularExpression(String expression)
        {
            expression = Regex.Replace(expression, @"\*+", "TAGSTAR");
            expression = Regex.Replace(expression, @"\?", "TAGQUESTION");
            expression = Regex.Escape(expression);
            expression = Regex.Replace(expression, "TAGSTAR", ".*");
            expression = Regex.Replace(expression, "TAGQUESTION", ".");

            return "^" + expression + "$";
        }

        /// <summary>
        /// Returns the members of a group.
        /// </summary>
        /// <param name="group">The group to find the members for.</param>
        /// <returns>The search result.</returns>
        /// <exception cref="ArgumentNullException">Thrown if group is null.</exception>
        /// <exception cref="ArgumentException">Thrown if group is invalid.</exception>
        /// <exception cref="ConnectionFailedException">Thrown if server cannot be reached.</exception>
        /// <exception cref="AuthenticationFailedException">Thrown if authentication failed.</exception>
        /// <exception cref="AuthorizationFailedException">Thrown if not authorized.</exception>
        /// <exception cref="UserDirectoryOperationFailedException">Thrown if operation failed.</exception>
        public PrincipalSearchResult SearchMembers(Group group)
        {
            GroupPrincipal gp = ConvertGroupToGroupPrincipal(group);

            // Same context lifetime as SearchPrincipals: it is kept with the result and disposed
            // only on failure or on discard.
            var context = HttpOperationContext.Create();

            try
            {
                return new PrincipalSearchResult(UserDirectory.SearchMembers(gp), context);
            }
            catch (Exception)
            {
                if (context != null)
                {
                    context.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// Retrieves a subset of the results found by a search.
        /// </summary>
        /// <param name="searchId">The id of the search to get result from.</param>
        /// <param name="pageIndex">The 0-based index of the search result collection.</param>
        /// <param name="itemsPerPage">The number of hits in the collection.</param>
        /// <returns>The search result.</returns>
        /// <exception cref="ArgumentNullException">Thrown if search id is null.</exception>
        /// <exception cref="ArgumentException">Thrown if index and item counts are out of range.</exception>
        /// <exception cref="ConnectionFailedException">Thrown if server cannot be reached.</exception>
        /// <exception cref="AuthenticationFailedException">Thrown if authentication failed.</exception>
        /// <exception cref="AuthorizationFailedException">Thrown if not authorized.</exception>
        /// <exception cref="UserDirectoryOperationFailedException">Thrown if operation failed.</exception>
        public Root GetSearchResult(String searchId, int pageIndex, int itemsPerPage)
        {
            Root retVal = new Root();

            EltenoPrincipal[] result = UserDirectory.GetSearchResults(searchId, pageIndex, itemsPerPage);
            // A null page from the server yields an empty root.
            if (result != null)
            {
                foreach (EltenoPrincipal principal in result)
                {
                    if (principal is GroupPrincipal)
                    {
                        Group group = ConvertGroupPrincipalToGroup(principal as GroupPrincipal);
                        if (!retVal.ContainsById(group))
                        {
                            retVal.Add(group);
                        }
                    }
                    else if (principal is UserPrincipal)
                    {
                        User user = ConvertUserPrincipalToUser(principal as UserPrincipal);
                        if (!retVal.ContainsById(user))
                        {
                            retVal.Add(user);
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Cancels and frees a pending or complete search.
        /// </summary>
        /// <param name="search">The search result to discard.</param>
        /// <exception cref="ArgumentNullException">Thrown if search is null.</exception>
        /// <exception cref="ArgumentException">Thrown if search is invalid.</exception>
        /// <exception cref="ConnectionFailedException">Thrown if server cannot be reached.</exception>
        /// <exception cref="AuthenticationFailedException">Thrown if authentication failed.</exception>
        /// <exception cref="AuthorizationFailedException">Thrown if not authorized.</exception>
        /// <exception cref="UserDirectoryOperationFailedException">Thrown if operation failed.</exception>
        public void DiscardSearchResults(PrincipalSearchResult search)
        {
            if (search != null)
            {
                // The server-side search is discarded before the HTTP context is released. If the
                // service call throws, the context is not disposed.
                UserDirectory.DiscardSearchResults(search.SearchId);
                if (search.Context != null)
                {
                    search.Context.Dispose();
                }
            }
        }

        #endregion Generic

        #region Import, export

        /// <summary>
        /// Exports groups.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <returns>The id of the exported file.</returns>
        /// <exception cref="ArgumentNullException">Thrown if flags are null.</exception>
        /// <exception cref="ConnectionFailedException">Thrown if server cannot be reached.</exception>
        /// <exception cref="AuthenticationFailedException">Thrown if authentication failed.</exception>
        /// <exception cref="AuthorizationFailedException">Thrown if not authorized.</exception>
        /// <exception cref="UserDirectoryOperationFailedException">Thrown if operation failed.</exception>
        public string ExportGroups(UserDirectoryService.ExportGroupsFlags flags)
        {
            return UserDirectory.ExportGroups(flags);
        }

        /// <summary>
        /// Exports users.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <returns>The id of the exported file.</returns>
        /// <exception cref="ArgumentNullException">Thrown if flags are null.</exception>
        /// <exception cref="ConnectionFailedException">Thrown if server cannot be reached.</exception>
        /// <exception cref="AuthenticationFailedException">Thrown if authentication failed.</exception>
        /// <exception cref="AuthorizationFailedException">Thrown if not authorized.</exception>
        /// <exception cref="UserDirectoryOperationFailedException">Thrown if operation failed.</exception>
        public string ExportUsers(UserDirectoryService.ExportUsersFlags flags)
        {
            return UserDirectory.ExportUsers(flags);
        }

        /// <summary>
        /// Imports groups.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <param name="attachmentId">The id of the file previously uploaded to server.</param>
        /// <returns>The id of the response file on the server.</returns>
        /// <exception cref="ArgumentNullException">Thrown if flags or id are null.</exception>
        /// <exception cref="ArgumentException">Thrown if id is invalid.</exception>
        /// <exception cref="ConnectionFailedException">Thrown if server cannot be reached.</exception>
        /// <exception cref="AuthenticationFailedException">Thrown if authentication failed.</exception>
        /// <exception cref="AuthorizationFailedException">Thrown if not authorized.</exception>
        /// <exception cref="UserDirectoryOperationFailedException">Thrown if operation failed.</exception>
        public string ImportGroups(UserDirectoryService.ImportGroupsFlags flags, String attachmentId)
        {
            return UserDirectory.ImportGroups(flags, attachmentId);
        }

        /// <summary>
        /// Imports users.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <param name="attachmentId">The id of the file previously uploaded to server.</param>
        /// <returns>The id of the response file on the server.</returns>
        /// <exception cref="ArgumentNullException">Thrown if flags or id are null.</exception>
        /// <exception cref="ArgumentException">Thrown if id is invalid.</exception>
        /// <exception cref="ConnectionFailedException">Thrown if server cannot be reached.</exception>
        /// <exception cref="AuthenticationFailedException">Thrown if authentication failed.</exception>
        /// <exception cref="AuthorizationFailedException">Thrown if not authorized.</exception>
        /// <exception cref="UserDirectoryOperationFailedException">Thrown if operation failed.</exception>
        public string ImportUsers(UserDirectoryService.ImportUsersFlags flags, String attachmentId)
        {
            return UserDirectory.ImportUsers(flags, attachmentId);
        }

        #endregion Import, export

        #region Conversions

        private static User ConvertUserPrincipalToUser(UserPrincipal userPrincipal)
        {
            return new User(userPrincipal);
        }

        private static Group ConvertGroupPrincipalToGroup(GroupPrincipal groupPrincipal)
        {
            return new Group(groupPrincipal);
        }


        /// <summary>
        /// Only the name and id are copied, and the service identifies principals by these two
        /// values.
        /// </summary>
        private static GroupPrincipal ConvertGroupToGroupPrincipal(Group group)
        {
            GroupPrincipal retVal = new GroupPrincipal();

            retVal.name = group.Name;
            retVal.guid = group.Id;

            return retVal;
        }

        private static UserPrincipal ConvertUserToUserPrincipal(User user)
        {
            UserPrincipal retVal = new UserPrincipal();

            retVal.name = user.Name;
            retVal.guid = user.Id;

            return retVal;
        }

        private static EltenoPrincipal ConvertPrincipalToEltenoPrincipal(IPrincipal principal)
        {
            EltenoPrincipal retVal = new EltenoPrincipal();

            retVal.name = principal.Name;
            retVal.guid = principal.Id;

            return retVal;
        }

        private static Group GetGroupFromList(Root groupList, string id)
        {
            foreach (Group group in groupList)
            {
                if (group.EqualsById(id))
                {
                    return group;
                }
            }

            return null;
        }

        private static Root ConvertTree(GroupHierarchy[] serverRoot, Root allGroupsList)
        {
            Root returnRoot = new Root();

            foreach (GroupHierarchy treeNode in serverRoot)
            {
                returnRoot.Add(ConvertTreeRecurse(treeNode, allGroupsList));
            }

            return returnRoot;
        }

        private static Group ConvertTreeRecurse(GroupHierarchy current, Root allGroupsList)
        {
            // Builds a new Group from the matching flat-list entry, looked up by id with a linear
            // scan. Every node scans the whole list.
            Group currentGroup = new Group(GetGroupFromList(allGroupsList, ((EltenoPrincipal)current.group).guid));

            // Recurses once per nesting level, so very deep hierarchies deepen the call stack. Under
            // Mono a group with no member groups is read with no array rather than an empty one.
            foreach (GroupHierarchy member in current.members ?? new GroupHierarchy[0])
            {
                currentGroup.Add(ConvertTreeRecurse(member, allGroupsList));
            }

            return currentGroup;
        }

        #endregion Conversions

        private void RemovePrincipal(IPrincipal principal)
        {
            UserDirectory.RemovePrincipal(ConvertPrincipalToEltenoPrincipal(principal));
        }
    }

    /// <summary>
    /// The search result returned when a directory search is performed.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class PrincipalSearchResult
    {
        private readonly String searchId;
        private readonly int size;
        private readonly HttpOperationContext context;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrincipalSearchResult"/> class.
        /// </summary>
        /// <param name="searchResult">The result of the search from the server-side.</param>
        /// <param name="context">The HTTP operation context for the connection to the server.</param>
        public PrincipalSearchResult(SearchResult searchResult, HttpOperationContext context)
        {
            this.context = context;

            // A missing server result becomes an empty search with size 0, but the context is
            // still kept so a later discard disposes it.
            if (searchResult == null)
            {
                searchId = string.Empty;
                size = 0;
                return;
            }

            searchId = searchResult.id;
            size = searchResult.size;
        }

        /// <summary>
        /// Gets the id of the search.
        /// </summary>
        /// <value>The id.</value>
        internal String SearchId
        {
            get { return searchId; }
        }

        /// <summary>
        /// Gets the size of the search result.
        /// </summary>
        /// <value>The size.</value>
        internal int Size
        {
            get { return size; }
        }

        /// <summary>
        /// Gets the HTTP operation context.
        /// </summary>
        /// <value>The context.</value>
        internal HttpOperationContext Context
        {
            get { return context; }
        }
    }
}
