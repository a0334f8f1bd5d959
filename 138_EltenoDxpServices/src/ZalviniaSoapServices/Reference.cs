namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;
    using System.Threading.Tasks;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="checkForUpdates", WrapperNamespace="http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped=true)]
    internal class checkForUpdates {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string analysisId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.DateTime lastCheck;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool includeAll;
        
        public checkForUpdates() {
        }
        
        public checkForUpdates(string analysisId, System.DateTime lastCheck, bool includeAll) {
            this.analysisId = analysisId;
            this.lastCheck = lastCheck;
            this.includeAll = includeAll;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="checkForUpdatesResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped=true)]
    internal class checkForUpdatesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public BookmarkUpdateCheckResult @return;
        
        public checkForUpdatesResponse() {
        }
        
        public checkForUpdatesResponse(BookmarkUpdateCheckResult @return) {
            this.@return = @return;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal class BookmarkServiceClient : System.ServiceModel.ClientBase<BookmarkService>, BookmarkService {
        
        public enum EndpointConfiguration {
            
            BookmarkServicePort,
        }
        
        public BookmarkServiceClient() : 
                base(GetDefaultBinding(), GetDefaultEndpointAddress()) {
            this.Endpoint.Name = EndpointConfiguration.BookmarkServicePort.ToString();
        }
        
        public BookmarkServiceClient(EndpointConfiguration endpointConfiguration) : 
                base(GetBindingForEndpoint(endpointConfiguration), GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public BookmarkServiceClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public BookmarkServiceClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public BookmarkServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        updateResponse BookmarkService.update(UpdateRequest request) {
            return base.Channel.update(request);
        }
        
        public void update(string analysisId, LibraryItem[] newItems, LibraryItem[] updatedItems, string[] removedItems, string attachmentId) {
            UpdateRequest inValue = new UpdateRequest();
            inValue.analysisId = analysisId;
            inValue.newItems = newItems;
            inValue.updatedItems = updatedItems;
            inValue.removedItems = removedItems;
            inValue.attachmentId = attachmentId;
            updateResponse retVal = ((BookmarkService)(this)).update(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<updateResponse> BookmarkService.updateAsync(UpdateRequest request) {
            return base.Channel.updateAsync(request);
        }
        
        public System.Threading.Tasks.Task<updateResponse> updateAsync(string analysisId, LibraryItem[] newItems, LibraryItem[] updatedItems, string[] removedItems, string attachmentId) {
            UpdateRequest inValue = new UpdateRequest();
            inValue.analysisId = analysisId;
            inValue.newItems = newItems;
            inValue.updatedItems = updatedItems;
            inValue.removedItems = removedItems;
            inValue.attachmentId = attachmentId;
            return ((BookmarkService)(this)).updateAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        loadItemsResponseBookmark BookmarkService.loadItems(loadItemsBookmark request) {
            return base.Channel.loadItems(request);
        }
        
        public BookmarkLoadItemsResult loadItems(string analysisId, string[] ids, bool includeRequiredItems) {
            loadItemsBookmark inValue = new loadItemsBookmark();
            inValue.analysisId = analysisId;
            inValue.ids = ids;
            inValue.includeRequiredItems = includeRequiredItems;
            loadItemsResponseBookmark retVal = ((BookmarkService)(this)).loadItems(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<loadItemsResponseBookmark> BookmarkService.loadItemsAsync(loadItemsBookmark request) {
            return base.Channel.loadItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<loadItemsResponseBookmark> loadItemsAsync(string analysisId, string[] ids, bool includeRequiredItems) {
            loadItemsBookmark inValue = new loadItemsBookmark();
            inValue.analysisId = analysisId;
            inValue.ids = ids;
            inValue.includeRequiredItems = includeRequiredItems;
            return ((BookmarkService)(this)).loadItemsAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        clearBookmarksResponse BookmarkService.clearBookmarks(clearBookmarks request) {
            return base.Channel.clearBookmarks(request);
        }
        
        public void clearBookmarks(string analysisId) {
            clearBookmarks inValue = new clearBookmarks();
            inValue.analysisId = analysisId;
            clearBookmarksResponse retVal = ((BookmarkService)(this)).clearBookmarks(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<clearBookmarksResponse> BookmarkService.clearBookmarksAsync(clearBookmarks request) {
            return base.Channel.clearBookmarksAsync(request);
        }
        
        public System.Threading.Tasks.Task<clearBookmarksResponse> clearBookmarksAsync(string analysisId) {
            clearBookmarks inValue = new clearBookmarks();
            inValue.analysisId = analysisId;
            return ((BookmarkService)(this)).clearBookmarksAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        checkForUpdatesResponse BookmarkService.checkForUpdates(checkForUpdates request) {
            return base.Channel.checkForUpdates(request);
        }
        
        public BookmarkUpdateCheckResult checkForUpdates(string analysisId, System.DateTime lastCheck, bool includeAll) {
            checkForUpdates inValue = new checkForUpdates();
            inValue.analysisId = analysisId;
            inValue.lastCheck = lastCheck;
            inValue.includeAll = includeAll;
            checkForUpdatesResponse retVal = ((BookmarkService)(this)).checkForUpdates(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<checkForUpdatesResponse> BookmarkService.checkForUpdatesAsync(checkForUpdates request) {
            return base.Channel.checkForUpdatesAsync(request);
        }
        
        public System.Threading.Tasks.Task<checkForUpdatesResponse> checkForUpdatesAsync(string analysisId, System.DateTime lastCheck, bool includeAll) {
            checkForUpdates inValue = new checkForUpdates();
            inValue.analysisId = analysisId;
            inValue.lastCheck = lastCheck;
            inValue.includeAll = includeAll;
            return ((BookmarkService)(this)).checkForUpdatesAsync(inValue);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.BookmarkServicePort)) {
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
            if ((endpointConfiguration == EndpointConfiguration.BookmarkServicePort)) {
                return new System.ServiceModel.EndpointAddress("http://soap-server.example/elteno/ws/BookmarkService");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            return BookmarkServiceClient.GetBindingForEndpoint(EndpointConfiguration.BookmarkServicePort);
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            return BookmarkServiceClient.GetEndpointAddress(EndpointConfiguration.BookmarkServicePort);
        }
    }
}
