using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.ScriptTrust
{
	/// <summary>
	/// Managed script (i.e. custom expression, responsibility and condition) 
	/// interface. Holds information about a script.
	/// </summary>
	internal interface IManagedScript
	{
		/// <summary>
		/// Returns the display name of the managed code configuration object.
		/// </summary>
		/// <returns>The display name.</returns>
		string DisplayName { get; }

		/// <summary>
		/// Returns the description of the managed code configuration, if 
		/// specified.
		/// </summary>
		/// <returns>The description.</returns>
		string Description { get; }

		/// <summary>
		/// Returns the managed code.
		/// </summary>
		/// <returns>The managed code.</returns>
		string ScriptCode { get; }

		/// <summary>
		/// Returns the type identifier for the managed code configuration. This 
		/// identifier is used by the script execution service provider.
		/// </summary>
		/// <returns>The type of the service that will execute the script.</returns>
		TypeIdentifier ServiceType { get; }

		/// <summary>
		/// Returns the approval verdict from the server, if the script has been reviewed.
		/// </summary>
		ScriptTrustApproval TrustApproval { get; }

		/// <summary>
		/// Gets an identity object identifying this specific script. Approval of a modified script 
		/// must be reset, without revoking previous approvals.
		/// </summary>
		IApprovedScriptTrustIdentity Identity { get; }
		
		/// <summary>
		/// Approves the current script as trusted (add to temporary list in-memory only)
		/// </summary>
		void AddAdditionalApprovalForCurrentUser();

		/// <summary>
		/// Removes the script from the list of approvals, effectively forcing the user to explicitly trust the script again.
		/// </summary>
		void RemoveAdditionalApprovalForCurrentUser();

		/// <summary>
		/// Get a list of locations where this script occurs
		/// </summary>
		/// <returns>All locations</returns>
		IEnumerable<DocumentNode> GetLocations();
	}
}
