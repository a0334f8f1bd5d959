namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The WCF client of the LibraryImportExportService: each operation as a method taking and returning its parts.</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    internal partial class LibraryImportExportServiceClient : System.ServiceModel.ClientBase<LibraryImportExportService>, LibraryImportExportService
    {
        public LibraryImportExportServiceClient()
        {
        }

        public LibraryImportExportServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Elteno.Dxp.Services.ZalviniaSoapServices.listServerDirectoryResponse LibraryImportExportService.listServerDirectory(Elteno.Dxp.Services.ZalviniaSoapServices.listServerDirectory request) {
            return base.Channel.listServerDirectory(request);
        }


        public ListDirectoryResponse listServerDirectory(string path) {
            listServerDirectory inValue = new listServerDirectory();
            inValue.@path = path;
            listServerDirectoryResponse retVal = ((LibraryImportExportService)(this)).listServerDirectory(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.listServerDirectoryResponse> LibraryImportExportService.listServerDirectoryAsync(Elteno.Dxp.Services.ZalviniaSoapServices.listServerDirectory request) {
            return base.Channel.listServerDirectoryAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Elteno.Dxp.Services.ZalviniaSoapServices.importItemResponse LibraryImportExportService.importItem(Elteno.Dxp.Services.ZalviniaSoapServices.importItem request) {
            return base.Channel.importItem(request);
        }


        public string importItem(string path, string locationId, ItemType[] itemTypes, ConflictResolution conflictResolution, bool pruneEmptyDirectories, bool includeAccessRights) {
            importItem inValue = new importItem();
            inValue.@path = path;
            inValue.@locationId = locationId;
            inValue.@itemTypes = itemTypes;
            inValue.@conflictResolution = conflictResolution;
            inValue.@pruneEmptyDirectories = pruneEmptyDirectories;
            inValue.@includeAccessRights = includeAccessRights;
            importItemResponse retVal = ((LibraryImportExportService)(this)).importItem(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.importItemResponse> LibraryImportExportService.importItemAsync(Elteno.Dxp.Services.ZalviniaSoapServices.importItem request) {
            return base.Channel.importItemAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Elteno.Dxp.Services.ZalviniaSoapServices.listLogResponse LibraryImportExportService.listLog(Elteno.Dxp.Services.ZalviniaSoapServices.listLog request) {
            return base.Channel.listLog(request);
        }


        public string[] listLog(string id) {
            listLog inValue = new listLog();
            inValue.@id = id;
            listLogResponse retVal = ((LibraryImportExportService)(this)).listLog(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.listLogResponse> LibraryImportExportService.listLogAsync(Elteno.Dxp.Services.ZalviniaSoapServices.listLog request) {
            return base.Channel.listLogAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Elteno.Dxp.Services.ZalviniaSoapServices.exportItemResponse LibraryImportExportService.exportItem(Elteno.Dxp.Services.ZalviniaSoapServices.exportItem request) {
            return base.Channel.exportItem(request);
        }


        public string exportItem(string path, string locationId, ItemType[] itemTypes, bool includeAccessRights) {
            exportItem inValue = new exportItem();
            inValue.@path = path;
            inValue.@locationId = locationId;
            inValue.@itemTypes = itemTypes;
            inValue.@includeAccessRights = includeAccessRights;
            exportItemResponse retVal = ((LibraryImportExportService)(this)).exportItem(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.exportItemResponse> LibraryImportExportService.exportItemAsync(Elteno.Dxp.Services.ZalviniaSoapServices.exportItem request) {
            return base.Channel.exportItemAsync(request);
        }
    }
}
