/*
 * Supplies the product caption, the version string, and the current user's name, domain and group
 * names. User details come from the user directory web service and are cached for an interval.
 * That interval defaults to 300 seconds, and Init replaces it with the server's value when
 * connectivity reports a server.
 */
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Services.UserDirectory;
using System;
using System.Collections.Generic;
using System.Linq;
using UserDirectoryService = Elteno.Dxp.Services.UserDirectory.UserDirectoryService;

namespace Elteno.Dxp.Data.Access
{
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class ClientInformationService : IClientInformationService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ClientInformationService));

        private string currentUser;
        private string currentUserDomain;
        private IList<string> currentUserGroups;
        private readonly object cacheLock = new object();
        /// <summary>
        /// In seconds. Init overwrites this with the server's PrincipalCachingInterval, truncated
        /// to whole seconds.
        /// </summary>
        private int principalCachingInterval = 300; // 5 minutes
        /// <summary>
        /// Because currentUser also starts as null, the first lookup always queries the directory.
        /// </summary>
        private DateTime expiryTime = DateTime.Now;

        public string ProductCaption => Elteno.Dxp.Data.Properties.VersionInfo.ProductCaption;

        public string ProductVersion
        {
            get
            {
                var productVersionInfo = new string[]
                    {ProductConstants.ProductBuildVersion, ProductConstants.ProductBuildName, ProductConstants.SourceVersion};
                // Blank parts are dropped, so a build version and a source version with an empty
                // build name join as two words separated by one space.
                return string.Join(" ", productVersionInfo.Where(i => !string.IsNullOrWhiteSpace(i)));
            }
        }

        public void Init(ConnectivityService connectivityService)
        {
            Logger.Debug("Initializing the client information service.");
            var serverInformation = connectivityService.Server;
            if (serverInformation != null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("Initializing the principal caching interval: {0}.", serverInformation.PrincipalCachingInterval);
                }
                principalCachingInterval = (int)serverInformation.PrincipalCachingInterval.TotalSeconds;
            }
        }

        public bool TryGetCurrentUserInformation(out UserInformation userInformation)
        {
            userInformation = null;
            var principal = Elteno.Dxp.Services.EltenoPrincipal.Current;
            if (principal == null)
            {
                Logger.Warn("Failed to update client information since no principal could be found.");
                return false;
            }
            try
            {
                // The directory is queried when nothing is cached yet or when the interval has
                // passed since the last fetch; otherwise the cached values are returned.
                if (currentUser == null || expiryTime < DateTime.Now)
                {
                    Logger.Debug("Principals cache was not valid, updating.");
                    var webService = Servers.GetWebService<UserDirectoryService>(principal);
                    UserPrincipal user = webService.GetUser(principal.Identity.Name);
                    var groups = webService.GetParentGroupsRecursive(user);
                    Logger.Debug("Finished retrieving principal information.");
                    // The name, domain, groups and new expiry are written together under the lock,
                    // while the web calls above run outside it.
                    lock (this.cacheLock)
                    {
                        currentUser = user.name;
                        currentUserDomain = user.domainName;
                        currentUserGroups = groups.Select(g => g.name).ToList().AsReadOnly();
                        expiryTime = DateTime.Now.AddSeconds(principalCachingInterval);
                    }
                }
                userInformation = new UserInformation(currentUser, currentUserDomain, currentUserGroups);
                return true;
            }
            catch (Exception e) when (e is UserDirectoryServiceException || e is InvalidOperationException)
            {
                Logger.Error("Failed to update client information.", e);
                return false;
            }
        }
    }
}
