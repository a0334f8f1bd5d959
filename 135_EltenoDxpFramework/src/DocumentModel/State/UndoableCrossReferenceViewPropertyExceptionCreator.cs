/*
 * Builds, without throwing, the InvalidOperationException objects for operations that a cross
 * reference view property's node state does not allow. Each message embeds the state passed in, so
 * the exception shows which state the node was in.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal static class UndoableCrossReferenceViewPropertyExceptionCreator
	{
		/// <summary>
		/// Returns the exception rather than throwing it; callers write throw with the result.
		/// </summary>
		public static System.InvalidOperationException AttemptToGetValue(InternalNodeState internalNodeState)
		{
			return ExceptionHelper.InvalidOperation("Attempt to get the value from an undoable cross reference view property in state '{0}'.", internalNodeState);
		}

		public static System.InvalidOperationException AttemptToSetValue(InternalNodeState internalNodeState)
		{
			return ExceptionHelper.InvalidOperation("Attempt to set the value from an undoable cross reference view property in state '{0}'.", internalNodeState);
		}

		/// <summary>
		/// The two backwards pointer builders serve the add and remove paths in the same way as the
		/// getter and setter builders.
		/// </summary>
		public static System.InvalidOperationException AttemptToAddBackwardsPointers(InternalNodeState internalNodeState)
		{
			return ExceptionHelper.InvalidOperation("Attempt to add backwards pointers for an undoable cross reference view property in state '{0}'.", internalNodeState);
		}

		public static System.InvalidOperationException AttemptToRemoveBackwardsPointers(InternalNodeState internalNodeState)
		{
			return ExceptionHelper.InvalidOperation("Attempt to add remove pointers for an undoable cross reference view property in state '{0}'.", internalNodeState);
		}
	}
}
