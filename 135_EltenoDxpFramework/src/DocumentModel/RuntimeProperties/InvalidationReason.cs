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
	}
}
