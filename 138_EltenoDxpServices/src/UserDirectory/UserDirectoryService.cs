/*
 * Wraps the user-directory SOAP client so that each directory operation (groups, users,
 * membership, search, passwords, bulk import and export) is a one-line call on the typed Service
 * proxy. Every public method hands a lambda to one of two base helpers. InvokeService handles
 * creation, removal, renaming, adding members, the old/new password change and imports.
 * InvokeServiceWithRetry handles lookups, searches, the set operations and exports.
 * Array-returning lookups replace a null reply with an empty array inside the lambda, and the
 * CreateCustomException override hands exception mapping to UserDirectoryServiceException.
 */
using System;
using System.ServiceModel.Channels;
using DXP = Elteno.Dxp.Services;
using ZALVINIA = Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Services.UserDirectory
{
    /// <summary>
    /// The generic base is typed by the generated client and its contract interface, and it
    /// supplies Service, InvokeService and InvokeServiceWithRetry; none of these is declared in
    /// this class.
    /// </summary>
    internal class UserDirectoryService : DXP.WCF.EltenoWcfClient<ZALVINIA.UserDirectoryServiceClient, ZALVINIA.UserDirectoryService>, IUserDirectoryService, IWebService, IDisposable
    {
        /// <summary>
        /// The same value goes both to the base constructor and to searchPrincipals as its last
        /// argument, so changing it affects both places at once.
        /// </summary>
        private const int MaxNoOfReturnRowsBySearch = -1;

        #region Constructors and Destructors

        /// <summary>
        /// The constructor only forwards to the base: the principal, the service name string, a
        /// factory that builds the generated client from a binding and an address,
        /// MaxNoOfReturnRowsBySearch and the flag true.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal UserDirectoryService(EltenoPrincipal principal)
            : base(principal, "UserDirectoryService", (binding, address) => new ZALVINIA.UserDirectoryServiceClient(binding, address), MaxNoOfReturnRowsBySearch, true)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Overrides the base hook for turning an exception into this service's exception type; all
        /// of the mapping is done by UserDirectoryServiceException.
        /// </summary>
        protected override Exception CreateCustomException(Exception exception)
        {
            return UserDirectoryServiceException.CreateCustomException(exception);
        }

        #endregion

        #region UserDirectoryService methods

        /// <summary>
        /// Calls addMembers through InvokeService, while SetMembers below calls setMembers through
        /// InvokeServiceWithRetry.
        /// </summary>
        public void AddMembers(ZALVINIA.GroupPrincipal group, ZALVINIA.EltenoPrincipal[] principals)
        {
            InvokeService(() => Service.addMembers(group, principals));
        }

        public ZALVINIA.GroupPrincipal CreateGroup(string name)
        {
            return InvokeService(() => Service.createGroup(name));
        }

        public ZALVINIA.GroupPrincipal CreateSubGroup(ZALVINIA.GroupPrincipal parentGroup, string name)
        {
            return InvokeService(() => Service.createChildGroup(parentGroup, name));
        }

        public ZALVINIA.UserPrincipal CreateUser(string name, string password)
        {
            return InvokeService(() => Service.createUser(name, password));
        }

        public ZALVINIA.GroupPrincipal GetGroup(string name)
        {
            // Unlike the array lookups, no null substitution is applied here, and the same holds
            // for the other single-principal getters.
            return InvokeServiceWithRetry(() => Service.getGroup(name));
        }

        public ZALVINIA.GroupPrincipal[] GetParentGroups(ZALVINIA.EltenoPrincipal principal)
        {
            // The ?? sits inside the lambda, so the helper receives an empty array instead of
            // null; for example, a null reply for a principal with no parent groups becomes a
            // GroupPrincipal[0] with Length 0. Every array-returning method below follows this
            // pattern.
            return InvokeServiceWithRetry(() => Service.getParentGroups(principal) ?? new ZALVINIA.GroupPrincipal[0]);
        }

        public ZALVINIA.GroupPrincipal[] GetParentGroupsRecursive(ZALVINIA.EltenoPrincipal principal)
        {
            // This method invokes getGroupsRecursive, not getParentGroups.
            return InvokeServiceWithRetry(() => Service.getGroupsRecursive(principal) ?? new ZALVINIA.GroupPrincipal[0]);
        }

        public ZALVINIA.GroupPrincipal[] GetGroups(string regExp)
        {
            return InvokeServiceWithRetry(() => Service.getGroups(regExp) ?? new ZALVINIA.GroupPrincipal[0]);
        }

        public ZALVINIA.GroupPrincipal GetAdministratorGroup()
        {
            return InvokeServiceWithRetry(() => Service.getAdministratorGroup());
        }

        public ZALVINIA.GroupHierarchy[] GetGroupHierarchy()
        {
            return InvokeServiceWithRetry(() => Service.getGroupHierarchy() ?? new ZALVINIA.GroupHierarchy[0]);
        }

        public ZALVINIA.EltenoPrincipal[] GetMembers(ZALVINIA.GroupPrincipal group)
        {
            return InvokeServiceWithRetry(() => Service.getMembers(group) ?? new ZALVINIA.EltenoPrincipal[0]);
        }

        public ZALVINIA.EltenoPrincipal GetPrincipal(string guid)
        {
            return InvokeServiceWithRetry(() => Service.getPrincipal(guid));
        }

        /// <summary>
        /// pageNumber and pageSize are forwarded unchanged with no range checks here; searchId is
        /// the same kind of string key that DiscardSearchResults takes.
        /// </summary>
        public ZALVINIA.EltenoPrincipal[] GetSearchResults(string searchId, int pageNumber, int pageSize)
        {
            return InvokeServiceWithRetry(() => Service.getSearchResults(searchId, pageNumber, pageSize) ?? new ZALVINIA.EltenoPrincipal[0]);
        }

        public ZALVINIA.UserPrincipal GetUser(string name)
        {
            return InvokeServiceWithRetry(() => Service.getUser(name));
        }

        public ZALVINIA.UserPrincipal[] GetUsers(string regExp)
        {
            return InvokeServiceWithRetry(() => Service.getUsers(regExp) ?? new ZALVINIA.UserPrincipal[0]);
        }

        public bool IsAdministrator()
        {
            return InvokeServiceWithRetry(() => Service.isAdministrator());
        }

        public bool IsGroupModificationSupported()
        {
            return InvokeServiceWithRetry(() => Service.isGroupModificationSupported());
        }

        public bool IsUserModificationSupported()
        {
            return InvokeServiceWithRetry(() => Service.isUserModificationSupported());
        }

        public bool IsPasswordModificationSupported()
        {
            return InvokeServiceWithRetry(() => Service.isPasswordModificationSupported());
        }

        public void RemovePrincipal(ZALVINIA.EltenoPrincipal principal)
        {
            InvokeService(() => Service.removePrincipal(principal));
        }

        public void RenamePrincipal(ZALVINIA.EltenoPrincipal principal, string name)
        {
            InvokeService(() => Service.renamePrincipal(principal, name));
        }

        /// <summary>
        /// From here down the setters use InvokeServiceWithRetry, while RemovePrincipal and
        /// RenamePrincipal above use InvokeService.
        /// </summary>
        public void SetPrincipalDisplayName(ZALVINIA.EltenoPrincipal principal, string name)
        {
            InvokeServiceWithRetry(() => Service.setDisplayName(principal, name));
        }

        public ZALVINIA.SearchResult SearchUsers(string regExp)
        {
            return InvokeServiceWithRetry(() => Service.searchUsers(regExp));
        }

        public ZALVINIA.SearchResult SearchUsersMatchUserAndDisplayName(string regExp)
        {
            // Both arrays are built anew on each call and captured by the lambda; only User
            // principals are searched, matched on both DISPLAY_NAME and NAME.
            ZALVINIA.principalType[] principalTypes = { ZALVINIA.principalType.User };
            ZALVINIA.principalProperty[] props = { ZALVINIA.principalProperty.DISPLAY_NAME, ZALVINIA.principalProperty.NAME };

            return InvokeServiceWithRetry(() => Service.searchPrincipals(regExp, principalTypes, props, MaxNoOfReturnRowsBySearch));
        }

        public ZALVINIA.SearchResult SearchUsersAndGroups(string regExp)
        {
            return InvokeServiceWithRetry(() => Service.searchUsersAndGroups(regExp));
        }

        public ZALVINIA.SearchResult SearchUsersAndGroupsMatchUserAndDisplayName(string regExp)
        {
            // Same as SearchUsersMatchUserAndDisplayName except that the type array also contains
            // Group.
            ZALVINIA.principalType[] principalTypes = { ZALVINIA.principalType.User, ZALVINIA.principalType.Group };
            ZALVINIA.principalProperty[] props = { ZALVINIA.principalProperty.DISPLAY_NAME, ZALVINIA.principalProperty.NAME };

            return InvokeServiceWithRetry(() => Service.searchPrincipals(regExp, principalTypes, props, MaxNoOfReturnRowsBySearch));
        }

        public ZALVINIA.SearchResult SearchGroups(string regExp)
        {
            return InvokeServiceWithRetry(() => Service.searchGroups(regExp));
        }

        public ZALVINIA.SearchResult SearchMembers(ZALVINIA.GroupPrincipal groupPrincipal)
        {
            return InvokeServiceWithRetry(() => Service.searchMembers(groupPrincipal));
        }

        public void SetGroups(ZALVINIA.EltenoPrincipal principal, ZALVINIA.GroupPrincipal[] groups)
        {
            InvokeServiceWithRetry(() => Service.setGroups(principal, groups));
        }

        public void SetMembers(ZALVINIA.GroupPrincipal group, ZALVINIA.EltenoPrincipal[] principals)
        {
            InvokeServiceWithRetry(() => Service.setMembers(group, principals));
        }

        /// <summary>
        /// This overload names the target user and calls setPasswordForUser; the one below takes no
        /// principal, calls setPassword with the old and new password, and goes through
        /// InvokeService instead.
        /// </summary>
        public void SetPassword(ZALVINIA.UserPrincipal user, string password)
        {
            InvokeServiceWithRetry(() => Service.setPasswordForUser(user, password));
        }

        public void SetPassword(string oldPassword, string newPassword)
        {
            InvokeService(() => Service.setPassword(oldPassword, newPassword));
        }

        public void SetPrimaryGroup(ZALVINIA.EltenoPrincipal principal, ZALVINIA.GroupPrincipal group)
        {
            InvokeServiceWithRetry(() => Service.setPrimaryGroup(principal, group));
        }

        public ZALVINIA.GroupPrincipal GetPrimaryGroup(ZALVINIA.EltenoPrincipal eltenoPrincipal)
        {
            return InvokeServiceWithRetry(() => Service.getPrimaryGroup(eltenoPrincipal));
        }

        public void DiscardSearchResults(string searchId)
        {
            InvokeServiceWithRetry(() => Service.discardSearchResults(searchId));
        }

        /// <summary>
        /// Flags are combined with | and sent as a plain int; for example, UseStdf |
        /// IncludePasswordHashes is sent as 3.
        /// </summary>
        [Flags]
        internal enum ExportUsersFlags
        {
            None = 0,
            UseStdf = 1,
            IncludePasswordHashes = 2
        }

        public string ExportUsers(ExportUsersFlags flags)
        {
            return InvokeServiceWithRetry(() => Service.exportUsers((int)flags));
        }

        /// <summary>
        /// The bit values match ImportGroupsFlags one for one; IncludeMemberGroups |
        /// IncludeMemberUsers gives 6 in either enum.
        /// </summary>
        [Flags]
        internal enum ExportGroupsFlags
        {
            None = 0,
            UseStdf = 1,
            IncludeMemberGroups = 2,
            IncludeMemberUsers = 4,
            CreateMissingGroups = 8
        }

        public string ExportGroups(ExportGroupsFlags flags)
        {
            return InvokeServiceWithRetry(() => Service.exportGroups((int)flags));
        }

        /// <summary>
        /// UseStdf | CreateMissingUsers is sent as 9, and None sends 0.
        /// </summary>
        [Flags]
        internal enum ImportUsersFlags
        {
            None = 0,
            UseStdf = 1,
            IncludePasswords = 2,
            IncludeUnhashedPasswords = 4,
            CreateMissingUsers = 8
        }

        /// <summary>
        /// attachmentId is passed through as given, and the returned string is not inspected here.
        /// </summary>
        public string ImportUsers(ImportUsersFlags flags, string attachmentId)
        {
            return InvokeService(() => Service.importUsers((int)flags, attachmentId));
        }

        [Flags]
        internal enum ImportGroupsFlags
        {
            None = 0,
            UseStdf = 1,
            IncludeMemberGroups = 2,
            IncludeMemberUsers = 4,
            CreateMissingGroups = 8
        }

        public string ImportGroups(ImportGroupsFlags flags, string attachmentId)
        {
            return InvokeService(() => Service.importGroups((int)flags, attachmentId));
        }

        #endregion
    }
}
