namespace Elteno.Dxp.Services.Deployment
{
    using System;

    using Elteno.Dxp.Services.ZalviniaSoapServices;

    /// <summary>
    /// Interface of the ZALVINIA SOAP services used to manage client distributions for deployment areas.
    /// AddFile and DeployWorkspace take no area argument, unlike CreateWorkspace.
    /// </summary>
    internal interface IClientDeploymentService
    {
        /// <summary>
        /// Gets the distribution information about the specified deployment area
        /// </summary>
        ClientDistribution GetDistribution(string area);

        /// <summary>
        /// Create a temporary workspace for the specified deployment area
        /// </summary>
        ClientDistribution CreateWorkspace(string area);

        /// <summary>
        /// Adds a file to the distribution in a specific location. The new location indicates both the target location in the distribution (URL) and the target context (SOURCE, PERSONALIZATION) for the available deployment areas.
        /// </summary>
        ClientDistribution AddFile(string attachmentId);

        /// <summary>
        /// Introduces a new version of the workspace and distribution and makes it available for specified audience.
        /// </summary>
        void DeployWorkspace(string version, string description);

        /// <summary>
        /// Takes a package instance id and returns a different Guid for the package.
        /// </summary>
        Guid GetPackage(Guid packageInstanceId);

        /// <summary>
        /// Returns DistributionInfo metadata for the area, whereas GetDistribution returns a
        /// ClientDistribution.
        /// </summary>
        DistributionInfo GetDistributionMetaData(string area);
    }
}
