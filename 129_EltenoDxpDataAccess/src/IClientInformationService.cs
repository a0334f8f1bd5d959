using Elteno.Dxp.Internal;

#nullable enable

namespace Elteno.Dxp.Data.Access {
	/// <summary>
	/// Provides capability to get the client information on the client side during the execution on the Elteno Server.
	/// </summary>
	[DataAccessApi]
	public interface IClientInformationService {
		/// <summary>
		/// Returns the product caption, e.g. 'Elteno Analyst'.
		/// </summary>
		string? ProductCaption { get; }

		/// <summary>
		/// Returns the product version.
		/// </summary>
		string? ProductVersion { get; }

		/// <summary>
		/// Returns the <see cref="UserInformation"/> of the current user if it was determined when the service was created.
		/// For example, on Elteno Server it will return the current user if the adapter is executed in user context.
		/// </summary>
		/// <param name="userInformation">The <see cref="UserInformation"/> that represents the current user.</param>
		/// <returns>True if the current user's <see cref="UserInformation"/> was determined.</returns>
		bool TryGetCurrentUserInformation(out UserInformation? userInformation);
	}
}
