/*
 * Persists, as XML, which user signer identity and display info belong to each user certificate,
 * using an OfflineCacheFile given both a file name and a mutex name. Lookups and updates go
 * through the OfflineCache base's GetState and Update. The overrides hand parsing, writing and the
 * empty state to UsersForCertsOfflineCacheState. Only the Client client type gets a cache; every
 * other type gets null, so callers must check for it.
 */
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Collections.Generic;
using System.Xml;
using log4net;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal class UsersForCertsOfflineCache : OfflineCache<UsersForCertsOfflineCacheState>
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(UsersForCertsOfflineCache));

		private const string MutexName = "ModsTrustUsersForCertsOffLineCacheMutex";
		private const string FileName = "ModTrustUsersForCertsOfflineCache.xml";

		public UsersForCertsOfflineCache(OfflineCacheFileBase cacheFile)
			: base(cacheFile)
		{
		}

		public static UsersForCertsOfflineCache Create(ClientType clientType)
		{
			if (clientType == ClientType.Client)
			{
				return new UsersForCertsOfflineCache(new OfflineCacheFile(FileName, MutexName));
			}

			return null;
		}

		public Dictionary<UserCertificate, OfflineCacheUserInfo> GetUsersForCerts(Set<UserCertificate> userCertificates)
		{
			return GetState().GetUsersForCerts(userCertificates);
		}

		public void Update(Set<UserCertificate> userCertificates,
			Dictionary<UserCertificate, OfflineCacheUserInfo> result)
		{
			// The lambda runs against the state the base supplies; certificates missing from
			// result lose their link inside that state's Update.
			Update(state => state.Update(userCertificates, result));
		}

		protected override UsersForCertsOfflineCacheState ReadStateCore(XmlDocument xmlDocument)
		{
			return UsersForCertsOfflineCacheState.Read(xmlDocument);
		}

		protected override void WriteStateCore(UsersForCertsOfflineCacheState state, XmlWriter xmlWriter)
		{
			state.Write(xmlWriter);
		}

		protected override UsersForCertsOfflineCacheState CreateEmpty()
		{
			return UsersForCertsOfflineCacheState.CreateEmpty();
		}

		protected override ILog GetLog()
		{
			return Log;
		}
	}
}
