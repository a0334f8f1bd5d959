/*
 * Keeps a file-backed copy of TrustedEntities for the Player client on top of the OfflineCache
 * base. The subclass supplies the empty state, XML reading and writing, and the log. Each add or
 * revoke changes the cached state through Update. Query results are merged in after being stamped
 * with the origin captured at creation.
 */
using System.Xml;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class TrustStoreOfflineCache : OfflineCache<TrustedEntities>
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TrustStoreOfflineCache));
		private const string MutexName = "ModsTrustOffLineCacheMutex";
		private const string FileName = "ModTrustOfflineCache.xml";

		private readonly TrustOrigin trustOrigin;

		public TrustStoreOfflineCache(OfflineCacheFileBase cacheFile, TrustOrigin trustOrigin) : base(cacheFile)
		{
			this.trustOrigin = trustOrigin;
		}

		/// <summary>
		/// Only the Player client gets a cache; any other client type gets null, which callers must
		/// handle. Online, the origin combines the current principal's name, or null when there is
		/// none, with the server host. Offline, the origin is null.
		/// </summary>
		public static TrustStoreOfflineCache Create(ClientType currentClientType, ConnectivityService connectivityService)
		{
			if (ClientType.Player == currentClientType)
			{
				OfflineCacheFile cacheFile = new OfflineCacheFile(FileName, MutexName);
				if (connectivityService.IsOnline)
				{
					var trustOrigin = new TrustOrigin(EltenoPrincipal.Current?.Identity.Name, connectivityService.ServerPublicUri.Host);
					return new TrustStoreOfflineCache(cacheFile, trustOrigin);
				}
				return new TrustStoreOfflineCache(cacheFile, null);
			}
			return null;
		}

		protected override TrustedEntities CreateEmpty()
		{
			return TrustedEntities.CreateEmpty();
		}

		protected override TrustedEntities ReadStateCore(XmlDocument xmlDocument)
		{
			return TrustedEntities.Read(xmlDocument);
		}

		protected override void WriteStateCore(TrustedEntities trustedEntities, XmlWriter xmlWriter)
		{
			trustedEntities.Write(xmlWriter);
		}

		protected override log4net.ILog GetLog()
		{
			return Log;
		}

		public void AddAuthorTrust(SignerWithRole signerWithRole)
		{
			// Trust added through the cache is stamped with this cache's origin, which may be
			// null.
			Update((trustedEntities) => trustedEntities.AddAuthorTrust(signerWithRole, trustOrigin));
		}

		public void RevokeAuthorTrust(SignerWithRole signerWithRole)
		{
			Update((trustedEntities) => trustedEntities.RevokeAuthorTrust(signerWithRole));
		}

		public void AddEntityTrust(Set<TypedHash> hashes)
		{
			Update((trustedEntities) => trustedEntities.AddEntityTrust(hashes, trustOrigin));
		}

		public void RevokeEntityTrust(Set<TypedHash> typedHashes)
		{
			Update((trustedEntities) => trustedEntities.RevokeEntityTrust(typedHashes));
		}

		public TrustedEntities QueryTrust(TrustQuery trustQuery)
		{
			return GetState().QueryTrust(trustQuery);
		}
		public void UpdateWithQueryResult(TrustQuery trustQuery, TrustedEntities queryResult)
		{
			// Results are stamped with the origin before merging, so blacklist messages built from
			// these states can name the server host.
			TrustedEntities offlineQueryResult = queryResult.WithTrustOrigin(trustOrigin);
			Update((trustedEntities) => trustedEntities.UpdateWithQueryResult(trustQuery, offlineQueryResult, false));
		}
	}
}
