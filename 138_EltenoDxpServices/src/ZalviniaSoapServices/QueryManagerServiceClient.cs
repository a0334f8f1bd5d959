namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The WCF client of the QueryManagerService of the information model: each operation goes to the channel.</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    internal partial class QueryManagerServiceClient : System.ServiceModel.ClientBase<QueryManagerService>, QueryManagerService
    {
        public QueryManagerServiceClient()
        {
        }

        public QueryManagerServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setDataSourceCredentialsResponse QueryManagerService.setDataSourceCredentials(setDataSourceCredentials request) {
            return base.Channel.setDataSourceCredentials(request);
        }

        System.Threading.Tasks.Task<setDataSourceCredentialsResponse> QueryManagerService.setDataSourceCredentialsAsync(setDataSourceCredentials request) {
            return base.Channel.setDataSourceCredentialsAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getJobSpecForIdResponse QueryManagerService.getJobSpecForId(getJobSpecForId request) {
            return base.Channel.getJobSpecForId(request);
        }

        System.Threading.Tasks.Task<getJobSpecForIdResponse> QueryManagerService.getJobSpecForIdAsync(getJobSpecForId request) {
            return base.Channel.getJobSpecForIdAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getJobSpecForLinkResponse QueryManagerService.getJobSpecForLink(getJobSpecForLink request) {
            return base.Channel.getJobSpecForLink(request);
        }

        System.Threading.Tasks.Task<getJobSpecForLinkResponse> QueryManagerService.getJobSpecForLinkAsync(getJobSpecForLink request) {
            return base.Channel.getJobSpecForLinkAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getJobStatusResponse QueryManagerService.getJobStatus(getJobStatus request) {
            return base.Channel.getJobStatus(request);
        }

        System.Threading.Tasks.Task<getJobStatusResponse> QueryManagerService.getJobStatusAsync(getJobStatus request) {
            return base.Channel.getJobStatusAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        closeJobResponse QueryManagerService.closeJob(closeJob request) {
            return base.Channel.closeJob(request);
        }

        System.Threading.Tasks.Task<closeJobResponse> QueryManagerService.closeJobAsync(closeJob request) {
            return base.Channel.closeJobAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        openJobExResponse QueryManagerService.openJobEx(openJobEx request) {
            return base.Channel.openJobEx(request);
        }

        System.Threading.Tasks.Task<openJobExResponse> QueryManagerService.openJobExAsync(openJobEx request) {
            return base.Channel.openJobExAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDataBlockResponse QueryManagerService.getDataBlock(getDataBlock request) {
            return base.Channel.getDataBlock(request);
        }

        System.Threading.Tasks.Task<getDataBlockResponse> QueryManagerService.getDataBlockAsync(getDataBlock request) {
            return base.Channel.getDataBlockAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getNamedParameterReferencesResponse QueryManagerService.getNamedParameterReferences(getNamedParameterReferences request) {
            return base.Channel.getNamedParameterReferences(request);
        }

        System.Threading.Tasks.Task<getNamedParameterReferencesResponse> QueryManagerService.getNamedParameterReferencesAsync(getNamedParameterReferences request) {
            return base.Channel.getNamedParameterReferencesAsync(request);
        }
    }
}
