using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Credentials retrieved from an <see cref="AdapterCredentialsProfileProvider"/>.
	/// </summary>
	internal sealed class AdapterProfileCredentials
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(AdapterProfileCredentials));

		private readonly string profileName;
		private readonly AdapterCredentialsWhitelist whitelist;
		private readonly AdapterCredentials credentials;

		/// <summary>
		/// Initializes a new instance of the <see cref="AdapterProfileCredentials"/> class using the provided profile name and
		/// username/password pair.
		/// </summary>
		/// <param name="profileName">The profile name.</param>
		/// <param name="whitelist">The list of data sources allowed to use the credentials profile.</param>
		/// <param name="credentials">The username/password pair.</param>
		public AdapterProfileCredentials(string profileName, AdapterCredentialsWhitelist whitelist, BasicAdapterCredentials credentials)
		{
			this.profileName = profileName;
			this.whitelist = whitelist;
			this.credentials = credentials;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AdapterProfileCredentials"/> class using the provided profile name and
		/// token.
		/// </summary>
		/// <param name="whitelist">The list of data sources allowed to use the credentials profile.</param>
		/// <param name="token">The token.</param>
		public AdapterProfileCredentials(AdapterCredentialsWhitelist whitelist, AdapterToken token)
		{
			Robustness.ValidateArgumentNotNull(nameof(token), token);

			// Only a token with a profile key is accepted; a protocol, issuer, scope and resource
			// key throws.
			profileName = token.Key.Handle(
				name => name,
				(_, _, _, _) => throw new InvalidOperationException("Expected a profile token."));
			this.whitelist = whitelist;
			credentials = token;
		}

		/// <summary>
		/// Returns false with null credentials when the whitelist rejects the context or a stored
		/// token cannot be parsed.
		/// </summary>
		public bool TryGetCredentials(AdapterCredentialsContext context, out AdapterCredentials credentials)
		{
			if (!IsAllowed(context))
			{
				Logger.DebugFormat("The data source is not allowed to use the '{0}' credentials profile.", profileName);
				credentials = null;
				return false;
			}

			// Basic profile credentials are returned as they are for two authentication methods;
			// for the third, the stored password holds profile token JSON that is parsed into a
			// token. The first method case is given null, so it yields no credentials.
			credentials = this.credentials.Handle(
				x => context.AuthenticationMethod.Handle<AdapterCredentials>(
					null,
					() => x,
					() => x,
					() =>
					{
						if (!AdapterToken.TryParseProfile(profileName, x.Password, out var token))
						{
							Logger.WarnFormat("Unable to parse token used by credentials profile '{0}'.", profileName);
							return null;
						}

						return token;
					}),
				x => x);
			// A null from any branch, including a failed parse, makes the call fail.
			return credentials != null;
		}

		private bool IsAllowed(AdapterCredentialsContext context)
			=> whitelist.IsAllowed(context);
	}
}
