using System;

using Elteno.Dxp.Internal;

#nullable enable

namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Secrets are looked up by key and may expire; callers should respect ExpiresIn before reusing
	/// them.
	/// </summary>
	[DataAccessApi]
	public interface IAdapterSecrets {

		/// <summary>
		/// Returns null when there is no secret for the key.
		/// </summary>
		string? GetSecret(string key);

		/// <summary>
		/// The <see cref="TimeSpan"/> from now until the returned <see cref="IAdapterSecrets"/> expires, or <see langword="null"/> 
		/// if the implementation returns a <see cref="IAdapterSecrets"/> that never expires.
		/// </summary>
		TimeSpan? ExpiresIn { get; }
	}
}
