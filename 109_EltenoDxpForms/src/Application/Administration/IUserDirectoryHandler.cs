using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// Gives access to the users and groups of the directory.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IUserDirectoryHandler
	{
		Root GetMemberList(Group group);

		bool IsEveryoneGroup(Group group);

		string EveryoneGroupId { get; }

		int MaxPrincipalNameLength { get; }

		/// <summary>
		/// A search returns a handle; fetch its pages with GetSearchResult and release it with
		/// DiscardSearchResults.
		/// </summary>
		PrincipalSearchResult SearchPrincipals(PrincipalType principalType, string searchExpression);

		/// <summary>
		/// Returns one page of a search, as itemsPerPage items starting at page pageIndex.
		/// </summary>
		Root GetSearchResult(string searchId, int pageIndex, int itemsPerPage);

		void DiscardSearchResults(PrincipalSearchResult search);
	}
}
