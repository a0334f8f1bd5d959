/*
 * Offers the information-link query operations over the QueryManagerService WCF client. Each
 * method wraps its arguments in the generated request, runs it inside InvokeServiceWithRetry and
 * returns @return. Jobs are opened here, and GetDataBlock, GetJobStatus and CloseJob then address
 * a job by its string id. Faults are mapped through InformationModelServiceException, as in
 * ElementManager.
 */
namespace Elteno.Dxp.Services.Data.InformationModel
{
    using System;

    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Services.WCF;
    using Elteno.Dxp.Services.ZalviniaSoapServices;

    /// <summary>
    /// The client of the InformationModel server's QueryManagerService: opens and runs the jobs of
    /// information links and fetches their data blocks.
    /// </summary>
    internal sealed class QueryManager : EltenoWcfClient<QueryManagerServiceClient, QueryManagerService>, IQueryManager
    {
        [DoNotUseOutsideAssembly]
        internal QueryManager(Elteno.Dxp.Services.EltenoPrincipal principal) : base(principal, "QueryManagerService", (binding, address) => new QueryManagerServiceClient(binding, address))
        {
        }

        /// <summary>Turns the service's faults into <see cref="InformationModelServiceException"/>s.</summary>
        protected override Exception CreateCustomException(Exception exception)
        {
            return InformationModelServiceException.CreateCustomException(exception);
        }

        /// <summary>
        /// Shorthand for the base class's Service channel.
        /// </summary>
        private QueryManagerService Channel => this.Service;

        /// <inheritdoc />
        public string[] GetNamedParameterReferences(InformationLink informationLink)
        {
            return InvokeServiceWithRetry(() => Channel.getNamedParameterReferences(new getNamedParameterReferences(informationLink)).@return);
        }

        /// <inheritdoc />
        public JobSpec GetJobSpecForId(Guid informationLinkId)
        {
            // Guids pass through GuidConverter.Convert before going into the request, here and in
            // SetDataSourceCredentials.
            return InvokeServiceWithRetry(() => Channel.getJobSpecForId(new getJobSpecForId(GuidConverter.Convert(informationLinkId))).@return);
        }

        /// <inheritdoc />
        public JobSpec GetJobSpecForLink(InformationLink informationLink)
        {
            return InvokeServiceWithRetry(() => Channel.getJobSpecForLink(new getJobSpecForLink(informationLink)).@return);
        }

        /// <inheritdoc />
        public Job OpenJob(JobConfiguration configuration, InformationLink informationLink, Parameter[] parameters)
        {
            // Sends the openJobEx operation, which carries the job configuration and parameters
            // along with the link.
            return InvokeServiceWithRetry(() => Channel.openJobEx(new openJobEx(configuration, informationLink, parameters)).@return);
        }

        /// <inheritdoc />
        public void CloseJob(string jobId)
        {
            // Nothing is returned, so the call is wrapped in a statement lambda.
            InvokeServiceWithRetry(() => { Channel.closeJob(new closeJob(jobId)); });
        }

        /// <inheritdoc />
        public DataBlock GetDataBlock(string jobId, int timeout)
        {
            // The timeout goes to the server unchanged; this method does no waiting of its own.
            return InvokeServiceWithRetry(() => Channel.getDataBlock(new getDataBlock(jobId, timeout)).@return);
        }

        /// <inheritdoc />
        public int GetJobStatus(string jobId, int timeout)
        {
            return InvokeServiceWithRetry(() => Channel.getJobStatus(new getJobStatus(jobId, timeout)).@return);
        }

        /// <inheritdoc />
        public bool SetDataSourceCredentials(Guid dataSourceId, string dataSourceUser, string dataSourcePassword)
        {
            return InvokeServiceWithRetry(() => Channel.setDataSourceCredentials(new setDataSourceCredentials(GuidConverter.Convert(dataSourceId), dataSourceUser, dataSourcePassword)).@return);
        }
    }
}
