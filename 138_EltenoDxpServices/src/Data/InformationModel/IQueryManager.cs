namespace Elteno.Dxp.Services.Data.InformationModel
{
    using System;

    using Elteno.Dxp.Services.ZalviniaSoapServices;

    /// <summary>
    /// Interface of the InformationModel server methods for handling Query related operations.
    /// </summary>
    internal interface IQueryManager
    {
        /// <summary>
        /// Used to retrieve the Named Parameters referenced from the query of the specified Information Link. Named Parameters are specified within query using $(NamedParameterName) syntax.
        /// </summary>
        string[] GetNamedParameterReferences(InformationLink informationLink);

        /// <summary>
        /// Retrieves a job-id after opening a job based on the id of an existing information link. This must only be called by the user who owns the information link.
        /// </summary>
        /// <param name="informationLinkId">The id the Information Link.</param>
        /// <returns>The retrieved job.</returns>
        JobSpec GetJobSpecForId(Guid informationLinkId);

        /// <summary>
        /// Retrieves a job-id after opening a job for an information link.
        /// </summary>
        /// <param name="informationLink">The Information Link to be opened.</param>
        /// <returns>The retrieved job.</returns>
        JobSpec GetJobSpecForLink(InformationLink informationLink);

        /// <summary>
        /// Opens a job for execution based on the InformationLink Id of the specified InformationLink. It can be validated to check if the job exists or the specified InformationLink is accessible.
        /// </summary>
        /// <param name="configuration">Job Configuration.</param>
        /// <param name="informationLink">Defines the query that will be executed.</param>
        /// <param name="parameters">Parameters.</param>
        /// <returns>The created job.</returns>
        Job OpenJob(JobConfiguration configuration, InformationLink informationLink, Parameter[] parameters);

        /// <summary>
        /// Closes an open Job.
        /// </summary>
        /// <param name="jobId">Id of job to be closed.</param>
        void CloseJob(String jobId);

        /// <summary>
        /// Retrieves a data block after a successful query execution.
        /// </summary>
        /// <param name="jobId">Id of the job associated with the current query execution.</param>
        /// <param name="timeout">Milleseconds to wait before timing out a running job.</param>
        /// <returns>Data block containing data from query execution.</returns>
        DataBlock GetDataBlock(System.String jobId, Int32 timeout);

        /// <summary>
        /// Possible returnvalues are 0=Succeeded, -1=Still Running, Others=Failed.
        /// </summary>
        /// <param name="jobId">Id of an existing job.</param>
        /// <param name="timeout">Timeout when waiting for the job to finish.</param>
        /// <returns>The status of the job.</returns>
        int GetJobStatus(System.String jobId, Int32 timeout);

        /// <summary>
        /// Set the username and password to enable access to a specific data source for a specific user.
        /// </summary>
        /// <param name="dataSourceId">The ID of the datasource object that you want to store the username and password for. The username (if present) is returned by the SOAP service's ListDataSource(Elements) methods. </param>
        /// <param name="dataSourceUser">The username for connecting to the data source. The username may be null.</param>
        /// <param name="dataSourcePassword">The password for connecting to the data source. The password may be null</param>
        /// <returns>True if the credentials were successfully set, false on failure.</returns>
        bool SetDataSourceCredentials(Guid dataSourceId, string dataSourceUser, string dataSourcePassword);
    }
}
