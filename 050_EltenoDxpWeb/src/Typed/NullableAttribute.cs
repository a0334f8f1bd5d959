/*
 * Marks a method or parameter as nullable; a missing nullable argument becomes null.
 */
using System;

namespace Elteno.Dxp.Web.Typed
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	sealed class NullableAttribute : Attribute
	{
	}
}
