/*
 * Bundles an impersonation policy, optional adapter credentials and the cache key that identifies
 * them. It owns the policy, so disposing this object disposes the policy.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
	internal sealed class CredentialsInfo : System.IDisposable
	{
		//
		// Initialize members.
		//

		private DisposeTracker disposeTracker;

		//
		// Construction.
		//

		/// <param name="impersonationPolicy">The impersonation policy.</param>
		/// <param name="credentials">The credentials.</param>
		/// <param name="credentialsCacheKey">The credentials cache key.</param>
		public CredentialsInfo(
			ImpersonationPolicy impersonationPolicy,
			AdapterCredentials credentials,
			CredentialsCacheKey credentialsCacheKey)
		{
			// Credentials may be null, which the authentication method lookup treats as their
			// absence, but the policy and the cache key are required.
			Robustness.ValidateArgumentNotNull("impersonationPolicy", impersonationPolicy);
			Robustness.ValidateArgumentNotNull("credentialsCacheKey", credentialsCacheKey);

			this.ImpersonationPolicy = impersonationPolicy;
			this.Credentials = credentials;
			this.CacheKeyCredentials = credentialsCacheKey;

			this.disposeTracker = DisposeTrackerLog<CredentialsInfo>.CreateDisposeTracker();
		}

		//
		// Public properties.
		//

		public ImpersonationPolicy ImpersonationPolicy { get; }

		public AdapterCredentials Credentials { get; }

		public CredentialsCacheKey CacheKeyCredentials { get; }

		//
		// Public methods.
		//

		public DataAdapterAuthenticationMethod CompatibilityGetAuthenticationMethod(DataAdapter adapter)
		{
			// Passes only whether credentials are present; the adapter derives the method from
			// that flag.
			return adapter.CompatibilityGetAuthenticationMethod(this.Credentials != null);
		}

		public void Dispose()
		{
			// Stops the dispose tracker before releasing the owned policy.
			DisposeTracker.DisposeAndClear(ref this.disposeTracker);

			this.ImpersonationPolicy.Dispose();
		}
	}
}
