/*
 * Models a directory group as both a principal and a list of member principals, so groups nest
 * into trees. Principal data lives in a wrapped Principal and is exposed through pass-through
 * properties. Members are matched by Id, and the List methods Remove and Contains are hidden
 * behind obsolete-as-error stubs. Protected recursive helpers add or remove a member under each
 * matching group in a subtree, mark nodes Hidden so that only the branches holding a principal
 * stay visible, and compute an order-independent XOR checksum of all Ids.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using System.Diagnostics;

namespace Elteno.Dxp.Forms.Application.Administration
{
	[DebuggerDisplay("Group {Name}, Children {this.Count}")]
	[DoNotUseOutsideAssembly]
	internal class Group : List<IPrincipal>, IPrincipal
	{
		/// <summary>
		/// Set only by the copy constructor and the service-record constructor; the name-based
		/// constructors leave both false.
		/// </summary>
		readonly bool fixedField;
		readonly bool immutableField;
		readonly Principal principal;

		public Group(string name) : base()
		{
			this.principal = new Principal(name);
		}

		public Group(string name, string id) : base()
		{
			this.principal = new Principal(name, id);
		}

		/// <summary>
		/// Copies the principal data and both flags but not the members, so the new group starts
		/// empty.
		/// </summary>
		public Group(Group group) : base()
		{
			this.principal = new Principal(group.principal);
			this.fixedField = group.Fixed;
			this.immutableField = group.Immutable;
		}

		public Group(Elteno.Dxp.Services.ZalviniaSoapServices.GroupPrincipal group) : base()
		{
			this.principal = new Principal(group);

			this.fixedField = group.@fixed;
			this.immutableField = group.immutable;
		}

		#region overloaded List methods

		/// <summary>
		/// Hides List.Clear so that nested groups are emptied first, depth-first, before this list
		/// drops them.
		/// </summary>
		public new void Clear()
		{
			this.ClearRecurse();
			base.Clear();
		}

		private void ClearRecurse()
		{
			foreach (IPrincipal child in this.FindAll(g => g.IsGroup)) // Dynamic collection
			{
				((Group)child).Clear();
			}
		}

		/// <summary>
		/// Rejects three cases with InvalidOperationException: a member with the same Id is already
		/// present, the item already has this group somewhere below it (adding A into B while B
		/// sits inside A would form a cycle), or the item is this group itself.
		/// </summary>
		public new void Add(IPrincipal item)
		{
			if (ContainsById(item))
			{
				throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.InvariantCulture, "'{0}' is already a member of '{1}'.",
																  item.UserAndDisplayName, this.UserAndDisplayName));
			}

			if (item.ContainsBelowById(this))
			{
				throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.InvariantCulture, "'{0}' is an ascendant of '{1}'.", item.UserAndDisplayName, this.UserAndDisplayName));
			}

			if (item.EqualsById(this))
			{
				throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Group '{0}' cannot be added to itself.", this.UserAndDisplayName));
			}

			base.Add(item);
		}

		/// <summary>
		/// Marked obsolete as an error, so any call fails to compile and callers must use
		/// RemoveById.
		/// </summary>
		[Obsolete("Use the RemoveById method instead.", true)]
		public new void Remove(IPrincipal item)
		{
			int capacity = this.Capacity;
			item.GetHashCode();
		}

		/// <summary>
		/// Removes only the first member whose Id matches and returns whether one was found.
		/// </summary>
		public bool RemoveById(IPrincipal item)
		{
			foreach (IPrincipal child in this)
			{
				if (child.EqualsById(item))
				{
					return base.Remove(child);
				}
			}

			return false;
		}

		#endregion

		#region IPrincipal implementation members

		public bool Fixed => this.fixedField;

		public bool Immutable => this.immutableField;

		public string Name
		{
			get { return this.principal.Name; }
			set { this.principal.Name = value; }
		}

		public string Id
		{
			get { return this.principal.Id; }
			set { this.principal.Id = value; }
		}

		public string DomainName
		{
			get { return this.principal.DomainName; }
			set { this.principal.DomainName = value; }
		}

		public string UserFriendlyCompositeName
		{
			get { return this.principal.UserFriendlyCompositeName; }
			set { this.principal.UserFriendlyCompositeName = value; }
		}

		public string DisplayName
		{
			get { return this.principal.DisplayName; }
			set { this.principal.DisplayName = value; }
		}

		public string Email
		{
			get { return this.principal.Email; }
			set { this.principal.Email = value; }
		}

		public string UserAndDisplayName => this.UserFriendlyCompositeName;

		public bool IsGroup => true;

		public bool IsUser => false;

		public bool Hidden
		{
			get { return this.principal.Hidden; }
			set { this.principal.Hidden = value; }
		}

		[Obsolete("Use the ContainsById method instead.", true)]
		public new void Contains(IPrincipal item)
		{
			int capacity = this.Capacity;
			item.GetHashCode();
		}

		public bool ContainsById(IPrincipal principal)
		{
			foreach (IPrincipal member in this)
			{
				if (member.EqualsById(principal))
				{
					return true;
				}
			}

			return false;
		}

		public bool ContainsById(string id)
		{
			foreach (IPrincipal member in this)
			{
				if (member.EqualsById(id))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Searches depth-first: true if the principal is a direct member or lies below any member.
		/// </summary>
		public bool ContainsBelowById(IPrincipal principal)
		{
			if (this.ContainsById(principal))
			{
				return true;
			}

			foreach (IPrincipal subordinate in this)
			{
				if (subordinate.ContainsBelowById(principal))
				{
					return true;
				}
			}

			return false;
		}

		public bool EqualsById(IPrincipal other)
		{
			return this.principal.EqualsById(other);
		}

		public bool EqualsById(string id)
		{
			return this.principal.EqualsById(id);
		}

		#endregion

		#region Recursive implementation methods

		/// <summary>
		/// Adds the member to every group in this subtree whose Id matches the owner, so a group
		/// that appears in several branches gains the member in each copy. Exceptions from Add
		/// propagate.
		/// </summary>
		protected void AddPrincipalToGroup(IPrincipal addPrincipal, Group owner)
		{
			if (owner.EqualsById(this))
			{
				Add(addPrincipal);
			}

			foreach (IPrincipal child in this.FindAll(g => g.IsGroup))
			{
				((Group)child).AddPrincipalToGroup(addPrincipal, owner);
			}
		}

		protected void RemovePrincipalFromGroup(IPrincipal removePrincipal, Group owner)
		{
			if (owner.EqualsById(this))
			{
				RemoveById(removePrincipal);
			}

			foreach (IPrincipal child in this.FindAll(g => g.IsGroup)) // Dynamic collection
			{
				((Group)child).RemovePrincipalFromGroup(removePrincipal, owner);
			}
		}

		/// <summary>
		/// Example: if user U is in B, and B is in A, then A, B and U stay visible while a sibling
		/// group C without U is hidden. The node this is called on never changes its own Hidden
		/// flag.
		/// </summary>
		protected void FilterTree(IPrincipal filter)
		{
			foreach (IPrincipal child in this)
			{
				if (child.IsUser)
				{
					child.Hidden = !child.EqualsById(filter);
				}
				else
				{
					Group childGroup = child as Group;

					child.Hidden = !child.ContainsBelowById(filter);
					childGroup.FilterTree(filter);
				}
			}
		}

		/// <summary>
		/// Clears the Hidden flag throughout the subtree.
		/// </summary>
		protected void UnfilterTree()
		{
			foreach (IPrincipal child in this)
			{
				child.Hidden = false;

				if (child.IsGroup)
				{
					Group childGroup = child as Group;
					childGroup.UnfilterTree();
				}
			}
		}

		/// <summary>
		/// The XOR of each member's recursive checksum, so member order does not matter. Example:
		/// members whose Id hashes are 6 and 3 give 6^3=5 in either order.
		/// </summary>
		protected int Checksum
		{
			get
			{
				var checksum = 0;

				foreach (IPrincipal child in this)
				{
					checksum ^= CalculateChecksumRecurse(child);
				}

				return checksum;
			}
		}

		/// <summary>
		/// This principal's Id hash XORed with the checksums of everything below it.
		/// </summary>
		static int CalculateChecksumRecurse(IPrincipal current)
		{
			int checksum = current.Id.GetHashCode();

			foreach (IPrincipal principal in current)
			{
				checksum ^= CalculateChecksumRecurse(principal);
			}

			return checksum;
		}

		#endregion

		#region Utilities

		static bool IsGroupPredicate(IPrincipal item) => item.IsGroup;

		public override string ToString() => this.UserFriendlyCompositeName;

		#endregion
	}
}
