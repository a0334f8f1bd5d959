namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The WCF client of the LicenseService: each operation as a method taking and returning its parts.</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    internal partial class LicenseServiceClient : System.ServiceModel.ClientBase<LicenseService>, LicenseService
    {
        public LicenseServiceClient()
        {
        }

        public LicenseServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getLicensesResponse LicenseService.getLicenses(getLicenses request) {
            return base.Channel.getLicenses(request);
        }


        public LicenseKeyValuePair[] getLicenses(string licenseName) {
            getLicenses inValue = new getLicenses();
            inValue.@licenseName = licenseName;
            getLicensesResponse retVal = ((LicenseService)(this)).getLicenses(inValue);
            return retVal.@return;
        }

        public string[] getAllAssemblyQualifiedNames() {
            return base.Channel.getAllAssemblyQualifiedNames();
        }

        public LicenseNameGroupIDs[] getLicensesForGroup(string groupId) {
            return base.Channel.getLicensesForGroup(groupId);
        }

        public string[] getLicensesForUser(string userName) {
            return base.Channel.getLicensesForUser(userName);
        }

        public LicenseNameGroupIDs[] getAllEnabledFunctionsForGroup(string groupId, string licenseName) {
            return base.Channel.getAllEnabledFunctionsForGroup(groupId, licenseName);
        }

        public LicenseNameGroupIDs[] getAllEnabledFunctionsForUser(string userName, string licenseName) {
            return base.Channel.getAllEnabledFunctionsForUser(userName, licenseName);
        }

        public void setLicenseAndExcludedFunctionsForGroup(string groupId, string licenseName, string[] licenseFunctionsNames) {
            base.Channel.setLicenseAndExcludedFunctionsForGroup(groupId, licenseName, licenseFunctionsNames);
        }

        public void disableLicenseForGroup(string groupId, string licenseName) {
            base.Channel.disableLicenseForGroup(groupId, licenseName);
        }
    }
}
