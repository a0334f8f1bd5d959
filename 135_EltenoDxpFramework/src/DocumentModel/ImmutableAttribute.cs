namespace Elteno.Dxp.Framework.DocumentModel
{
	using System;

	/// <summary>
	/// Enables marking a struct or class as immutable so that it can be used in a document
	/// it must be a valid <see cref="IDocumentNode"/>, which mainly means that all fields
	/// must be readonly
	/// </summary>
	[AttributeUsage( AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false )]
	[Elteno.Dxp.Internal.ApiVersion( "2.0" )]
	public sealed class ImmutableAttribute : Attribute
	{
		/// <summary>
		/// Constructs a new instance of the <see cref="ImmutableAttribute"/> class.
		/// </summary>
		[Elteno.Dxp.Internal.ApiVersion( "2.0" )]
		public ImmutableAttribute()
			: base()
		{
		}
	}
}
