/*
 * Keeps a file-backed copy of trusted mod authors and mod hashes for the Cpc client so trust can
 * be queried offline. Each mutator passes a transformation of the current TrustedEntities to the
 * base Update, and reads go through GetState. This subclass supplies only the empty state, the XML
 * reading and writing, and its logger. New trust is stamped with the origin captured when the
 * cache was created.
 */
using System.Xml;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.ModTrust
{
	[FriendVisible(false)]
	internal sealed class ModsTrustTrustedEntitiesOfflineCache : ModsTrustOfflineCache<TrustedEntities>
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ModsTrustTrustedEntitiesOfflineCache));
		
		private const string MutexName = "ModsTrustOffLineCacheMutex";
		private const string FileName = "ModTrustOfflineCache.xml";
		private readonly ModsTrustTrustOrigin trustOrigin;

		public ModsTrustTrustedEntitiesOfflineCache(ModsTrustOfflineCacheFileBase cacheFile, ModsTrustTrustOrigin trustOrigin)
			: base(cacheFile)
		{
			this.trustOrigin = trustOrigin;
		}
		
		/// <summary>
		/// Returns null for every client type other than Cpc. When online, the origin is the
		/// current principal's name and the server's public host; offline, null is passed as the
		/// origin to all later additions.
		/// </summary>
		public static ModsTrustTrustedEntitiesOfflineCache Create(ClientType currentClientType, ApplicationModel.ConnectivityService connectivityService)
		{
			if (currentClientType == ClientType.Cpc)
			{
				var fileToCache = new ModsTrustOfflineCacheFile(FileName, MutexName);
				
				if (connectivityService.IsOnline)
				{
					var trustOrigin = new ModsTrustTrustOrigin(EltenoPrincipal.CurrentEltenoPrincipalName, connectivityService.ServerPublicUri.Host);
					return new ModsTrustTrustedEntitiesOfflineCache(fileToCache, trustOrigin);
				}
				
				return new ModsTrustTrustedEntitiesOfflineCache(fileToCache, null);
			}

			return null;
		}

		#region ModsTrustOfflineCache<TrustedEntities> Members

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

		protected override ILog GetLog()
		{
			return Log;
		}

		#endregion

		public void AddModAuthorTrust(ModsTrustSignerIdentity author)
		{
			this.Update(trustedEntities => trustedEntities.AddModAuthorTrust(author, this.trustOrigin));
		}

		public void RevokeModAuthorTrust(ModsTrustSignerIdentity author)
		{
			// Revocation takes no origin; only additions and query results are stamped with one.
			this.Update(trustedEntities => trustedEntities.RevokeModAuthorTrust(author));
		}

		public void AddModTrust(Set<ModsTrustHash> hashes)
		{
			this.Update(trustedEntities => trustedEntities.AddModTrust(hashes, this.trustOrigin));
		}

		public void RevokeModTrust(Set<ModsTrustHash> hashes)
		{
			this.Update(trustedEntities => trustedEntities.RevokeModTrust(hashes));
		}

		public TrustedEntities QueryTrust(TrustQuery trustQuery)
		{
			return GetState().QueryTrust(trustQuery);
		}

		public void UpdateWithQueryResult(TrustQuery trustQuery, TrustedEntities queryResult)
		{
			// The server result is restamped with this cache's origin before it is merged, so the
			// merged entries carry this user and host.
			TrustedEntities offlineQueryResult = queryResult.WithTrustOrigin(this.trustOrigin);
			
			this.Update(trustedEntities => trustedEntities.UpdateWithQueryResult(trustQuery, offlineQueryResult, false));
		}
	}
}
