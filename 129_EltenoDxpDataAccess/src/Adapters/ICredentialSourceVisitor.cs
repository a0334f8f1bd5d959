namespace Elteno.Dxp.Data.Access.Adapters {

	/// <summary>
	/// Pattern match-like construct.
	/// </summary>
	/// <typeparam name="T">Return type</typeparam>
	internal interface ICredentialSourceVisitor<out T> {

		/// <summary>
		/// Every credential source kind must be handled; the result type is chosen by the visitor.
		/// </summary>
		T Visit(EmbeddedCredentialsSource source);

		T Visit(ProfileCredentialsSource source);

		T Visit(NoCredentialsSource source);

		T Visit(UserAuthenticationSource source);
	}
}
