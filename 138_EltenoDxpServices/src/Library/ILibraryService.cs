namespace Elteno.Dxp.Services.Library
{
    using System;
    using System.IO;

    using Elteno.Dxp.Services.ZalviniaSoapServices;

    /// <summary>
    /// Interface of the ZALVINIA SOAP services used to manipulate items stored in the Elteno library.
    /// </summary>
    internal interface ILibraryService
    {
        /// <summary>
        /// Lists all visible types and labels grouped by purpose.
        /// </summary>
        /// <param name="purposes">Purposes to list types for. (e.g. "AllFiles", "InformationDesigner")</param>
        /// <returns>An array of visible types grouped by purpose.</returns>
        VisibleTypesKeyValuePair[] LoadVisibleTypes(String[] purposes);

        /// <summary>
        /// Saves an item to the library, overwriting any existing item with the same name in the same directory.
        /// </summary>
        /// <param name="item">The item to save.</param>
        /// <param name="attachmentId">The id of attached binary data (the item's body).</param>
        /// <param name="fields">Fields for which to return updated data upon successful save.</param>
        /// <returns>Saved item.</returns>
        LibraryItem Save(LibraryItem item, String attachmentId, Fields[] fields);

        /// <summary>
        /// Saves a library item but defers the execution, returns an id that can be used to follow the progress with JobStatus.
        /// </summary>
        /// <param name="item">The library item to save.</param>
        /// <param name="attachmentId">The id of attached binary data to be saved.</param>
        /// <param name="fields">Fields to be set in the server copy of the saved item.</param>
        /// <returns>Id of save job.</returns>
        String BeginSave(LibraryItem item, string attachmentId, Fields[] fields);
        
        /// <summary>
        /// Finishes a save started with BeginSave.
        /// </summary>
        /// <param name="jobId">Job ID retrieved from BeginSave.</param>
        /// <returns>Saved item.</returns>
        LibraryItem EndSave(String jobId);

        /// <summary>
        /// Checks the status of a running save job.
        /// </summary>
        /// <param name="jobId">Id of job.</param>
        /// <returns>Status can have one of the following values:
        /// - Idle
        /// - Running
        /// - Failed
        /// - Canceled
        /// - Finished
        /// </returns>
        String JobStatus(String jobId);

        /// <summary>
        /// Cancels a running job.
        /// </summary>
        /// <param name="jobId">Id of job to cancel.</param>
        /// <returns>Returns true if the job was successfully canceled, false otherwise.</returns>
        bool CancelJob(String jobId);

        /// <summary>
        /// Lists all items of the given type, which are a child of the given parent path.
        /// </summary>
        /// <param name="parentId">The parent path of the Library items to list (provide null, if you want to list root folder).</param>
        /// <param name="types">Choice of types of items to list.</param>
        /// <param name="fields">Fields to be returned.</param>
        /// <returns>A array of objects containing items.</returns>
        LibraryItem[] ListSubItems(String parentId, ItemType[] types, Fields[] fields);

        /// <summary>
        /// For each library item in the given array, a LibraryItem[] within DependentItemsKeyValuePair containing all the items that the library item directly depends on is generated.
        /// </summary>
        /// <param name="items">the library items for which to list the dependent items.</param>
        /// <param name="types">Choice of types of library items to list.</param>
        /// <param name="fields">Fields to be returned for the listed library items.</param>
        /// <returns>A list of library items that the requested library item depends on.</returns>
        DependentItemsKeyValuePair[] ListDependentItems(String[] items, ItemType[] types, Fields[] fields);

        /// <summary>
        /// Gets the last modified dates for the specified items.
        /// </summary>
        /// <param name="items">The identifiers of the items.</param>
        /// <returns>GuidDateKeyValuePair, containing all items passed as items in keys with their modified state in value field</returns>
        GuidDateKeyValuePair[] LoadModified(String[] items);

        /// <summary>
        /// For a given library item, a collection of original and remapped library item paths is returned.
        /// </summary>
        /// <param name="item">the library item paths for which to list the remapped dependent items.</param>
        /// <returns>A list of remapped library item paths, relative to original dependencies.</returns>
        StringKeyValuePair[] ListRemappedDependencies(string item);

        
        /// <summary>
        /// Loads the data for the specified items.
        /// </summary>
        /// <param name="ids">The identifiers of the stored library items to load.</param>
        /// <param name="fields">The metadata fields that should be returned for the items.</param>
        /// <returns>An array of stored library items with data as defined by the fields array</returns>
        LibraryItem[] SafeLoadItems(String[] ids, Fields[] fields);

        /// <summary>
        /// Starts loading data for the specified items, but defers the execution. Returns an id that can be used to follow the progress with JobStatus.
        /// The data is retrieved using EndSafeLoadItems with the same id as provided by this method.
        /// </summary>
        /// <param name="ids">The identifiers of the stored library items to load.</param>
        /// <param name="fields">The metadata fields that should be returned for the items.</param>
        /// <returns>Id for the load job.</returns>
        String BeginSafeLoadItems(String[] ids, Fields[] fields);

        /// <summary>
        /// Finishes asynchronous loading of library items started with BeginSafeLoadItems.
        /// </summary>
        /// <param name="jobId">Job id of a SafeLoad execution.</param>
        /// <returns>Array containing loaded library item(s).</returns>
        LibraryItem[] EndSafeLoadItems(String jobId);

        /// <summary>
        /// Loads the content of the specified attachment.
        /// </summary>
        /// <param name="id">The id of an attachment.</param>
        /// <returns>Job id that can be used to poll with JobStatus and retrieve result with EndLoadAttachment.</returns>
        /// <seealso cref="BeginLoadAttachment"/>
        /// <seealso cref="EndLoadAttachment"/>
        /// <seealso cref="JobStatus"/>
        String LoadAttachment(String id);

        /// <summary>
        /// Starts loading the content of the specified attachment, but defers the execution. The result should be retrieved using EndLoadAttachment with the same id as provided by this method.
        /// </summary>
        /// <param name="id">The id specifies the attachment to load.</param>
        /// <returns>Job id that can be used to poll with JobStatus and retrieve result with EndLoadAttachment.</returns>
        /// <seealso cref="EndLoadAttachment"/>
        /// <seealso cref="JobStatus"/>
        String BeginLoadAttachment(String id);

        /// <summary>
        /// Finishes loading attachments started with BeginLoadAttachment.
        /// </summary>
        /// <param name="jobId">A job id created by BeginLoadAttachment.</param>
        /// <returns>Id of attachment containing loaded content. This id can be used when downloading the attachment.</returns>
        String EndLoadAttachment(string jobId);

        /// <summary>
        /// Retrieves a list of global Library type objects.
        /// </summary>
        /// <param name="labels">Array of types' labels to load.</param>
        /// <exception cref="LibraryException">Thrown if any label is invalid.</exception>
        /// <returns>Returns an array of ItemType objects.</returns>
        ItemType[] LoadTypes(string[] labels);

        /// <summary>
        /// Extracts the Library Id from a Library path and vice versa.
        /// Item types without unique names may not be converted from Path to Library Id by this operation.
        /// In that case, the operation will return null, and the caller must call ListItems to find out
        /// which items with the corresponding path exists.
        /// </summary>
        /// <param name="path">A Library Path.</param>
        /// <param name="type">The type of item to resolve path when performing the conversion. Item types exist in the idCollider global library data.</param>
        /// <returns>The Library ID if path was sucessfully converted, null if not.</returns>
        String SafePathToId(String path, ItemType type);

        /// <summary>
        /// Provide either a valid library item ID or null for this method to return its Library Path.
        /// </summary>
        /// <param name="id">The item ID to resolve or null to get root path</param>
        /// <returns>The library item path for the given Library ID if id was valid or "root" if id was null.</returns>
        String SafeIdToPath(String id);

        #region Search

        /// <summary>
        /// Search all items in the Library.
        /// </summary>
        /// <param name="searchParams">A Search Parameter.</param>
        /// <param name="fields">Fields.</param>
        /// <returns>The Library Items that match the item type.</returns>
        LibraryItem[] Search(SearchParameters searchParams, Fields[] fields);

        /// <summary>
        /// Starts a search for library items, but defers the execution. Returns an id that can be used to follow the progress with JobStatus and retrieve result with EndSearch.
        /// </summary>
        /// <param name="searchParams">A search parameter.</param>
        /// <param name="fields">Fields.</param>
        /// <returns>Task/Job Id.</returns>
        String BeginSearch(SearchParameters searchParams, Fields[] fields);

        /// <summary>
        /// Fetches the result of an asynchronous search.
        /// </summary>
        /// <param name="jobId">A Task id.</param>
        /// <returns>The Library Items as a result of the search.</returns>
        LibraryItem[] EndSearch(string jobId);
        #endregion

        #region Delete

        /// <summary>
        /// Deletes a library item.
        /// </summary>
        /// <param name="ids">Ids of item to be deleted.</param>
        void Delete(String[] ids);

        /// <summary>
        /// Starts a delete job, but defers execution. Use EndDelete to complete with the same job id.
        /// </summary>
        /// <param name="ids">Item ids to be deleted.</param>
        /// <returns>Task/Job Id.</returns>
        String BeginDelete(String[] ids);

        /// <summary>
        /// Finishes an asynchronous delete job.
        /// </summary>
        /// <param name="jobId">A Task id retrieved by calling BeginDelete.</param>
        void EndDelete(String jobId);

        /// <summary>
        /// Tries to delete an item, if it exists. Otherwise, no action is performed.
        /// </summary>
        /// <param name="ids">Item ids to be deleted.</param>
        /// <returns>
        /// True if deletion was successfull or the item did not exist.  False otherwise.
        /// </returns>
        bool TryDelete(String[] ids);

        /// <summary>
        /// Starts an asynchronous try-delete job, but defers execution. Use EndTryDelete to complete with the same job id.
        /// </summary>
        /// <param name="ids">Item ids to be deleted.</param>
        /// <returns>Job id.</returns>
        String BeginTryDelete(String[] ids);

        /// <summary>
        /// Finishes an asynchronous try-delete job.
        /// </summary>
        /// <param name="jobId">A job id retrieved by calling BeginTryDelete.</param>
        /// <returns>
        /// True if deletion was successfull or the item did not exist.  False otherwise.
        /// </returns>
        bool EndTryDelete(String jobId);
        #endregion

        #region Download/Upload
        /// <summary>
        /// Method to download an attachment.
        /// Users are responsible for disposing of the returned stream (if any) using the Dispose method.
        /// </summary>
        /// <param name="attachmentId">Id of attachment to be downloaded.</param>
        /// <param name="fileSuffix">File suffix (a temp file is created by using the suffix) used to store the downloaded content. Default is determined from web server config in case null is supplied.</param>
        /// <param name="streamMediator">Expression to mediate the stream so that connection can be closed after bytes needed are read. Such an operation is deprecated, usually required only for SQL Server data (blob conversion).</param>
        /// <returns>Path to temp file to which the attachment was saved. Can be null if streamMediator says so during deprecated conversion operiations.</returns>
        String DownloadAttachment(String attachmentId, String fileSuffix, Func<Stream, Stream> streamMediator);

        /// <summary>
        /// Upload a file to be used as an attachment to a library entry.
        /// </summary>
        /// <param name="filePath">Full path to the file to be uploaded.</param>
        /// <returns>The id of the uploaded attachment.</returns>
        String UploadAttachment(string filePath);

        /// <summary>
        /// Upload a file to be used as an attachment to a library entry.
        /// </summary>
        /// <param name="streamWriter">An operation to write the content to be stored as attachment to the body of an http request.</param>
        /// <returns>Id of uploaded attachment.</returns>
        String UploadAttachment(Action<Stream> streamWriter);
        #endregion

        #region Move
        /// <summary>
        /// Moves the specified items to the given destination. The task is performed immediately and the result is returned.
        /// </summary>
        /// <param name="itemIds">The items to be moved.</param>
        /// <param name="destinationId">The destination of the copy (null/empty string for root folder).</param>
        /// <param name="conflictResolution">Possibly no longer used.</param>
        /// <param name="fields">Metadata fields.</param>
        /// <returns>The moved items, including updated metadata.</returns>
        LibraryItem[] Move(String[] itemIds, String destinationId, ConflictResolution conflictResolution, Fields[] fields);

        /// <summary>
        /// Move library items, but defer execution. Returns an id that can be used with GetJobStatus to poll for the job's status and EndMove to get the result.
        /// </summary>
        /// <param name="itemIds">The items to be moved.</param>
        /// <param name="destinationId">The destination of the move (null/empty string for root folder).</param>
        /// <param name="conflictResolution">Possibly no longer used.</param>
        /// <param name="fields">Metadata fields.</param>
        /// <returns>Job Id.</returns>
        String BeginMove(String[] itemIds, String destinationId, ConflictResolution conflictResolution, Fields[] fields);

        /// <summary>
        /// Fetches the result of an asynchronous move.
        /// </summary>
        /// <param name="jobId">Job id created with the BeginMove.</param>
        /// <returns>The moved items.</returns>
        LibraryItem[] EndMove(String jobId);
        #endregion

        #region Copy
        /// <summary>
        /// Copies the specified items to the given destination. The task is performed immediately and the result is returned.
        /// </summary>
        /// <param name="itemIds">The items to be copied.</param>
        /// <param name="destinationId">The destinationId of the copy (null/empty string for root folder).</param>
        /// <param name="conflictResolution">Possibly no longer used.</param>
        /// <param name="fields">The fields of the copied library item.</param>
        /// <returns>The copied items including updated metadata.</returns>
        LibraryItem[] Copy(String[] itemIds, String destinationId, ConflictResolution conflictResolution, Fields[] fields);

        /// <summary>
        /// Starts library item copy, but defers execution. Returns an id that can be used with GetJobStatus to poll for the job's status and EndCopy to get the result.
        /// </summary>
        /// <param name="itemIds">The items to be copied.</param>
        /// <param name="destinationId">The destination of the copy (null/empty string for root folder).</param>
        /// <param name="conflictResolution">Possibly no longer used.</param>
        /// <param name="fields">The fields of the copied library item.</param>
        /// <returns>Job Id.</returns>
        String BeginCopy(String[] itemIds, String destinationId, ConflictResolution conflictResolution, Fields[] fields);

        /// <summary>
        /// Fetches the result of an asynchronous copy.
        /// </summary>
        /// <param name="jobId">Job Id for a job created by calling BeginCopy.</param>
        /// <returns>The copied items.</returns>
        LibraryItem[] EndCopy(String jobId);
        #endregion
        
        #region Favorites
        /// <summary>
         /// Gets the library items the current user has favorized.
         /// </summary>
         /// <param name="fields">The fields to fetch for each item.</param>
         /// <returns>An array of LibraryItems.</returns>
        LibraryItem[] ListFavoritedItems(Fields[] fields);

        /// <summary>
         /// Sets whether an item is considered a favorite by the executing user.
         /// </summary>
         /// <param name="itemId">The library item ID.</param>
         /// <param name="isFavorite">true to mark the library item as a user's favorite.</param>
         /// <returns>The LibraryItem that was marked as a favorite.</returns>
        LibraryItem SetFavoritedItem(string itemId, bool isFavorite);
        #endregion
    }
}
