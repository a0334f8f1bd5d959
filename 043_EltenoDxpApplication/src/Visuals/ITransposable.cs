using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// An object implementing this interface can be transposed.
	/// That is, its X and Y axes are changed.
	/// </summary>
	interface ITransposable
	{
		/// <summary>
		/// True when X and Y are swapped; GetOrientationTrigger gives the trigger to watch for
		/// changes.
		/// </summary>
		internal bool IsTransposed { get; }
		internal Trigger GetOrientationTrigger();
	}
}
