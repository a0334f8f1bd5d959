using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Library
{
	/// <summary>
	/// Asks how name conflicts are handled when library items are moved.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MoveConflictResolutionDialog : ConflictResolutionDialog
	{
		public MoveConflictResolutionDialog()
			: base("Move")
		{
		}
	}
}
