/*
 * Declares a user or group principal that can also be enumerated over its member principals, and
 * that compares identity by id through dedicated methods rather than by name or reference.
 */
using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// A user or a group, with its members.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IPrincipal : IEnumerable<IPrincipal>
	{
		string Name { get; set; }

		string Id { get; set; }

		string DomainName { get; set; }

		string UserFriendlyCompositeName { get; set; }

		string DisplayName { get; set; }

		string Email { get; set; }

		string UserAndDisplayName { get; }

		/// <summary>
		/// Read-only, unlike the name fields above; the interface itself does not tie IsGroup and
		/// IsUser to each other.
		/// </summary>
		bool IsGroup { get; }

		bool IsUser { get; }

		bool Hidden { get; set; }

		bool EqualsById(IPrincipal other);

		bool EqualsById(string id);

		bool ContainsById(IPrincipal item);

		bool ContainsBelowById(IPrincipal item);
	}
}
