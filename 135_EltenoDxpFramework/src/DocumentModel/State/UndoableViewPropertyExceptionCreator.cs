/*
 * Creates the InvalidOperationException objects for a get or set of an undoable view property that
 * its node state does not allow. Callers throw the result, and the message includes the state
 * passed in.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal static class UndoableViewPropertyExceptionCreator
	{
		public static System.InvalidOperationException AttemptToGetValue(InternalNodeState internalNodeState)
		{
			return ExceptionHelper.InvalidOperation("Attempt to get the value from an undoable view property in state '{0}'.", internalNodeState);
		}

		public static System.InvalidOperationException AttemptToSetValue(InternalNodeState internalNodeState)
		{
			return ExceptionHelper.InvalidOperation("Attempt to set the value from an undoable view property in state '{0}'.", internalNodeState);
		}
	}
}
