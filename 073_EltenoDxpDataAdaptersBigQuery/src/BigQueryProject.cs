/*
 * Holds a project ID and a display name that cannot change after construction. It can be built
 * from a CloudProject's friendly name, or from an ID alone, in which case the ID is also the
 * display name. ToString returns the display name.
 */
using System.ComponentModel;
using Google.Cloud.BigQuery.V2;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
    [ImmutableObject(true)]
    internal class BigQueryProject
    {
        public BigQueryProject(CloudProject project)
            : this(project.ProjectId, project.FriendlyName)
        {
        }

        public BigQueryProject(string projectId)
            : this(projectId, projectId)
        {
        }

        public BigQueryProject(string projectId, string displayName)
        {
            ProjectId = projectId;
            DisplayName = displayName;
        }

        public string DisplayName { get; }

        public string ProjectId { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
