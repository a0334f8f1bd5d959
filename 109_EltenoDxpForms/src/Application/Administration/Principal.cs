using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// Identity and display data shared by User and Group. Principals are compared by Id.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class Principal
	{
		/// <summary>
		/// Creates a principal with a name and no id.
		/// </summary>
		public Principal(string name)
		{
			Name = name ?? throw new ArgumentNullException(nameof(name));
		}

		/// <summary>
		/// Creates a principal with a name and the id it has in the user directory.
		/// </summary>
		public Principal(string name, string id) : this(name)
		{
			Id = id;
		}

		/// <summary>
		/// Copies the identity and display data of another principal.
		/// </summary>
		public Principal(Principal other)
		{
			Name = other.Name;
			Id = other.Id;
			DomainName = other.DomainName;
			UserFriendlyCompositeName = other.UserFriendlyCompositeName;
			DisplayName = other.DisplayName;
			Email = other.Email;
			Hidden = other.Hidden;
		}

		/// <summary>
		/// Takes the identity and display data of a principal of the user directory service.
		/// </summary>
		public Principal(EltenoPrincipal principal)
		{
			Name = principal.name;
			Id = principal.guid;
			DomainName = principal.domainName;
			UserFriendlyCompositeName = principal.compositeName;
			DisplayName = principal.displayName;
			Email = principal.email;
		}

		public string Name { get; set; }

		public string Id { get; set; }

		public string DomainName { get; set; }

		public string UserFriendlyCompositeName { get; set; }

		public string DisplayName { get; set; }

		public string Email { get; set; }

		public bool Hidden { get; set; }

		/// <summary>
		/// Whether the other principal has the same id.
		/// </summary>
		public bool EqualsById(IPrincipal other) => other != null && EqualsById(other.Id);

		/// <summary>
		/// Whether this principal has the given id.
		/// </summary>
		public bool EqualsById(string id) => id != null && string.Equals(Id, id, StringComparison.Ordinal);

		/// <summary>
		/// A principal by itself has no members: the enumeration is empty.
		/// </summary>
		public IEnumerator<IPrincipal> GetEnumerator() => Enumerable.Empty<IPrincipal>().GetEnumerator();
	}
}
