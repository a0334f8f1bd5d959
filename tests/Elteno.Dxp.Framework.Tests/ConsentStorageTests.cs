/*
 * Gives one consent decision twice in a single call and revokes it once. A fresh ConsentManager
 * over the same disk storage must then report no consent, so the duplicate grant leaves nothing
 * behind that survives the revoke. The cache file is deleted in finally.
 */
using System;
using System.IO;
using Elteno.Dxp.Framework.Consent;
using Elteno.Dxp.Framework.SignatureTrust;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Consent decisions kept on disk by <see cref="ConsentDiskStorage"/>, given and revoked through
	/// <see cref="ConsentManager"/>.
	/// </summary>
	public class ConsentStorageTests
	{
		[Fact]
		public void ARevokedConsentGivenTwiceStaysRevokedAfterTheNextLoad()
		{
			// Format "N" writes the Guid as 32 hex digits without dashes, so separate runs use
			// different files.
			string file = Path.Combine(Path.GetTempPath(), "ConsentStorageTests-" + Guid.NewGuid().ToString("N") + ".json");
			try
			{
				var storage = new ConsentDiskStorage("tester", new OfflineCacheFile(file, "ConsentStorageTests"));
				var decision = new ConsentDecision(ConsentDecision.ConsentType.ExternalAction, "run-script");

				var manager = new ConsentManager(storage, "analysis");
				Assert.True(manager.GiveConsents(new[] { decision, decision }));
				Assert.True(manager.RevokeConsent(decision));

				Assert.False(new ConsentManager(storage, "analysis").HasConsent(decision));
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
