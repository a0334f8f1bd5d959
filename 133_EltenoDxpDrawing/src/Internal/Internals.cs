using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Internal
{
	/// <summary>
	/// Reaches the backend object behind a wrapper. The three-argument form casts the wrapper's
	/// implementation to the backend class and returns what that class wraps.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class Internals
	{
		public static TImpl Get<TImpl>(this IImplOwner<TImpl> owner)
		{
			return owner.Impl;
		}

		/// <summary>
		/// An implementation of another class than TConcrete fails at the cast, so objects of
		/// another backend are never handed on.
		/// </summary>
		public static TResult Get<TImpl, TConcrete, TResult>(this IImplOwner<TImpl> owner)
			where TConcrete : IImplOwner<TResult>
		{
			return ((TConcrete)(object)owner.Impl).Impl;
		}
	}
}
