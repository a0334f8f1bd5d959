using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// Cause passed to invalidation targets. Keep the numbers stable.
	/// </summary>
	[DoNotUseOutsideAssembly]
	enum InvalidationReason
	{
		/// <summary>
		/// A plain edit in live, as opposed to undo, redo or rollback.
		/// </summary>
		ModificationOfLive = 0,
		ModificationOfLiveDueToUndoRedoOrRollback = 1,
		ModificationOfConfiguringForRuntimeAttach = 2,

		/// <summary>
		/// An edit of a node that is being configured to be detached.
		/// </summary>
		ModificationOfConfiguringForDetach = 3,

		/// <summary>
		/// A document property that an invariant keeper depends on changed: a plain edit in live.
		/// </summary>
		OutOfBandPropertyChanged = ModificationOfLive,

		/// <summary>
		/// The first event after a runtime property value is set up.
		/// </summary>
		InitialEvent = 5,

		/// <summary>
		/// A query asked for the value.
		/// </summary>
		Query = 6,

		/// <summary>
		/// A change made by the user; a user's change is a plain edit in live.
		/// </summary>
		User = ModificationOfLive,
	}
}
