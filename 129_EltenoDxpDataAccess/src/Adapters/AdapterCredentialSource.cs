using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Access.Adapters {
	/// <summary>Represents a source of authentication credentials.</summary>
	[DataAccessApi]
	public abstract class AdapterCredentialSource {

		/// <summary>
		/// Accepts a visitor that produces a <typeparamref name="T"/> result depending on the object it accepts.
		/// </summary>
		/// <typeparam name="T">The type of the visitor result.</typeparam>
		/// <param name="visitor">The visitor.</param>
		internal abstract T Accept<T>(ICredentialSourceVisitor<T> visitor);

		/// <summary>Initializes a new instance of the <see cref="AdapterCredentialSource"/> class.</summary>
		/// <param name="method">The method to use when authenticating.</param>
		internal AdapterCredentialSource(DataAdapterAuthenticationMethod method) {
			// A null method is rejected, so every source has an authentication method.
			Robustness.ValidateArgumentNotNull(nameof(method), method);
			Method = method;
		}

		/// <summary>Gets the authentication method.</summary>
		internal DataAdapterAuthenticationMethod Method { get; }
	}

	/// <summary>A factory class that creates instances of <see cref="AdapterCredentialSource"/>. Each one serves a particular type of credentials source.</summary>
	[DataAccessApi]
	public static class AdapterCredentialSources {

		/// <summary>This represent an instance of <see cref="AdapterCredentialSource"/> that is specialized on user authentication. Meaning that the source of authentication is the runtime executing this library. If the library is a UI the source will be the user.</summary>
		/// <param name="method">The authentication method to use when authenticating.</param>
		/// <param name="typeId">The type identifier of the data adapter to receive credentials.</param>
		public static AdapterCredentialSource AuthenticateUser(DataAdapterAuthenticationMethod method, DataAdapterTypeIdentifier typeId) {
			return new UserAuthenticationSource(method, typeId);
		}

		/// <summary>This represent an instance of <see cref="AdapterCredentialSource"/> that is specialized on profile-based authentication. Meaning the source of authentication is a previously saved credentials profile.</summary>
		/// <param name="method">The authentication method to use when authenticating.</param>
		/// <param name="typeId">The type identifier of the data adapter to receive credentials.</param>
		/// <param name="profileName">The name of the profile.</param>
		/// <param name="connectionInfo">Attributes such as host name, port, domain, endpoint, cluster, SID, etc.</param>
		public static AdapterCredentialSource Profile(DataAdapterAuthenticationMethod method, DataAdapterTypeIdentifier typeId, string profileName, DataSourceInfo connectionInfo) {
			return new ProfileCredentialsSource(method, typeId, profileName, connectionInfo);
		}

		/// <summary>This represent an instance of <see cref="AdapterCredentialSource"/> that is specialized on embedded/hardcoded credentials. Use of this source with a previously stored text-based authentication value e.g. an eToken, which was stored by a Data Source. The authentication will be performed without user interaction.</summary>
		/// <param name="method">The authentication method to use when authenticating.</param>
		/// <param name="credentials">The credentials to serialize (eToken).</param>
		public static AdapterCredentialSource Embedded(DataAdapterAuthenticationMethod method, AdapterCredentialsValue credentials) {
			// Only the raw Value is stored; a null credentials argument throws here.
			return new EmbeddedCredentialsSource(method, credentials.Value);
		}

		/// <summary>This object indicates that no authentication is needed for a given instance of <see cref="DataAdapter"/>.</summary>
		public static readonly AdapterCredentialSource NoAuthentication = new NoCredentialsSource();
	}
}
