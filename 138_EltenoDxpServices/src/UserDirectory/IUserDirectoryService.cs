namespace Elteno.Dxp.Services.UserDirectory
{
	using Elteno.Dxp.Services.ZalviniaSoapServices;

	/// <summary>
	/// Contract only: every member here is a declaration, so rules about nulls, duplicates or
	/// failures belong to each implementing class and are not fixed by this interface.
	/// </summary>
	interface IUserDirectoryService
	{
		void AddMembers(GroupPrincipal group, EltenoPrincipal[] principals);

		GroupPrincipal CreateGroup(string name);

		GroupPrincipal CreateSubGroup(GroupPrincipal parentGroup, string name);

		UserPrincipal CreateUser(string name, string password);

		GroupPrincipal GetGroup(string name);

		/// <summary>
		/// The parameter is named as a regular expression, the same as GetUsers, SearchUsers and
		/// SearchGroups.
		/// </summary>
		GroupPrincipal[] GetGroups(string regExp);

		GroupPrincipal GetAdministratorGroup();

		GroupHierarchy[] GetGroupHierarchy();

		EltenoPrincipal[] GetMembers(GroupPrincipal group);

		GroupPrincipal[] GetParentGroups(EltenoPrincipal principal);

		/// <summary>
		/// Unlike GetParentGroups, this one is named as also returning groups reached through
		/// nested parents.
		/// </summary>
		GroupPrincipal[] GetParentGroupsRecursive(EltenoPrincipal principal);

		/// <summary>
		/// Returns principal for specified principal guid. *Note* This method no longer throws exception for unmatched principal, null is returned instead.
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		EltenoPrincipal GetPrincipal(string guid);

		/// <summary>
		/// Lists all principals (both users and groups) in the specified page.
		/// </summary>
		/// <param name="searchId"></param>
		/// <param name="pageNumber"></param>
		/// <param name="pageSize"></param>
		/// <returns>The principals in the specified page.</returns>
		EltenoPrincipal[] GetSearchResults(string searchId, int pageNumber, int pageSize);

		UserPrincipal GetUser(string name);

		UserPrincipal[] GetUsers(string regExp);

		bool IsAdministrator();

		bool IsGroupModificationSupported();

		bool IsUserModificationSupported();

		void RemovePrincipal(EltenoPrincipal principal);

		void RenamePrincipal(EltenoPrincipal principal, string name);

		/// <summary>
		/// Returns all users matching the specified filter in alphabetical order.
		/// </summary>
		/// <param name="regExp"></param>
		/// <returns>A search result of users sorted by their name.</returns>
		SearchResult SearchUsers(string regExp);

		/// <summary>
		/// Returns all groups matching the specified filter in alphabetical order.
		/// </summary>
		/// <param name="regExp"></param>
		/// <returns>A search result of groups sorted by their name.</returns>
		SearchResult SearchGroups(string regExp);

		/// <summary>
		/// Named Set rather than Add, so the groups passed read as the full membership to apply, in
		/// contrast to AddMembers.
		/// </summary>
		void SetGroups(EltenoPrincipal principal, GroupPrincipal[] groups);

		void SetMembers(GroupPrincipal group, EltenoPrincipal[] principals);

		void SetPassword(UserPrincipal user, string password);

		/// <summary>
		/// This overload names no user, unlike SetPassword(UserPrincipal, string), and asks for the
		/// old password alongside the new one.
		/// </summary>
		void SetPassword(string oldPassword, string newPassword);
	}
}
