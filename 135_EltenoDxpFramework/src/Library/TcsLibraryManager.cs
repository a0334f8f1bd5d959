/*
 * Wraps a remote library web service and converts its account menu items, sidebar categories and
 * shared entries into framework types. When the client is offline or the server lacks the service,
 * each method returns an empty list. Service exceptions are rethrown wrapped in LibraryException.
 * Account items and sidebar categories are fetched once and cached for the life of the instance,
 * while shared lists are requested on every call.
 */
using System.Collections.Generic;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Library;

namespace Elteno.Dxp.Framework.Library;

internal sealed class TcsLibraryManager {
    private readonly ConnectivityService connectivityService;
    private List<LibraryMenuItem>? accountMenuItems;
    private List<LibrarySidebarCategory>? quickAccessSidebarCategories;

    internal TcsLibraryManager(ConnectivityService connectivityService) {
        this.connectivityService = connectivityService;
    }

    /// <summary>
    /// Looked up again from the current principal on each access.
    /// </summary>
    private ITcsLibraryService Service => EltenoPrincipal.CurrentNotNull.GetWebService<TcsLibraryService>();

    internal List<LibraryMenuItem> GetAccountItems() {
        try {
            // The empty offline result is cached too, so calls made after reconnecting keep
            // returning it for this instance.
            if (accountMenuItems == null) {
                accountMenuItems = IsSupported ? LibraryMenuItem.Convert(Service.getAccountItems()) : new List<LibraryMenuItem>(0);
            }

            return accountMenuItems;

        } catch (LibraryServiceException e) {
            throw new LibraryException(e);
        }
    }

    internal List<LibrarySidebarCategory> GetItems() {
        try {
            if (quickAccessSidebarCategories == null) {
                quickAccessSidebarCategories = IsSupported ? LibrarySidebarCategory.Convert(Service.getItems()) : new List<LibrarySidebarCategory>(0);
            }

            return quickAccessSidebarCategories;

        } catch (LibraryServiceException e) {
            throw new LibraryException(e);
        }
    }

    /// <summary>
    /// Unlike the cached getters, this queries the server on every call, after mapping the
    /// requested fields to the server's type.
    /// </summary>
    internal List<LibraryEntry> SharedWithMe(LibraryEntry.Fields fields) {
        if (!IsSupported) {
            return new List<LibraryEntry>(0);
        }
        try {
            return InternalLibraryManager.Convert(Service.sharedWithMe(LibraryEntry.ToServerType(fields)));
        } catch (LibraryServiceException e) {
            throw new LibraryException(e);
        }
    }

    internal List<LibraryEntry> SharedByMe(LibraryEntry.Fields fields) {
        if (!IsSupported) {
            return new List<LibraryEntry>(0);
        }
        try {
            return InternalLibraryManager.Convert(Service.sharedByMe(LibraryEntry.ToServerType(fields)));
        } catch (LibraryServiceException e) {
            throw new LibraryException(e);
        }
    }

    private bool IsSupported {
        get {
            // Server may be null; the null-conditional combined with == true makes that case count
            // as unsupported.
            return connectivityService.IsOnline && connectivityService.Server?.SupportsTcsLibraryService == true;
        }
    }
}
