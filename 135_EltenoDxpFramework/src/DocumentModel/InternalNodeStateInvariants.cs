/*
 * Defines named sets of InternalNodeState flags, each built by combining flag values with bitwise
 * OR, so a state can be tested against a whole set at once.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssembly]
	static class InternalNodeStateInvariants
	{
		/// <summary>
		/// Detached, Snapshot, Frozen and RuntimeAttached are outside this set.
		/// </summary>
		internal static readonly InternalNodeState MayBeModified = InternalNodeState.New | InternalNodeState.Configuring | InternalNodeState.Attached |
			InternalNodeState.Reconfiguring | InternalNodeState.ConfiguringForRuntimeAttach | InternalNodeState.Shared;

		/// <summary>
		/// Groups the three configuring variants.
		/// </summary>
		internal static readonly InternalNodeState IsConfiguring = InternalNodeState.Configuring | InternalNodeState.Reconfiguring |
			InternalNodeState.ConfiguringForRuntimeAttach;
	}

	#region InternalNodeStateInvariantsCANDIDATES
	/// <summary>
	/// Further masks grouped in their own class, each combining the states in which a given
	/// behaviour applies.
	/// </summary>
	[DoNotUseOutsideAssembly]
	static class InternalNodeStateInvariantsCANDIDATES
	{
		/// <summary>
		/// Reconfiguring changes are logged, but only Attached is in the set for logged property
		/// changes below.
		/// </summary>
		internal static readonly InternalNodeState ShallModificationsBeLogged = InternalNodeState.Attached | InternalNodeState.Reconfiguring;
		internal static readonly InternalNodeState ShallModificationsLogPropertyChanged = InternalNodeState.Attached;
		internal static readonly InternalNodeState ShallModificationsInvalidateRuntimeProperties = InternalNodeState.Configuring |
			InternalNodeState.Attached | InternalNodeState.Reconfiguring | InternalNodeState.ConfiguringForRuntimeAttach;

		/// <summary>
		/// RuntimeAttached generates events here but is absent from
		/// ShallModificationsInvalidateRuntimeProperties.
		/// </summary>
		internal static readonly InternalNodeState ShallRuntimePropertyInvalidationGenerateEvents = InternalNodeState.Attached | InternalNodeState.RuntimeAttached;
		internal static readonly InternalNodeState ShallRuntimePropertyInvalidationInvalidateRuntimeProperties = InternalNodeState.Configuring |
			InternalNodeState.Attached | InternalNodeState.RuntimeAttached | InternalNodeState.Reconfiguring | InternalNodeState.ConfiguringForRuntimeAttach;

		internal static readonly InternalNodeState ShallEventsForLoggedPropertyChangedBeRaised = InternalNodeState.Attached;

		internal static readonly InternalNodeState ShallHaveSnapshotMultiplexor = InternalNodeState.Configuring | InternalNodeState.Attached |
			InternalNodeState.Reconfiguring | InternalNodeState.Snapshot;

		/// <summary>
		/// Static field initializers run in textual order, so ShallHaveSnapshotMultiplexor is
		/// already set when this line reads it. Moving this line above it would read the default
		/// value, which has no flags set.
		/// </summary>
		internal static readonly InternalNodeState CanAccessCommandHistory = ShallHaveSnapshotMultiplexor;

		internal static readonly InternalNodeState MayDeserializePersistedProperties = InternalNodeState.New | InternalNodeState.Detached;
		internal static readonly InternalNodeState MayInitializePersistedProperties = InternalNodeState.New;
		internal static readonly InternalNodeState MayInitializeNotPersistedProperties = InternalNodeState.New | InternalNodeState.Snapshot | InternalNodeState.Detached;
		/// <summary>
		/// New, Detached, Snapshot and RuntimeAttached are outside this set.
		/// </summary>
		internal static readonly InternalNodeState HasSetupBackwardsReference = InternalNodeState.Configuring | InternalNodeState.Attached | // Configuring: set during configure
			InternalNodeState.Frozen | InternalNodeState.Reconfiguring | InternalNodeState.ConfiguringForRuntimeAttach;
	}
	#endregion
}
