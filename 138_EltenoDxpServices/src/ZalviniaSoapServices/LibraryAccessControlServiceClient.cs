namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The WCF client of the LibraryAccessControlService: each operation as a method taking and returning its parts.</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    internal partial class LibraryAccessControlServiceClient : System.ServiceModel.ClientBase<LibraryAccessControlService>, LibraryAccessControlService
    {
        public LibraryAccessControlServiceClient()
        {
        }

        public LibraryAccessControlServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Elteno.Dxp.Services.ZalviniaSoapServices.clearAllPermissionsResponse LibraryAccessControlService.clearAllPermissions(Elteno.Dxp.Services.ZalviniaSoapServices.clearAllPermissions request) {
            return base.Channel.clearAllPermissions(request);
        }


        public void clearAllPermissions(string item, bool recursive) {
            clearAllPermissions inValue = new clearAllPermissions();
            inValue.@item = item;
            inValue.@recursive = recursive;
            clearAllPermissionsResponse retVal = ((LibraryAccessControlService)(this)).clearAllPermissions(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.clearAllPermissionsResponse> LibraryAccessControlService.clearAllPermissionsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.clearAllPermissions request) {
            return base.Channel.clearAllPermissionsAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Elteno.Dxp.Services.ZalviniaSoapServices.getEffectivePermissionsResponse LibraryAccessControlService.getEffectivePermissions(Elteno.Dxp.Services.ZalviniaSoapServices.getEffectivePermissions request) {
            return base.Channel.getEffectivePermissions(request);
        }


        public AccessControlEntry[] getEffectivePermissions(string item) {
            getEffectivePermissions inValue = new getEffectivePermissions();
            inValue.@item = item;
            getEffectivePermissionsResponse retVal = ((LibraryAccessControlService)(this)).getEffectivePermissions(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getEffectivePermissionsResponse> LibraryAccessControlService.getEffectivePermissionsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getEffectivePermissions request) {
            return base.Channel.getEffectivePermissionsAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Elteno.Dxp.Services.ZalviniaSoapServices.setPermissionsResponse LibraryAccessControlService.setPermissions(Elteno.Dxp.Services.ZalviniaSoapServices.setPermissions request) {
            return base.Channel.setPermissions(request);
        }


        public void setPermissions(string item, AccessControlEntry[] aces) {
            setPermissions inValue = new setPermissions();
            inValue.@item = item;
            inValue.@aces = aces;
            setPermissionsResponse retVal = ((LibraryAccessControlService)(this)).setPermissions(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.setPermissionsResponse> LibraryAccessControlService.setPermissionsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.setPermissions request) {
            return base.Channel.setPermissionsAsync(request);
        }
    }
}
