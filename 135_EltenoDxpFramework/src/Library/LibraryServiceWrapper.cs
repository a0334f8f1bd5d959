/*
 * Implements ILibraryService by forwarding each call, with its arguments unchanged, to the
 * LibraryService web service of the current principal and returning that service's result as is.
 * Nothing is validated, retried, cached or caught here, so exceptions from the service or from
 * resolving it reach the caller directly. Long-running operations come as a synchronous call plus
 * a Begin/End pair that exchange a string job id, which JobStatus and CancelJob also take.
 */
using System;
using System.IO;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Library;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using LibraryService = Elteno.Dxp.Services.Library.LibraryService;
using EltenoPrincipal = Elteno.Dxp.Services.EltenoPrincipal;

namespace Elteno.Dxp.Framework.Library
{
    [DoNotUseOutsideAssembly]
    internal class LibraryServiceWrapper : ILibraryService
    {
        /// <summary>
        /// Resolved anew on every access rather than stored, so each call uses whichever principal
        /// is current at that moment.
        /// </summary>
        private LibraryService Service
        {
            get { return EltenoPrincipal.CurrentNotNull.GetWebService<LibraryService>(); }
        }

        public VisibleTypesKeyValuePair[] LoadVisibleTypes(String[] purposes)
        {
            return this.Service.LoadVisibleTypes(purposes);
        }

        public Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem Save(Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem item, string attachmentId, Fields[] fields)
        {
            return this.Service.Save(item, attachmentId, fields);
        }

        /// <summary>
        /// Starts the save and returns a job id; pass it to EndSave to get the saved item, or to
        /// JobStatus and CancelJob meanwhile.
        /// </summary>
        public string BeginSave(Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem item, string attachmentId, Fields[] fields)
        {
            return this.Service.BeginSave(item, attachmentId, fields);
        }

        public Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem EndSave(string jobId)
        {
            return this.Service.EndSave(jobId);
        }

        /// <summary>
        /// Takes a job id such as those returned by the Begin methods and returns the status text
        /// the service reports.
        /// </summary>
        public string JobStatus(string jobId)
        {
            return this.Service.JobStatus(jobId);
        }

        public bool CancelJob(string jobId)
        {
            return this.Service.CancelJob(jobId);
        }

        public Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem[] ListSubItems(string parentId, ItemType[] types, Fields[] fields)
        {
            return this.Service.ListSubItems(parentId, types, fields);
        }

        public DependentItemsKeyValuePair[] ListDependentItems(string[] items, ItemType[] types, Fields[] fields)
        {
            return this.Service.ListDependentItems(items, types, fields);
        }

        public GuidDateKeyValuePair[] LoadModified(string[] items)
        {
            return this.Service.LoadModified(items);
        }

        public StringKeyValuePair[] ListRemappedDependencies(String item)
        {
            return this.Service.ListRemappedDependencies(item);
        }

        /// <summary>
        /// Synchronous form; BeginSafeLoadItems takes the same ids and fields, and EndSafeLoadItems
        /// takes the job id it returns.
        /// </summary>
        public Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem[] SafeLoadItems(string[] ids, Fields[] fields)
        {
            return this.Service.SafeLoadItems(ids, fields);
        }

        public string BeginSafeLoadItems(string[] ids, Fields[] fields)
        {
            return this.Service.BeginSafeLoadItems(ids, fields);
        }

        public Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem[] EndSafeLoadItems(String jobId)
        {
            return this.Service.EndSafeLoadItems(jobId);
        }

        /// <summary>
        /// LoadAttachment and its Begin/End pair work on an id; the End method takes the job id,
        /// not the attachment id.
        /// </summary>
        public String LoadAttachment(string id)
        {
            return this.Service.LoadAttachment(id);
        }

        public String BeginLoadAttachment(string id)
        {
            return this.Service.BeginLoadAttachment(id);
        }

        public String EndLoadAttachment(string jobId)
        {
            return this.Service.EndLoadAttachment(jobId);
        }

        public ItemType[] LoadTypes(String[] label)
        {
            return this.Service.LoadTypes(label);
        }

        public String SafePathToId(string path, ItemType type)
        {
            return this.Service.SafePathToId(path, type);
        }

        public String SafeIdToPath(string id)
        {
            return this.Service.SafeIdToPath(id);
        }

        /// <summary>
        /// The SearchParameters here is the service-layer type, not the framework's own
        /// SearchParameters class in this namespace, hence the full qualification.
        /// </summary>
        public Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem[] Search(Elteno.Dxp.Services.ZalviniaSoapServices.SearchParameters searchParams, Fields[] fields)
        {
            return this.Service.Search(searchParams, fields);
        }

        public String BeginSearch(Elteno.Dxp.Services.ZalviniaSoapServices.SearchParameters searchParams, Fields[] fields)
        {
            return this.Service.BeginSearch(searchParams, fields);
        }

        public Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem[] EndSearch(String jobId)
        {
            return this.Service.EndSearch(jobId);
        }

        /// <summary>
        /// Delete returns nothing while TryDelete returns a bool; both pass the ids array through
        /// as is.
        /// </summary>
        public void Delete(String[] ids)
        {
            this.Service.Delete(ids);
        }

        public String BeginDelete(String[] ids)
        {
            return this.Service.BeginDelete(ids);
        }

        public void EndDelete(String jobId)
        {
            this.Service.EndDelete(jobId);
        }

        public bool TryDelete(String[] ids)
        {
            return this.Service.TryDelete(ids);
        }

        public String BeginTryDelete(String[] ids)
        {
            return this.Service.BeginTryDelete(ids);
        }

        public bool EndTryDelete(String jobId)
        {
            return this.Service.EndTryDelete(jobId);
        }

        /// <summary>
        /// streamMediator is handed to the service untouched; this wrapper neither opens nor
        /// disposes any stream.
        /// </summary>
        public String DownloadAttachment(string attachmentId, string fileSuffix, Func<Stream, Stream> streamMediator)
        {
            return this.Service.DownloadAttachment(attachmentId, fileSuffix, streamMediator);
        }

        /// <summary>
        /// Two upload forms: from a file path or from a callback that writes into a stream; both
        /// return the service's string result.
        /// </summary>
        public string UploadAttachment(String filePath)
        {
            return this.Service.UploadAttachment(filePath);
        }

        public string UploadAttachment(Action<Stream> streamWriter)
        {
            return this.Service.UploadAttachment(streamWriter);
        }

        /// <summary>
        /// conflictResolution is passed through unchanged; this wrapper does not check or resolve
        /// name clashes itself.
        /// </summary>
        public Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem[] Move(string[] itemIds, string destinationId, ConflictResolution conflictResolution, Fields[] fields)
        {
            return this.Service.Move(itemIds, destinationId, conflictResolution, fields);
        }

        public string BeginMove(string[] itemIds, string destinationId, ConflictResolution conflictResolution, Fields[] fields)
        {
            return this.Service.BeginMove(itemIds, destinationId, conflictResolution, fields);
        }

        public Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem[] EndMove(string jobId)
        {
            return this.Service.EndMove(jobId);
        }

        /// <summary>
        /// Copy mirrors Move in signature, with BeginCopy returning a job id for EndCopy.
        /// </summary>
        public Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem[] Copy(string[] itemIds, string destinationId, ConflictResolution conflictResolution, Fields[] fields)
        {
            return this.Service.Copy(itemIds, destinationId, conflictResolution, fields);
        }

        public string BeginCopy(string[] itemIds, string destinationId, ConflictResolution conflictResolution, Fields[] fields)
        {
            return this.Service.BeginCopy(itemIds, destinationId, conflictResolution, fields);
        }

        public Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem[] EndCopy(string jobId)
        {
            return this.Service.EndCopy(jobId);
        }

        /// <summary>
        /// ListFavoritedItems takes only the fields to load, and SetFavoritedItem returns the item
        /// the service sends back.
        /// </summary>
        public Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem[] ListFavoritedItems(Fields[] fields)
        {
            return this.Service.ListFavoritedItems(fields);
        }

        public Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem SetFavoritedItem(string itemId, bool isFavorite)
        {
            return this.Service.SetFavoritedItem(itemId, isFavorite);
        }
    }
}
