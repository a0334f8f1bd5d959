using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Library
{
	/// <summary>
	/// Asks how name conflicts are handled when library items are copied.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CopyConflictResolutionDialog : ConflictResolutionDialog
	{
		public CopyConflictResolutionDialog()
			: base("Copy")
		{
		}
	}
}
