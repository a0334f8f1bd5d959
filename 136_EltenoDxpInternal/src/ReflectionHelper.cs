using System;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Helpers for code that is reached through reflection only.
	/// </summary>
	internal static class ReflectionHelper
	{
		/// <summary>
		/// Marks a type or member that is created or called through reflection (for example a
		/// constructor used when a document is loaded), so that it is kept even though no code
		/// refers to it directly.
		/// </summary>
		[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, Inherited = false)]
		internal sealed class RequiredAttribute : Attribute
		{
		}
	}
}
