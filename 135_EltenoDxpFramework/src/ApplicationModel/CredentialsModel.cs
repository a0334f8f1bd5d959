/*
 * Ties a credentials key to a CredentialsService and forwards every credentials operation to that
 * service under the key. The service is assigned through the internal setter after construction.
 * It must be set before any of the internal methods run, because they dereference it directly. The
 * sealed generic subclass adds only a factory, so models are created through Create.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Base class for credentials
	/// </summary>
	[ApiVersion("2.2.0")]
	public abstract class CredentialsModel
	{
		private readonly object key;
		private CredentialsService credentialsService;

		[DoNotUseOutsideAssembly]
		internal CredentialsModel(object key)
		{
			this.key = key;
		}

		/// <summary>
		/// Key for the credentials model
		/// </summary>
		public object Key
		{
			[ApiVersion("2.2.0")]
			get { return key; }
		}

		/// <summary>
		/// Credentials service
		/// </summary>
		public CredentialsService CredentialsService
		{
			[ApiVersion("2.2.0")]
			get { return credentialsService; }
			// Settable only inside the assembly; it is null until it has been assigned.
			internal set { credentialsService = value; }
		}

		internal bool TryGetCredentials<TCredentials>(out TCredentials credentials) where TCredentials : class
		{
			return credentialsService.TryGetCredentials(key, out credentials);
		}

		internal void SetCredentials<TCredentials>(TCredentials credentials) where TCredentials : class
		{
			credentialsService.SetCredentials(key, credentials);
		}

		internal bool HasCredentials()
		{
			return credentialsService.HasCredentials(key);
		}

		internal void RemoveCredentials()
		{
			credentialsService.RemoveCredentials(key);
		}
	}

	/// <summary>
	/// Model for prompting for credentials
	/// </summary>
	/// <typeparam name="T">type of credentials</typeparam>
	[ApiVersion("2.2.0")]
	public sealed class CredentialsModel<T> : CredentialsModel
	{
		private CredentialsModel(object key) : base(key)
		{
		}

		/// <summary>
		/// Create credentials model 
		/// </summary>
		/// <param name="key">key in the credentials service</param>
		[ApiVersion("2.2.0")]
		public static CredentialsModel<T> Create(object key)
		{
			return new CredentialsModel<T>(key);
		}
	}
}
