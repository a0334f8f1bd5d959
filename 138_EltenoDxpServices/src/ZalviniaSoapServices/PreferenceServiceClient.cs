namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The WCF client of the PreferenceService: each operation as a method taking and returning its parts.</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    internal partial class PreferenceServiceClient : System.ServiceModel.ClientBase<PreferenceService>, PreferenceService
    {
        public PreferenceServiceClient()
        {
        }

        public PreferenceServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Elteno.Dxp.Services.ZalviniaSoapServices.getPreferencesResponse PreferenceService.getPreferences(Elteno.Dxp.Services.ZalviniaSoapServices.getPreferences request) {
            return base.Channel.getPreferences(request);
        }


        public Preference[] getPreferences(EltenoPrincipal principal, PreferenceKey[] preferenceKeys) {
            getPreferences inValue = new getPreferences();
            inValue.@principal = principal;
            inValue.@preferenceKeys = preferenceKeys;
            getPreferencesResponse retVal = ((PreferenceService)(this)).getPreferences(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getPreferencesResponse> PreferenceService.getPreferencesAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getPreferences request) {
            return base.Channel.getPreferencesAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Elteno.Dxp.Services.ZalviniaSoapServices.setPreferencesResponse PreferenceService.setPreferences(Elteno.Dxp.Services.ZalviniaSoapServices.setPreferences request) {
            return base.Channel.setPreferences(request);
        }


        public void setPreferences(Preference[] preferences) {
            setPreferences inValue = new setPreferences();
            inValue.@preferences = preferences;
            setPreferencesResponse retVal = ((PreferenceService)(this)).setPreferences(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.setPreferencesResponse> PreferenceService.setPreferencesAsync(Elteno.Dxp.Services.ZalviniaSoapServices.setPreferences request) {
            return base.Channel.setPreferencesAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferenceObjectsResponse PreferenceService.synchronizePreferenceObjects(Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferenceObjects request) {
            return base.Channel.synchronizePreferenceObjects(request);
        }


        public PreferenceObjectDiff synchronizePreferenceObjects(PreferenceObjectDiff request) {
            synchronizePreferenceObjects inValue = new synchronizePreferenceObjects();
            inValue.@request = request;
            synchronizePreferenceObjectsResponse retVal = ((PreferenceService)(this)).synchronizePreferenceObjects(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferenceObjectsResponse> PreferenceService.synchronizePreferenceObjectsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferenceObjects request) {
            return base.Channel.synchronizePreferenceObjectsAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Elteno.Dxp.Services.ZalviniaSoapServices.setPreferenceObjectsResponse PreferenceService.setPreferenceObjects(Elteno.Dxp.Services.ZalviniaSoapServices.setPreferenceObjects request) {
            return base.Channel.setPreferenceObjects(request);
        }


        public void setPreferenceObjects(PreferenceObjectEntry[] preferenceObjects) {
            setPreferenceObjects inValue = new setPreferenceObjects();
            inValue.@preferenceObjects = preferenceObjects;
            setPreferenceObjectsResponse retVal = ((PreferenceService)(this)).setPreferenceObjects(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.setPreferenceObjectsResponse> PreferenceService.setPreferenceObjectsAsync(Elteno.Dxp.Services.ZalviniaSoapServices.setPreferenceObjects request) {
            return base.Channel.setPreferenceObjectsAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferencesResponse PreferenceService.synchronizePreferences(Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferences request) {
            return base.Channel.synchronizePreferences(request);
        }


        public PreferenceDiff synchronizePreferences(PreferenceDiff request) {
            synchronizePreferences inValue = new synchronizePreferences();
            inValue.@request = request;
            synchronizePreferencesResponse retVal = ((PreferenceService)(this)).synchronizePreferences(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferencesResponse> PreferenceService.synchronizePreferencesAsync(Elteno.Dxp.Services.ZalviniaSoapServices.synchronizePreferences request) {
            return base.Channel.synchronizePreferencesAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Elteno.Dxp.Services.ZalviniaSoapServices.setPreferencesForPrincipalResponse PreferenceService.setPreferencesForPrincipal(Elteno.Dxp.Services.ZalviniaSoapServices.setPreferencesForPrincipal request) {
            return base.Channel.setPreferencesForPrincipal(request);
        }


        public void setPreferencesForPrincipal(EltenoPrincipal principal, Preference[] preferences) {
            setPreferencesForPrincipal inValue = new setPreferencesForPrincipal();
            inValue.@principal = principal;
            inValue.@preferences = preferences;
            setPreferencesForPrincipalResponse retVal = ((PreferenceService)(this)).setPreferencesForPrincipal(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.setPreferencesForPrincipalResponse> PreferenceService.setPreferencesForPrincipalAsync(Elteno.Dxp.Services.ZalviniaSoapServices.setPreferencesForPrincipal request) {
            return base.Channel.setPreferencesForPrincipalAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Elteno.Dxp.Services.ZalviniaSoapServices.getDefaultGroupPreferenceObjectResponse PreferenceService.getDefaultGroupPreferenceObject(Elteno.Dxp.Services.ZalviniaSoapServices.getDefaultGroupPreferenceObject request) {
            return base.Channel.getDefaultGroupPreferenceObject(request);
        }


        public PreferenceObjectKey getDefaultGroupPreferenceObject(string principal) {
            getDefaultGroupPreferenceObject inValue = new getDefaultGroupPreferenceObject();
            inValue.@principal = principal;
            getDefaultGroupPreferenceObjectResponse retVal = ((PreferenceService)(this)).getDefaultGroupPreferenceObject(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Elteno.Dxp.Services.ZalviniaSoapServices.getDefaultGroupPreferenceObjectResponse> PreferenceService.getDefaultGroupPreferenceObjectAsync(Elteno.Dxp.Services.ZalviniaSoapServices.getDefaultGroupPreferenceObject request) {
            return base.Channel.getDefaultGroupPreferenceObjectAsync(request);
        }
    }
}
