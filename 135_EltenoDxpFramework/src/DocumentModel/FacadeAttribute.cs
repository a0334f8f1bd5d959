using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Marks a document node as a facade, they will usually not be included in document comparisons
	/// etc.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false )]
	internal sealed class FacadeAttribute : Attribute
	{
		/// <summary>
		/// Constructs a new instance of the <see cref="FacadeAttribute"/> class.
		/// </summary>
		public FacadeAttribute()
			: base()
		{
		}
	}
}
