namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The WCF client of the TcsLibraryService: each operation as a method taking and returning its parts.</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    internal partial class TcsLibraryServiceClient : System.ServiceModel.ClientBase<TcsLibraryService>, TcsLibraryService
    {
        public TcsLibraryServiceClient()
        {
        }

        public TcsLibraryServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getAccountItemsResponse TcsLibraryService.getAccountItems(getAccountItems request) {
            return base.Channel.getAccountItems(request);
        }

        public menuItemDTO[] getAccountItems() {
            return ((TcsLibraryService)(this)).getAccountItems(new getAccountItems()).@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getAccountItemsResponse> TcsLibraryService.getAccountItemsAsync(getAccountItems request) {
            return base.Channel.getAccountItemsAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getItemsResponse TcsLibraryService.getItems(getItems request) {
            return base.Channel.getItems(request);
        }

        public librarySidebarCategory[] getItems() {
            return ((TcsLibraryService)(this)).getItems(new getItems()).@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getItemsResponse> TcsLibraryService.getItemsAsync(getItems request) {
            return base.Channel.getItemsAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        sharedByMeResponse TcsLibraryService.sharedByMe(sharedByMe request) {
            return base.Channel.sharedByMe(request);
        }

        public LibraryItem[] sharedByMe(Fields[] fields) {
            return ((TcsLibraryService)(this)).sharedByMe(new sharedByMe(fields)).@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<sharedByMeResponse> TcsLibraryService.sharedByMeAsync(sharedByMe request) {
            return base.Channel.sharedByMeAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        sharedWithMeResponse TcsLibraryService.sharedWithMe(sharedWithMe request) {
            return base.Channel.sharedWithMe(request);
        }

        public LibraryItem[] sharedWithMe(Fields[] fields) {
            return ((TcsLibraryService)(this)).sharedWithMe(new sharedWithMe(fields)).@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<sharedWithMeResponse> TcsLibraryService.sharedWithMeAsync(sharedWithMe request) {
            return base.Channel.sharedWithMeAsync(request);
        }
    }
}
