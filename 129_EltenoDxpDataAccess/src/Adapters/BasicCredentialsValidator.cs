/*
 * Checks a username and password under a cancellation token and returns a DataAdapterError.
 */
using System.Threading;

namespace Elteno.Dxp.Data.Access.Adapters {

	internal delegate DataAdapterError BasicCredentialsValidator(
		string username,
		string password,
		CancellationToken cancellationToken);
}
