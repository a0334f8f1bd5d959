using System;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
	/// <summary>
	/// Marks a value renderer setting whose value a data column can provide: when the renderer is
	/// configured for a table column, a column property of the same name, where the column has one,
	/// replaces the setting's value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	internal sealed class DefaultValueProviderAttribute : Attribute
	{
	}
}
