using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// A transformer that leaves values unchanged.
	/// </summary>
	[DoNotUseOutsideAssembly, Serializable]
	internal class IdentityTransformer : Transformer
	{
		/// <summary>
		/// The only instance of the IdentityTransformer.
		/// </summary>
		internal static readonly IdentityTransformer SingletonInstance = new IdentityTransformer();

		/// <summary>
		/// The constructor is private, so SingletonInstance is the only instance.
		/// </summary>
		private IdentityTransformer()
		{
		}

		/// <inheritdoc/>
		public double Transform(double x)
		{
			return x;
		}

		/// <inheritdoc/>
		public double InverseTransform(double x)
		{
			return x;
		}
	}
}
