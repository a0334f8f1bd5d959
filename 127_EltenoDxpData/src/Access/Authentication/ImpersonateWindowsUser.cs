/*
 * Runs data access under an impersonated Windows account given by a username and password. The
 * pair comes either from the connection's stored credentials or from a prompt, whose result is
 * cached in the credentials service under one static key. GetCredentialsInfoCore takes whichever
 * pair is available. It then builds or reuses an impersonation policy cached under a hash of that
 * pair, so connections using the same account share one policy. A prompt is requested only when
 * neither stored nor cached integrated credentials exist.
 */
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Elteno.Dxp.Data.Access.Authentication
{
	/// <summary>
	/// Handles integrated security by impersonating a Windows user account.
	/// </summary>
	internal sealed class ImpersonateWindowsUser : AuthenticationHandlerBase
	{
		/// <summary>
		/// One static object is the key for every instance, so a pair entered at any prompt is
		/// visible to all handlers of this type that use the same credentials service.
		/// </summary>
		private static readonly object CacheKeyForIntegratedSecurity = new object();

		private readonly CredentialsService credentialsService;
		private readonly BasicAdapterCredentials storedCredentials;

		public ImpersonateWindowsUser(CredentialsService credentialsService, AdapterCredentials storedCredentials)
		{
			Logger.DebugFormat("Using Windows authentication by impersonating (with stored credentials: {0}).", storedCredentials != null);
			this.credentialsService = credentialsService;
			// Token credentials are rejected at construction because impersonation needs a
			// username and password; basic credentials pass through unchanged and null stays null.
			this.storedCredentials = storedCredentials?.Handle(
				x => x,
				_ => throw new System.InvalidOperationException("Cannot impersonate a Windows user using token authentication."));
		}

		public override CredentialsOrigin CredentialsOrigin => storedCredentials != null ? CredentialsOrigin.System : CredentialsOrigin.User;

		public override Either<NeedsToPromptResult, DataAdapterError> NeedsToPromptForCredentials(CancellationToken cancellationToken)
		{
			if (storedCredentials != null)
			{
				return Either<NeedsToPromptResult, DataAdapterError>.CreateLeft(new NeedsToPromptResult(needsToPrompt: false));
			}
			// With nothing stored, a prompt is needed only until the shared key holds a pair, as
			// happens after HandleCredentialsPromptResult has run once.
			return Either<NeedsToPromptResult, DataAdapterError>.CreateLeft(new NeedsToPromptResult(needsToPrompt: !credentialsService.HasCredentials(CacheKeyForIntegratedSecurity)));
		}

		public override AdapterCredentials HandleCredentialsPromptResult(AdapterCredentials credentials)
		{
			// The prompted pair is written to the shared cache instead of being returned, which is
			// why GetCredentialsInfoCore expects no transient credentials.
			credentials.Handle(
				x => StoreIntegratedCredentialsInCache(credentialsService, x.Username, x.Password),
				_ => throw new System.InvalidOperationException("Not supported for token authentication."));

			return null;
		}

		protected override DataAdapterError GetCredentialsInfoCore(AdapterCredentials transientCredentials, CancellationToken cancellationToken, out CredentialsInfo credentialsInfo)
		{
			Robustness.Validate(transientCredentials == null, "Integrated security credentials should be stored in the credentials service.");

			credentialsInfo = null;
			BasicAdapterCredentials basicCredentials = storedCredentials;
			// Stored credentials take precedence; the cache is consulted only when none were
			// configured.
			if (basicCredentials == null
				&& !credentialsService.TryGetCredentials(CacheKeyForIntegratedSecurity, out basicCredentials))
			{
				Logger.Debug("No stored credentials and there are no integrated security credentials stored in the cache.");
				return new DataAdapterCredentialsNotAvailableError();
			}

			DataAdapterError error;
			ImpersonationPolicy policy;
			error = TryCreateWindowsUserImpersonationPolicy(credentialsService, basicCredentials.Username, basicCredentials.Password, out policy);
			if (error != null)
			{
				return error;
			}

			// The account lives in the policy; the credentials argument is null and the cache key
			// is the username alone.
			credentialsInfo = new CredentialsInfo(policy, null, CredentialsCacheKey.Integrated(basicCredentials.Username));
			return null;
		}

		private static void StoreIntegratedCredentialsInCache(CredentialsService credentialsService, string username, string password)
		{
			credentialsService.SetCredentials(CacheKeyForIntegratedSecurity, new BasicAdapterCredentials(username, password));
		}

		private static DataAdapterError TryCreateWindowsUserImpersonationPolicy(CredentialsService credentialsService, string username, string password, out ImpersonationPolicy policy)
		{
			string cacheKey;
			using (HashAlgorithm hashAlgorithm = Cryptography.CreateHashAlgorithmProvider(Cryptography.HashAlgorithmType.SHA256))
			{
				// A single zero byte separates the two parts, so username "ab" with password "c"
				// and username "a" with password "bc" produce different hashes.
				byte[] rawKeyData = Encoding.UTF8.GetBytes(username).Concat(new byte[1]).Concat(Encoding.UTF8.GetBytes(password)).ToArray();
				// Equal username and password pairs map to one entry, and the key string holds
				// only the hash rather than the password text.
				cacheKey = "WindowsUserImpersonationPolicy:" + Convert.ToBase64String(hashAlgorithm.ComputeHash(rawKeyData));
			}

			WindowsUserImpersonationPolicy tempPolicy;
			// A cached policy is reused. Otherwise one is created and cached, and on a creation
			// error that error is returned with policy null and nothing cached.
			if (!credentialsService.TryGetCredentials(cacheKey, out tempPolicy))
			{
				DataAdapterError error = WindowsUserImpersonationPolicy.TryCreate(username, password, out tempPolicy);
				if (error != null)
				{
					policy = null;
					return error;
				}

				credentialsService.SetCredentials(cacheKey, tempPolicy);
			}

			// On Windows the cached instance is wrapped in a new policy. On other platforms
			// success is still returned, but with a null policy, so CredentialsInfo receives none.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				policy = new WindowsUserImpersonationPolicy(tempPolicy);
			}
			else
			{
				policy = null;
			}

			return null;
		}
	}
}
