namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Who a member of the API is meant for; see <see cref="ApiVisibilityAttribute"/>.
	/// </summary>
	internal enum ApiVisibility
	{
		/// <summary>
		/// The member is part of the public API.
		/// </summary>
		Public,

		/// <summary>
		/// The member is for internal use only.
		/// </summary>
		Internal
	}
}
