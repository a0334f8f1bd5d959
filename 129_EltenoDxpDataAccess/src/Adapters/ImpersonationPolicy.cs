using System;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Decides under which Windows identity the calls to a data adapter run.
	/// </summary>
	internal abstract class ImpersonationPolicy : IDisposable
	{
		/// <summary>
		/// Runs <paramref name="action"/> under the identity of this policy.
		/// </summary>
		public abstract void RunImpersonated(Action action);

		/// <summary>
		/// Runs <paramref name="function"/> under the identity of this policy and returns its result.
		/// </summary>
		public T RunImpersonated<T>(Func<T> function)
		{
			T result = default(T);
			RunImpersonated(() => { result = function(); });
			return result;
		}

		/// <summary>
		/// Releases what the policy holds, such as the identity it impersonates.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases what the policy holds; derived classes release their own resources and then call the base.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
