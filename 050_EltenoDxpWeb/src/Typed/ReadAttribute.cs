/*
 * Marks a method to be exposed as a Read service method.
 */
using System;

namespace Elteno.Dxp.Web.Typed
{
	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class ReadAttribute : Attribute
	{
	}
}
