using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Determode for synchronizing a preferences container.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum SynchronizationExtent
	{
		/// <summary>
		/// The container is to be "fully" synchronized, meaning that any
		/// other containers in between the two parties are replaced. This is
		/// mainly used for sending the full container. Using this or partial
		/// in synch sent from the server gives the same client behaviour.
		/// </summary>
		Full,

		/// <summary>
		/// The container is a partial synch of the container, meaning that
		/// other parent containers sent on the container before/after are merged.
		/// </summary>
		Partial,
	}
}
