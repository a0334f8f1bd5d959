/*
 * Caches in a local file, for the Cpc client, which user each ModsTrustUserCertificate belongs to,
 * so certificate-keyed lookups can be answered from disk. The state type does the lookup and the
 * merging; this subclass supplies its file, the XML read and write hooks, an empty state and its
 * logger.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Xml;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal class ModsTrustUsersForCertsOfflineCache : ModsTrustOfflineCache<ModsTrustUsersForCertsOfflineCacheState>
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ModsTrustUsersForCertsOfflineCache));
		
		private const string MutexName = "ModsTrustUsersForCertsOffLineCacheMutex";
		private const string FileName = "ModTrustUsersForCertsOfflineCache.xml";

		public ModsTrustUsersForCertsOfflineCache(ModsTrustOfflineCacheFileBase cacheFile)
			: base(cacheFile)
		{

		}

		public static ModsTrustUsersForCertsOfflineCache Create(ClientType clientType)
		{
			// Only Cpc gets a cache, so callers must handle null for other client types.
			if (clientType != ClientType.Cpc)
			{
				return null;
			}

			ModsTrustOfflineCacheFile fileToCache = new ModsTrustOfflineCacheFile(FileName, MutexName);

			return new ModsTrustUsersForCertsOfflineCache(fileToCache);
		}
		
		/// <summary>
		/// Lookups depend on the value equality of ModsTrustUserCertificate, so a certificate read
		/// back from XML matches one built from the same strings.
		/// </summary>
		public Dictionary<ModsTrustUserCertificate, ModsTrustOfflineCacheUserInfo> GetUsersForCerts(Set<ModsTrustUserCertificate> userCertificates)
		{
			return this.GetState().GetUsersForCerts(userCertificates);
		}

		public void Update(Set<ModsTrustUserCertificate> userCertificates, Dictionary<ModsTrustUserCertificate, ModsTrustOfflineCacheUserInfo> result)
		{
			this.Update(state => state.Update(userCertificates, result));
		}

		#region ModsTrustOfflineCache<ModsTrustUsersForCertsOfflineCacheState> Members

		protected override ModsTrustUsersForCertsOfflineCacheState ReadStateCore(XmlDocument xmlDocument)
		{
			return ModsTrustUsersForCertsOfflineCacheState.Read(xmlDocument);
		}

		protected override void WriteStateCore(ModsTrustUsersForCertsOfflineCacheState state, XmlWriter xmlWriter)
		{
			state.Write(xmlWriter);
		}

		protected override ModsTrustUsersForCertsOfflineCacheState CreateEmpty()
		{
			return ModsTrustUsersForCertsOfflineCacheState.CreateEmpty();
		}

		protected override ILog GetLog()
		{
			return Log;
		}

		#endregion
	}
}
