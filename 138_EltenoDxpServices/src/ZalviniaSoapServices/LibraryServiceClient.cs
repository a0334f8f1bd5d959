namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    using System.Diagnostics;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.Threading.Tasks;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    internal class LibraryServiceClient : System.ServiceModel.ClientBase<LibraryService>, LibraryService {
        
        public LibraryServiceClient() : 
                base(LibraryServiceClient.GetDefaultBinding(), LibraryServiceClient.GetDefaultEndpointAddress()) {
            this.Endpoint.Name = EndpointConfiguration.LibraryServicePort.ToString();
        }
        
        public LibraryServiceClient(EndpointConfiguration endpointConfiguration) : 
                base(LibraryServiceClient.GetBindingForEndpoint(endpointConfiguration), LibraryServiceClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public LibraryServiceClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(LibraryServiceClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public LibraryServiceClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(LibraryServiceClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public LibraryServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        copyItemsResponse LibraryService.copyItems(copyItems request) {
            return base.Channel.copyItems(request);
        }
        
        public LibraryItem[] copyItems(string[] items, string destination, ConflictResolution conflictResolution, Fields[] fields) {
            copyItems inValue = new copyItems();
            inValue.items = items;
            inValue.destination = destination;
            inValue.conflictResolution = conflictResolution;
            inValue.fields = fields;
            copyItemsResponse retVal = ((LibraryService)(this)).copyItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<copyItemsResponse> LibraryService.copyItemsAsync(copyItems request) {
            return base.Channel.copyItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<copyItemsResponse> copyItemsAsync(string[] items, string destination, ConflictResolution conflictResolution, Fields[] fields) {
            copyItems inValue = new copyItems();
            inValue.items = items;
            inValue.destination = destination;
            inValue.conflictResolution = conflictResolution;
            inValue.fields = fields;
            return ((LibraryService)(this)).copyItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        jobStatusResponse LibraryService.jobStatus(jobStatus request) {
            return base.Channel.jobStatus(request);
        }
        
        public string jobStatus(string jobId) {
            jobStatus inValue = new jobStatus();
            inValue.jobId = jobId;
            jobStatusResponse retVal = ((LibraryService)(this)).jobStatus(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<jobStatusResponse> LibraryService.jobStatusAsync(jobStatus request) {
            return base.Channel.jobStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<jobStatusResponse> jobStatusAsync(string jobId) {
            jobStatus inValue = new jobStatus();
            inValue.jobId = jobId;
            return ((LibraryService)(this)).jobStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        saveItemResponse LibraryService.saveItem(saveItem request) {
            return base.Channel.saveItem(request);
        }
        
        public LibraryItem saveItem(LibraryItem item, string attachmentID, Fields[] fields) {
            saveItem inValue = new saveItem();
            inValue.item = item;
            inValue.attachmentID = attachmentID;
            inValue.fields = fields;
            saveItemResponse retVal = ((LibraryService)(this)).saveItem(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<saveItemResponse> LibraryService.saveItemAsync(saveItem request) {
            return base.Channel.saveItemAsync(request);
        }
        
        public System.Threading.Tasks.Task<saveItemResponse> saveItemAsync(LibraryItem item, string attachmentID, Fields[] fields) {
            saveItem inValue = new saveItem();
            inValue.item = item;
            inValue.attachmentID = attachmentID;
            inValue.fields = fields;
            return ((LibraryService)(this)).saveItemAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setLibraryFavoriteResponse LibraryService.setLibraryFavorite(setLibraryFavorite request) {
            return base.Channel.setLibraryFavorite(request);
        }
        
        public LibraryItem setLibraryFavorite(string item, bool isFavorite) {
            setLibraryFavorite inValue = new setLibraryFavorite();
            inValue.item = item;
            inValue.isFavorite = isFavorite;
            setLibraryFavoriteResponse retVal = ((LibraryService)(this)).setLibraryFavorite(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<setLibraryFavoriteResponse> LibraryService.setLibraryFavoriteAsync(setLibraryFavorite request) {
            return base.Channel.setLibraryFavoriteAsync(request);
        }
        
        public System.Threading.Tasks.Task<setLibraryFavoriteResponse> setLibraryFavoriteAsync(string item, bool isFavorite) {
            setLibraryFavorite inValue = new setLibraryFavorite();
            inValue.item = item;
            inValue.isFavorite = isFavorite;
            return ((LibraryService)(this)).setLibraryFavoriteAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        beginSearchResponse LibraryService.beginSearch(beginSearch request) {
            return base.Channel.beginSearch(request);
        }
        
        public string beginSearch(SearchParameters parameters, Fields[] fields) {
            beginSearch inValue = new beginSearch();
            inValue.parameters = parameters;
            inValue.fields = fields;
            beginSearchResponse retVal = ((LibraryService)(this)).beginSearch(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<beginSearchResponse> LibraryService.beginSearchAsync(beginSearch request) {
            return base.Channel.beginSearchAsync(request);
        }
        
        public System.Threading.Tasks.Task<beginSearchResponse> beginSearchAsync(SearchParameters parameters, Fields[] fields) {
            beginSearch inValue = new beginSearch();
            inValue.parameters = parameters;
            inValue.fields = fields;
            return ((LibraryService)(this)).beginSearchAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        endTryDeleteItemsResponse LibraryService.endTryDeleteItems(endTryDeleteItems request) {
            return base.Channel.endTryDeleteItems(request);
        }
        
        public bool endTryDeleteItems(string jobId) {
            endTryDeleteItems inValue = new endTryDeleteItems();
            inValue.jobId = jobId;
            endTryDeleteItemsResponse retVal = ((LibraryService)(this)).endTryDeleteItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<endTryDeleteItemsResponse> LibraryService.endTryDeleteItemsAsync(endTryDeleteItems request) {
            return base.Channel.endTryDeleteItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<endTryDeleteItemsResponse> endTryDeleteItemsAsync(string jobId) {
            endTryDeleteItems inValue = new endTryDeleteItems();
            inValue.jobId = jobId;
            return ((LibraryService)(this)).endTryDeleteItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        endLoadItemsResponse LibraryService.endLoadItems(endLoadItems request) {
            return base.Channel.endLoadItems(request);
        }
        
        public LibraryItem[] endLoadItems(string jobId) {
            endLoadItems inValue = new endLoadItems();
            inValue.jobId = jobId;
            endLoadItemsResponse retVal = ((LibraryService)(this)).endLoadItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<endLoadItemsResponse> LibraryService.endLoadItemsAsync(endLoadItems request) {
            return base.Channel.endLoadItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<endLoadItemsResponse> endLoadItemsAsync(string jobId) {
            endLoadItems inValue = new endLoadItems();
            inValue.jobId = jobId;
            return ((LibraryService)(this)).endLoadItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        beginTryDeleteItemsResponse LibraryService.beginTryDeleteItems(beginTryDeleteItems request) {
            return base.Channel.beginTryDeleteItems(request);
        }
        
        public string beginTryDeleteItems(string[] items) {
            beginTryDeleteItems inValue = new beginTryDeleteItems();
            inValue.items = items;
            beginTryDeleteItemsResponse retVal = ((LibraryService)(this)).beginTryDeleteItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<beginTryDeleteItemsResponse> LibraryService.beginTryDeleteItemsAsync(beginTryDeleteItems request) {
            return base.Channel.beginTryDeleteItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<beginTryDeleteItemsResponse> beginTryDeleteItemsAsync(string[] items) {
            beginTryDeleteItems inValue = new beginTryDeleteItems();
            inValue.items = items;
            return ((LibraryService)(this)).beginTryDeleteItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        cancelJobResponse LibraryService.cancelJob(cancelJob request) {
            return base.Channel.cancelJob(request);
        }
        
        public bool cancelJob(string jobId) {
            cancelJob inValue = new cancelJob();
            inValue.jobId = jobId;
            cancelJobResponse retVal = ((LibraryService)(this)).cancelJob(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<cancelJobResponse> LibraryService.cancelJobAsync(cancelJob request) {
            return base.Channel.cancelJobAsync(request);
        }
        
        public System.Threading.Tasks.Task<cancelJobResponse> cancelJobAsync(string jobId) {
            cancelJob inValue = new cancelJob();
            inValue.jobId = jobId;
            return ((LibraryService)(this)).cancelJobAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        beginCopyItemsResponse LibraryService.beginCopyItems(beginCopyItems request) {
            return base.Channel.beginCopyItems(request);
        }
        
        public string beginCopyItems(string[] items, string destination, ConflictResolution conflictResolution, Fields[] fields) {
            beginCopyItems inValue = new beginCopyItems();
            inValue.items = items;
            inValue.destination = destination;
            inValue.conflictResolution = conflictResolution;
            inValue.fields = fields;
            beginCopyItemsResponse retVal = ((LibraryService)(this)).beginCopyItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<beginCopyItemsResponse> LibraryService.beginCopyItemsAsync(beginCopyItems request) {
            return base.Channel.beginCopyItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<beginCopyItemsResponse> beginCopyItemsAsync(string[] items, string destination, ConflictResolution conflictResolution, Fields[] fields) {
            beginCopyItems inValue = new beginCopyItems();
            inValue.items = items;
            inValue.destination = destination;
            inValue.conflictResolution = conflictResolution;
            inValue.fields = fields;
            return ((LibraryService)(this)).beginCopyItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        loadTypesResponse LibraryService.loadTypes(loadTypes request) {
            return base.Channel.loadTypes(request);
        }
        
        public ItemType[] loadTypes(string[] labels) {
            loadTypes inValue = new loadTypes();
            inValue.labels = labels;
            loadTypesResponse retVal = ((LibraryService)(this)).loadTypes(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<loadTypesResponse> LibraryService.loadTypesAsync(loadTypes request) {
            return base.Channel.loadTypesAsync(request);
        }
        
        public System.Threading.Tasks.Task<loadTypesResponse> loadTypesAsync(string[] labels) {
            loadTypes inValue = new loadTypes();
            inValue.labels = labels;
            return ((LibraryService)(this)).loadTypesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        beginLoadContentResponse LibraryService.beginLoadContent(beginLoadContent request) {
            return base.Channel.beginLoadContent(request);
        }
        
        public string beginLoadContent(string item) {
            beginLoadContent inValue = new beginLoadContent();
            inValue.item = item;
            beginLoadContentResponse retVal = ((LibraryService)(this)).beginLoadContent(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<beginLoadContentResponse> LibraryService.beginLoadContentAsync(beginLoadContent request) {
            return base.Channel.beginLoadContentAsync(request);
        }
        
        public System.Threading.Tasks.Task<beginLoadContentResponse> beginLoadContentAsync(string item) {
            beginLoadContent inValue = new beginLoadContent();
            inValue.item = item;
            return ((LibraryService)(this)).beginLoadContentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        listDependentItemsResponse LibraryService.listDependentItems(listDependentItems request) {
            return base.Channel.listDependentItems(request);
        }
        
        public DependentItemsKeyValuePair[] listDependentItems(string[] items, ItemType[] types, Fields[] fields) {
            listDependentItems inValue = new listDependentItems();
            inValue.items = items;
            inValue.types = types;
            inValue.fields = fields;
            listDependentItemsResponse retVal = ((LibraryService)(this)).listDependentItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<listDependentItemsResponse> LibraryService.listDependentItemsAsync(listDependentItems request) {
            return base.Channel.listDependentItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<listDependentItemsResponse> listDependentItemsAsync(string[] items, ItemType[] types, Fields[] fields) {
            listDependentItems inValue = new listDependentItems();
            inValue.items = items;
            inValue.types = types;
            inValue.fields = fields;
            return ((LibraryService)(this)).listDependentItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        searchResponse LibraryService.search(SearchRequest request) {
            return base.Channel.search(request);
        }
        
        public LibraryItem[] search(SearchParameters parameters, Fields[] fields) {
            SearchRequest inValue = new SearchRequest();
            inValue.parameters = parameters;
            inValue.fields = fields;
            searchResponse retVal = ((LibraryService)(this)).search(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<searchResponse> LibraryService.searchAsync(SearchRequest request) {
            return base.Channel.searchAsync(request);
        }
        
        public System.Threading.Tasks.Task<searchResponse> searchAsync(SearchParameters parameters, Fields[] fields) {
            SearchRequest inValue = new SearchRequest();
            inValue.parameters = parameters;
            inValue.fields = fields;
            return ((LibraryService)(this)).searchAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        listRemappedDependenciesResponse LibraryService.listRemappedDependencies(listRemappedDependencies request) {
            return base.Channel.listRemappedDependencies(request);
        }
        
        public StringKeyValuePair[] listRemappedDependencies(string item) {
            listRemappedDependencies inValue = new listRemappedDependencies();
            inValue.item = item;
            listRemappedDependenciesResponse retVal = ((LibraryService)(this)).listRemappedDependencies(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<listRemappedDependenciesResponse> LibraryService.listRemappedDependenciesAsync(listRemappedDependencies request) {
            return base.Channel.listRemappedDependenciesAsync(request);
        }
        
        public System.Threading.Tasks.Task<listRemappedDependenciesResponse> listRemappedDependenciesAsync(string item) {
            listRemappedDependencies inValue = new listRemappedDependencies();
            inValue.item = item;
            return ((LibraryService)(this)).listRemappedDependenciesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        moveItemsResponse LibraryService.moveItems(moveItems request) {
            return base.Channel.moveItems(request);
        }
        
        public LibraryItem[] moveItems(string[] items, string destination, ConflictResolution conflictResolution, Fields[] fields) {
            moveItems inValue = new moveItems();
            inValue.items = items;
            inValue.destination = destination;
            inValue.conflictResolution = conflictResolution;
            inValue.fields = fields;
            moveItemsResponse retVal = ((LibraryService)(this)).moveItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<moveItemsResponse> LibraryService.moveItemsAsync(moveItems request) {
            return base.Channel.moveItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<moveItemsResponse> moveItemsAsync(string[] items, string destination, ConflictResolution conflictResolution, Fields[] fields) {
            moveItems inValue = new moveItems();
            inValue.items = items;
            inValue.destination = destination;
            inValue.conflictResolution = conflictResolution;
            inValue.fields = fields;
            return ((LibraryService)(this)).moveItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        loadContentResponse LibraryService.loadContent(loadContent request) {
            return base.Channel.loadContent(request);
        }
        
        public string loadContent(string item) {
            loadContent inValue = new loadContent();
            inValue.item = item;
            loadContentResponse retVal = ((LibraryService)(this)).loadContent(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<loadContentResponse> LibraryService.loadContentAsync(loadContent request) {
            return base.Channel.loadContentAsync(request);
        }
        
        public System.Threading.Tasks.Task<loadContentResponse> loadContentAsync(string item) {
            loadContent inValue = new loadContent();
            inValue.item = item;
            return ((LibraryService)(this)).loadContentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        loadModifiedResponse LibraryService.loadModified(loadModified request) {
            return base.Channel.loadModified(request);
        }
        
        public GuidDateKeyValuePair[] loadModified(string[] items) {
            loadModified inValue = new loadModified();
            inValue.items = items;
            loadModifiedResponse retVal = ((LibraryService)(this)).loadModified(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<loadModifiedResponse> LibraryService.loadModifiedAsync(loadModified request) {
            return base.Channel.loadModifiedAsync(request);
        }
        
        public System.Threading.Tasks.Task<loadModifiedResponse> loadModifiedAsync(string[] items) {
            loadModified inValue = new loadModified();
            inValue.items = items;
            return ((LibraryService)(this)).loadModifiedAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        endLoadContentResponse LibraryService.endLoadContent(endLoadContent request) {
            return base.Channel.endLoadContent(request);
        }
        
        public string endLoadContent(string jobId) {
            endLoadContent inValue = new endLoadContent();
            inValue.jobId = jobId;
            endLoadContentResponse retVal = ((LibraryService)(this)).endLoadContent(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<endLoadContentResponse> LibraryService.endLoadContentAsync(endLoadContent request) {
            return base.Channel.endLoadContentAsync(request);
        }
        
        public System.Threading.Tasks.Task<endLoadContentResponse> endLoadContentAsync(string jobId) {
            endLoadContent inValue = new endLoadContent();
            inValue.jobId = jobId;
            return ((LibraryService)(this)).endLoadContentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        loadVisibleTypesResponse LibraryService.loadVisibleTypes(loadVisibleTypes request) {
            return base.Channel.loadVisibleTypes(request);
        }
        
        public VisibleTypesKeyValuePair[] loadVisibleTypes(string[] purposes) {
            loadVisibleTypes inValue = new loadVisibleTypes();
            inValue.purposes = purposes;
            loadVisibleTypesResponse retVal = ((LibraryService)(this)).loadVisibleTypes(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<loadVisibleTypesResponse> LibraryService.loadVisibleTypesAsync(loadVisibleTypes request) {
            return base.Channel.loadVisibleTypesAsync(request);
        }
        
        public System.Threading.Tasks.Task<loadVisibleTypesResponse> loadVisibleTypesAsync(string[] purposes) {
            loadVisibleTypes inValue = new loadVisibleTypes();
            inValue.purposes = purposes;
            return ((LibraryService)(this)).loadVisibleTypesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        beginMoveItemsResponse LibraryService.beginMoveItems(beginMoveItems request) {
            return base.Channel.beginMoveItems(request);
        }
        
        public string beginMoveItems(string[] items, string destination, ConflictResolution conflictResolution, Fields[] fields) {
            beginMoveItems inValue = new beginMoveItems();
            inValue.items = items;
            inValue.destination = destination;
            inValue.conflictResolution = conflictResolution;
            inValue.fields = fields;
            beginMoveItemsResponse retVal = ((LibraryService)(this)).beginMoveItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<beginMoveItemsResponse> LibraryService.beginMoveItemsAsync(beginMoveItems request) {
            return base.Channel.beginMoveItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<beginMoveItemsResponse> beginMoveItemsAsync(string[] items, string destination, ConflictResolution conflictResolution, Fields[] fields) {
            beginMoveItems inValue = new beginMoveItems();
            inValue.items = items;
            inValue.destination = destination;
            inValue.conflictResolution = conflictResolution;
            inValue.fields = fields;
            return ((LibraryService)(this)).beginMoveItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        guidToPathResponse LibraryService.guidToPath(guidToPath request) {
            return base.Channel.guidToPath(request);
        }
        
        public string guidToPath(string item) {
            guidToPath inValue = new guidToPath();
            inValue.item = item;
            guidToPathResponse retVal = ((LibraryService)(this)).guidToPath(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<guidToPathResponse> LibraryService.guidToPathAsync(guidToPath request) {
            return base.Channel.guidToPathAsync(request);
        }
        
        public System.Threading.Tasks.Task<guidToPathResponse> guidToPathAsync(string item) {
            guidToPath inValue = new guidToPath();
            inValue.item = item;
            return ((LibraryService)(this)).guidToPathAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        pathToGuidResponse LibraryService.pathToGuid(pathToGuid request) {
            return base.Channel.pathToGuid(request);
        }
        
        public string pathToGuid(string path, ItemType type) {
            pathToGuid inValue = new pathToGuid();
            inValue.path = path;
            inValue.type = type;
            pathToGuidResponse retVal = ((LibraryService)(this)).pathToGuid(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<pathToGuidResponse> LibraryService.pathToGuidAsync(pathToGuid request) {
            return base.Channel.pathToGuidAsync(request);
        }
        
        public System.Threading.Tasks.Task<pathToGuidResponse> pathToGuidAsync(string path, ItemType type) {
            pathToGuid inValue = new pathToGuid();
            inValue.path = path;
            inValue.type = type;
            return ((LibraryService)(this)).pathToGuidAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        endMoveItemsResponse LibraryService.endMoveItems(endMoveItems request) {
            return base.Channel.endMoveItems(request);
        }
        
        public LibraryItem[] endMoveItems(string jobId) {
            endMoveItems inValue = new endMoveItems();
            inValue.jobId = jobId;
            endMoveItemsResponse retVal = ((LibraryService)(this)).endMoveItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<endMoveItemsResponse> LibraryService.endMoveItemsAsync(endMoveItems request) {
            return base.Channel.endMoveItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<endMoveItemsResponse> endMoveItemsAsync(string jobId) {
            endMoveItems inValue = new endMoveItems();
            inValue.jobId = jobId;
            return ((LibraryService)(this)).endMoveItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        beginDeleteItemsResponse LibraryService.beginDeleteItems(beginDeleteItems request) {
            return base.Channel.beginDeleteItems(request);
        }
        
        public string beginDeleteItems(string[] items) {
            beginDeleteItems inValue = new beginDeleteItems();
            inValue.items = items;
            beginDeleteItemsResponse retVal = ((LibraryService)(this)).beginDeleteItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<beginDeleteItemsResponse> LibraryService.beginDeleteItemsAsync(beginDeleteItems request) {
            return base.Channel.beginDeleteItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<beginDeleteItemsResponse> beginDeleteItemsAsync(string[] items) {
            beginDeleteItems inValue = new beginDeleteItems();
            inValue.items = items;
            return ((LibraryService)(this)).beginDeleteItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        loadItemsResponse LibraryService.loadItems(loadItems request) {
            return base.Channel.loadItems(request);
        }
        
        public LibraryItem[] loadItems(string[] items, Fields[] fields) {
            loadItems inValue = new loadItems();
            inValue.items = items;
            inValue.fields = fields;
            loadItemsResponse retVal = ((LibraryService)(this)).loadItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<loadItemsResponse> LibraryService.loadItemsAsync(loadItems request) {
            return base.Channel.loadItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<loadItemsResponse> loadItemsAsync(string[] items, Fields[] fields) {
            loadItems inValue = new loadItems();
            inValue.items = items;
            inValue.fields = fields;
            return ((LibraryService)(this)).loadItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        listFavoritesResponse LibraryService.listFavorites(listFavorites request) {
            return base.Channel.listFavorites(request);
        }
        
        public LibraryItem[] listFavorites(Fields[] fields) {
            listFavorites inValue = new listFavorites();
            inValue.fields = fields;
            listFavoritesResponse retVal = ((LibraryService)(this)).listFavorites(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<listFavoritesResponse> LibraryService.listFavoritesAsync(listFavorites request) {
            return base.Channel.listFavoritesAsync(request);
        }
        
        public System.Threading.Tasks.Task<listFavoritesResponse> listFavoritesAsync(Fields[] fields) {
            listFavorites inValue = new listFavorites();
            inValue.fields = fields;
            return ((LibraryService)(this)).listFavoritesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        endSearchResponse LibraryService.endSearch(endSearch request) {
            return base.Channel.endSearch(request);
        }
        
        public LibraryItem[] endSearch(string jobId) {
            endSearch inValue = new endSearch();
            inValue.jobId = jobId;
            endSearchResponse retVal = ((LibraryService)(this)).endSearch(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<endSearchResponse> LibraryService.endSearchAsync(endSearch request) {
            return base.Channel.endSearchAsync(request);
        }
        
        public System.Threading.Tasks.Task<endSearchResponse> endSearchAsync(string jobId) {
            endSearch inValue = new endSearch();
            inValue.jobId = jobId;
            return ((LibraryService)(this)).endSearchAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        beginSaveItemResponse LibraryService.beginSaveItem(beginSaveItem request) {
            return base.Channel.beginSaveItem(request);
        }
        
        public string beginSaveItem(LibraryItem item, string attachmentID, Fields[] fields) {
            beginSaveItem inValue = new beginSaveItem();
            inValue.item = item;
            inValue.attachmentID = attachmentID;
            inValue.fields = fields;
            beginSaveItemResponse retVal = ((LibraryService)(this)).beginSaveItem(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<beginSaveItemResponse> LibraryService.beginSaveItemAsync(beginSaveItem request) {
            return base.Channel.beginSaveItemAsync(request);
        }
        
        public System.Threading.Tasks.Task<beginSaveItemResponse> beginSaveItemAsync(LibraryItem item, string attachmentID, Fields[] fields) {
            beginSaveItem inValue = new beginSaveItem();
            inValue.item = item;
            inValue.attachmentID = attachmentID;
            inValue.fields = fields;
            return ((LibraryService)(this)).beginSaveItemAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        beginLoadItemsResponse LibraryService.beginLoadItems(beginLoadItems request) {
            return base.Channel.beginLoadItems(request);
        }
        
        public string beginLoadItems(string[] items, Fields[] fields) {
            beginLoadItems inValue = new beginLoadItems();
            inValue.items = items;
            inValue.fields = fields;
            beginLoadItemsResponse retVal = ((LibraryService)(this)).beginLoadItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<beginLoadItemsResponse> LibraryService.beginLoadItemsAsync(beginLoadItems request) {
            return base.Channel.beginLoadItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<beginLoadItemsResponse> beginLoadItemsAsync(string[] items, Fields[] fields) {
            beginLoadItems inValue = new beginLoadItems();
            inValue.items = items;
            inValue.fields = fields;
            return ((LibraryService)(this)).beginLoadItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        endCopyItemsResponse LibraryService.endCopyItems(endCopyItems request) {
            return base.Channel.endCopyItems(request);
        }
        
        public LibraryItem[] endCopyItems(string jobId) {
            endCopyItems inValue = new endCopyItems();
            inValue.jobId = jobId;
            endCopyItemsResponse retVal = ((LibraryService)(this)).endCopyItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<endCopyItemsResponse> LibraryService.endCopyItemsAsync(endCopyItems request) {
            return base.Channel.endCopyItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<endCopyItemsResponse> endCopyItemsAsync(string jobId) {
            endCopyItems inValue = new endCopyItems();
            inValue.jobId = jobId;
            return ((LibraryService)(this)).endCopyItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        endSaveItemResponse LibraryService.endSaveItem(endSaveItem request) {
            return base.Channel.endSaveItem(request);
        }
        
        public LibraryItem endSaveItem(string jobId) {
            endSaveItem inValue = new endSaveItem();
            inValue.jobId = jobId;
            endSaveItemResponse retVal = ((LibraryService)(this)).endSaveItem(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<endSaveItemResponse> LibraryService.endSaveItemAsync(endSaveItem request) {
            return base.Channel.endSaveItemAsync(request);
        }
        
        public System.Threading.Tasks.Task<endSaveItemResponse> endSaveItemAsync(string jobId) {
            endSaveItem inValue = new endSaveItem();
            inValue.jobId = jobId;
            return ((LibraryService)(this)).endSaveItemAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        deleteItemsResponse LibraryService.deleteItems(deleteItems request) {
            return base.Channel.deleteItems(request);
        }
        
        public void deleteItems(string[] items) {
            deleteItems inValue = new deleteItems();
            inValue.items = items;
            deleteItemsResponse retVal = ((LibraryService)(this)).deleteItems(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<deleteItemsResponse> LibraryService.deleteItemsAsync(deleteItems request) {
            return base.Channel.deleteItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<deleteItemsResponse> deleteItemsAsync(string[] items) {
            deleteItems inValue = new deleteItems();
            inValue.items = items;
            return ((LibraryService)(this)).deleteItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        tryDeleteItemsResponse LibraryService.tryDeleteItems(tryDeleteItems request) {
            return base.Channel.tryDeleteItems(request);
        }
        
        public bool tryDeleteItems(string[] items) {
            tryDeleteItems inValue = new tryDeleteItems();
            inValue.items = items;
            tryDeleteItemsResponse retVal = ((LibraryService)(this)).tryDeleteItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<tryDeleteItemsResponse> LibraryService.tryDeleteItemsAsync(tryDeleteItems request) {
            return base.Channel.tryDeleteItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<tryDeleteItemsResponse> tryDeleteItemsAsync(string[] items) {
            tryDeleteItems inValue = new tryDeleteItems();
            inValue.items = items;
            return ((LibraryService)(this)).tryDeleteItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        listChildrenResponse LibraryService.listChildren(listChildren request) {
            return base.Channel.listChildren(request);
        }
        
        public LibraryItem[] listChildren(string parent, ItemType[] types, Fields[] fields) {
            listChildren inValue = new listChildren();
            inValue.parent = parent;
            inValue.types = types;
            inValue.fields = fields;
            listChildrenResponse retVal = ((LibraryService)(this)).listChildren(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<listChildrenResponse> LibraryService.listChildrenAsync(listChildren request) {
            return base.Channel.listChildrenAsync(request);
        }
        
        public System.Threading.Tasks.Task<listChildrenResponse> listChildrenAsync(string parent, ItemType[] types, Fields[] fields) {
            listChildren inValue = new listChildren();
            inValue.parent = parent;
            inValue.types = types;
            inValue.fields = fields;
            return ((LibraryService)(this)).listChildrenAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        endDeleteItemsResponse LibraryService.endDeleteItems(endDeleteItems request) {
            return base.Channel.endDeleteItems(request);
        }
        
        public void endDeleteItems(string jobId) {
            endDeleteItems inValue = new endDeleteItems();
            inValue.jobId = jobId;
            endDeleteItemsResponse retVal = ((LibraryService)(this)).endDeleteItems(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<endDeleteItemsResponse> LibraryService.endDeleteItemsAsync(endDeleteItems request) {
            return base.Channel.endDeleteItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<endDeleteItemsResponse> endDeleteItemsAsync(string jobId) {
            endDeleteItems inValue = new endDeleteItems();
            inValue.jobId = jobId;
            return ((LibraryService)(this)).endDeleteItemsAsync(inValue);
        }

        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.LibraryServicePort)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.LibraryServicePort)) {
                return new System.ServiceModel.EndpointAddress("http://localhost:8080/elteno/ws/LibraryService");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            return LibraryServiceClient.GetBindingForEndpoint(EndpointConfiguration.LibraryServicePort);
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            return LibraryServiceClient.GetEndpointAddress(EndpointConfiguration.LibraryServicePort);
        }
        
        public enum EndpointConfiguration {
            
            LibraryServicePort,
        }
    }
}
