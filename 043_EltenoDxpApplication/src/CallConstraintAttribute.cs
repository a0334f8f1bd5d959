using System;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Marks an API member with the constraints on when it may be called.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false)]
	internal sealed class CallConstraintAttribute : Attribute
	{
		/// <summary>
		/// Gets or sets whether the member may be called when the document is not in editing mode.
		/// </summary>
		public bool AllowedAtRuntime { get; set; }
	}
}
