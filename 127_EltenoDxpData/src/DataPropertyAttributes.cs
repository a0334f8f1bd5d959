namespace Elteno.Dxp.Data
{
	using System;

	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Describes one or more of the attributes of a <see cref="DataProperty"/>.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[Flags]
	[PersistenceVersion(2, 0)]
	public enum DataPropertyAttributes
	{
		/// <summary>No attributes.</summary>
		[ApiVersion("2.0")]
		None = 0,

		/// <summary>
		/// Indicates that the property is a standard property.
		/// </summary>
		[ApiVersion("2.0")]
		IsStandard = 1,

		/// <summary>
		/// Indicates that the property is persistent.
		/// </summary>
		[ApiVersion("2.0")]
		IsPersistent = 2,

		/// <summary>
		/// Indicates that the property is visible to the user, typically in a tree-view.
		/// </summary>
		[ApiVersion("2.0")]
		IsVisible = 4,

		/// <summary>
		/// Indicates that the property value can be set.
		/// </summary>
		[ApiVersion("2.0")]
		IsEditable = 8,

		/// <summary>
		/// Indicates that the property value is a collection of other property values.
		/// </summary>
		[ApiVersion("2.0")]
		IsListValued = 16,

		/// <summary>
		/// Indicates that the property value is calculated.
		/// </summary>
		[ApiVersion("2.0")]
		IsCalculated = 32,

		/// <summary>
		/// Indicates that the property value is propagated.
		/// </summary>
		[ApiVersion("2.0")]
		IsPropagated = 64,

		/// <summary>
		/// Indicates that the property value has an inherited type.
		/// </summary>
		[ApiVersion("2.0")]
		HasInheritedType = 128,

		/// <summary>
		/// Indicates that the property value is searchable.
		/// </summary>
		[ApiVersion("2.0")]
		IsSearchable = 256
	}
}
