/*
 * Wraps an AdministrationServerConnection for user-directory administration. The constructor gets
 * the ConnectivityService from the given service provider, opens the connection and fetches the
 * everyone group once. Later calls pass straight through to that connection. Server information
 * from the ConnectivityService decides the principal name length limit and whether searches also
 * match user or display names.
 */
using System;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.UserDirectory;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Services.Library;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Forms.Application.Administration
{
    [DoNotUseOutsideAssembly]
    internal class UserDirectoryHandler : IUserDirectoryHandler
    {
        /// <summary>
        /// MaxPrincipalNameLength gives the longer limit only to servers at or above this technical
        /// version.
        /// </summary>
        private static readonly Version MinimumServerVersionPrincipalNameLimits = new Version(38, 0, 5625, 2989);

        private readonly IServiceProvider serviceProvider;
        private readonly AdministrationServerConnection serverConnection;
        private readonly ConnectivityService connectivityService;
        private readonly Group everyoneGroup;

        internal static readonly ILog Log = LogManager.GetLogger(typeof(UserDirectoryHandler));

        public UserDirectoryHandler(IServiceProvider serviceProvider)
        {
            Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);

            try
            {
                this.serviceProvider = serviceProvider;
                this.connectivityService = GetService<ConnectivityService>();
                this.serverConnection = new AdministrationServerConnection();
                // The everyone group is fetched once here and reused by IsEveryoneGroup and
                // EveryoneGroupId for the handler's whole lifetime.
                this.everyoneGroup = serverConnection.GetEveryoneGroup();
            }
            catch (LibraryServiceException exception)
            {
                // Both service exception kinds are rethrown as LibraryException, so code that
                // constructs the handler only has to catch that one type.
                throw new LibraryException(exception);
            }
            catch (UserDirectoryServiceException exception)
            {
                throw new LibraryException(exception);
            }
        }

        public int MaxPrincipalNameLength
        {
            // Gives 200 only when Server is non-null and its TechnicalVersion is at least the
            // minimum; a null Server or an older version gives 50.
            get { return ConnectivityService.Server is { } serverInformation && serverInformation.TechnicalVersion >= MinimumServerVersionPrincipalNameLimits ? 200 : 50; }
        }

        private ConnectivityService ConnectivityService
        {
            get { return connectivityService; }
        }

        public Root GetMemberList(Group group)
        {
            return serverConnection.GetMemberList(group);
        }

        public bool IsEveryoneGroup(Group group)
        {
            // The comparison is by Id, so a Group instance obtained elsewhere still matches the
            // cached everyone group.
            return everyoneGroup.EqualsById(group);
        }

        public string EveryoneGroupId
        {
            get { return everyoneGroup.Id; }
        }

        public PrincipalSearchResult SearchPrincipals(PrincipalType principalType, string searchExpression)
        {
            // Becomes true only when the connectivity service and its server information are both
            // present and the server reports support; otherwise the search matches the default
            // way.
            bool searchUserOrDisplayName = false;

            if (connectivityService != null)
            {
                if (connectivityService.Server != null && connectivityService.Server.SupportsSearchPrincipalMatchUserOrDisplayName)
                    searchUserOrDisplayName = true;
            }
            return serverConnection.SearchPrincipals(principalType, searchExpression, searchUserOrDisplayName);
        }

        public Root GetSearchResult(string searchId, int pageIndex, int itemsPerPage)
        {
            return serverConnection.GetSearchResult(searchId, pageIndex, itemsPerPage);
        }

        public void DiscardSearchResults(PrincipalSearchResult search)
        {
            serverConnection.DiscardSearchResults(search);
        }

        private T GetService<T>()
            where T : class
        {
            return serviceProvider.GetService<T>();
        }

    }
}
