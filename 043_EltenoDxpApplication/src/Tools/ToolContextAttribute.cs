namespace Elteno.Dxp.Application.Tools {
	using System;

	using Elteno.Dxp.Internal;

	/// <summary>
	/// Together with a <see cref="Tool{TContext}"/>, tool context attribute defines a tool that can be executed in a specific context.
	/// </summary>
	[ApiVersion("3.0.0")]
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ToolContextAttribute : Attribute {
		/// <summary>
		/// Initializes a new instance of the <see cref="ToolContextAttribute"/> class.
		/// </summary>
		[ApiVersion("3.0.0")]
		public ToolContextAttribute() {
		}
	}
}
