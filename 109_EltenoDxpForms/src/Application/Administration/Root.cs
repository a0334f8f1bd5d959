using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// The unnamed top of a principal tree or list (search results, group trees, member and owner
	/// lists). It is a group without identity whose tree operations can be called from outside.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class Root : Group
	{
		/// <summary>
		/// Creates an empty root.
		/// </summary>
		public Root() : base(string.Empty)
		{
		}

		/// <summary>
		/// Adds the principal to every occurrence of the owner group in the tree.
		/// </summary>
		public new void AddPrincipalToGroup(IPrincipal addPrincipal, Group owner) => base.AddPrincipalToGroup(addPrincipal, owner);

		/// <summary>
		/// Removes the principal from every occurrence of the owner group in the tree.
		/// </summary>
		public new void RemovePrincipalFromGroup(IPrincipal removePrincipal, Group owner) => base.RemovePrincipalFromGroup(removePrincipal, owner);

		/// <summary>
		/// Hides everything but the filter principal and the groups above it.
		/// </summary>
		public new void FilterTree(IPrincipal filter) => base.FilterTree(filter);

		/// <summary>
		/// Order-independent checksum of the ids in the tree, to tell whether it was changed.
		/// </summary>
		public new int Checksum => base.Checksum;
	}
}
