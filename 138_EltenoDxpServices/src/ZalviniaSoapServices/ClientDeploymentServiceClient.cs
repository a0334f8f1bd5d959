namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The WCF client of the ClientDeploymentService: each operation as a method taking and returning its parts.</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    internal partial class ClientDeploymentServiceClient : System.ServiceModel.ClientBase<ClientDeploymentService>, ClientDeploymentService
    {
        public ClientDeploymentServiceClient()
        {
        }

        public ClientDeploymentServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        createWorkspaceResponse ClientDeploymentService.createWorkspace(createWorkspace request) {
            return base.Channel.createWorkspace(request);
        }


        public ClientDistribution createWorkspace(string area) {
            createWorkspace inValue = new createWorkspace();
            inValue.@area = area;
            createWorkspaceResponse retVal = ((ClientDeploymentService)(this)).createWorkspace(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<createWorkspaceResponse> ClientDeploymentService.createWorkspaceAsync(createWorkspace request) {
            return base.Channel.createWorkspaceAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        deployWorkspaceResponse ClientDeploymentService.deployWorkspace(deployWorkspace request) {
            return base.Channel.deployWorkspace(request);
        }


        public void deployWorkspace(string version, string description, bool forceUpdate) {
            deployWorkspace inValue = new deployWorkspace();
            inValue.@version = version;
            inValue.@description = description;
            inValue.@forceUpdate = forceUpdate;
            deployWorkspaceResponse retVal = ((ClientDeploymentService)(this)).deployWorkspace(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<deployWorkspaceResponse> ClientDeploymentService.deployWorkspaceAsync(deployWorkspace request) {
            return base.Channel.deployWorkspaceAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addFileResponse ClientDeploymentService.addFile(addFile request) {
            return base.Channel.addFile(request);
        }


        public ClientDistribution addFile(string attachmentID) {
            addFile inValue = new addFile();
            inValue.@attachmentID = attachmentID;
            addFileResponse retVal = ((ClientDeploymentService)(this)).addFile(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addFileResponse> ClientDeploymentService.addFileAsync(addFile request) {
            return base.Channel.addFileAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getPackageResponse ClientDeploymentService.getPackage(getPackage request) {
            return base.Channel.getPackage(request);
        }


        public string getPackage(string packageID) {
            getPackage inValue = new getPackage();
            inValue.@packageID = packageID;
            getPackageResponse retVal = ((ClientDeploymentService)(this)).getPackage(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getPackageResponse> ClientDeploymentService.getPackageAsync(getPackage request) {
            return base.Channel.getPackageAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDistributionMetaDataResponse ClientDeploymentService.getDistributionMetaData(getDistributionMetaData request) {
            return base.Channel.getDistributionMetaData(request);
        }


        public DistributionInfo getDistributionMetaData(string area) {
            getDistributionMetaData inValue = new getDistributionMetaData();
            inValue.@area = area;
            getDistributionMetaDataResponse retVal = ((ClientDeploymentService)(this)).getDistributionMetaData(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getDistributionMetaDataResponse> ClientDeploymentService.getDistributionMetaDataAsync(getDistributionMetaData request) {
            return base.Channel.getDistributionMetaDataAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDistributionResponse ClientDeploymentService.getDistribution(getDistribution request) {
            return base.Channel.getDistribution(request);
        }


        public ClientDistribution getDistribution(string area) {
            getDistribution inValue = new getDistribution();
            inValue.@area = area;
            getDistributionResponse retVal = ((ClientDeploymentService)(this)).getDistribution(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getDistributionResponse> ClientDeploymentService.getDistributionAsync(getDistribution request) {
            return base.Channel.getDistributionAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDeploymentAreasResponse ClientDeploymentService.getDeploymentAreas(getDeploymentAreas request) {
            return base.Channel.getDeploymentAreas(request);
        }


        public string[] getDeploymentAreas() {
            getDeploymentAreas inValue = new getDeploymentAreas();
            getDeploymentAreasResponse retVal = ((ClientDeploymentService)(this)).getDeploymentAreas(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getDeploymentAreasResponse> ClientDeploymentService.getDeploymentAreasAsync(getDeploymentAreas request) {
            return base.Channel.getDeploymentAreasAsync(request);
        }
    }
}
