using System;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms;

namespace Elteno.Dxp.Forms.Portfolio.Controls
{
	/// <summary>
	/// A single shot timer provider. Please dispose after use even if the timer has fired.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface ITimerProvider : IDisposable
	{
		/// <summary>
		/// Context assigned in the start method
		/// </summary>
		object Context { get; }

		/// <summary>
		/// Starts the timer
		/// </summary>
		/// <param name="milliseconds">The interval in milliseconds before the timer fires</param>
		/// <param name="executor">The executor to call when the timer fires</param>
		/// <param name="context">A context provided by the user</param>
		void Start(int milliseconds, Executor executor, object context);
	}
}
