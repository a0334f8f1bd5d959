namespace Elteno.Dxp.Services.Library
{
    using Elteno.Dxp.Services.ZalviniaSoapServices;

    /// <summary>
    /// Interface of the ZALVINIA SOAP services to the Elteno library used to retrieve library items which are specific for a Elteno Server and extend the regular core TIBCO Elteno Server ZALVINIA SOAP services.
    /// </summary>
    internal interface ITcsLibraryService
    {
        /// <summary>
        /// Gets all items and their children in each account 
        /// </summary>
        /// <returns>An array containing a list of items with their children</returns>
        menuItemDTO[] getAccountItems();

        /// <summary>
        /// Gets all items in each category
        /// </summary>
        /// <returns>An array containing a list of each category name with its list of  items</returns>
        librarySidebarCategory[] getItems();

        /// <summary>
        /// Gets all items shared with current user
        /// </summary>
        /// <param name="fields">The fields of the items</param>
        /// <returns>An array of all items shared with current user</returns>
        LibraryItem[] sharedWithMe(Fields[] fields);

        /// <summary>
        /// Gets all items shared by current user
        /// </summary>
        /// <param name="fields">The fields of the items</param>
        /// <returns>An array of all items shared by current user</returns>
        LibraryItem[] sharedByMe(Fields[] fields);
    }
}
