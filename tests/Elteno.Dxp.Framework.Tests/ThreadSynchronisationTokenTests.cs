using Elteno.Dxp.Framework.ApplicationModel;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// The tokens that tie objects to one dedicated thread, unified as the preference service ties its
	/// objects to its own token.
	/// </summary>
	public class ThreadSynchronisationTokenTests
	{
		[Fact]
		public void TokensUnifiedAgainCanStillBeAcquired()
		{
			var service = new IndirectableThreadSynchronisationToken();
			var preference = new IndirectableThreadSynchronisationToken();
			preference.Unify(service);

			// Both already lead to the same token, so this unification changes nothing.
			service.Unify(preference);

			preference.Acquire();
			preference.Release();
			service.Acquire();
			service.Release();
		}
	}
}
