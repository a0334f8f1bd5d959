/*
 * Caches a stored procedure as a leaf entry. On first read of any of its four public properties it
 * fetches the procedure's validity, error message, parameters and whether it returns data from the
 * manager, in a single call. Until that succeeds, every such read retries the fetch.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    /// <summary>
    /// Representation of a data source procedure in the cache.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class CachedDataSourceProcedure : CachedDataSourceItem<DataSourceProcedure>
    {
        /// <summary>
        /// Allocated once and refilled in place, so the read-only views already handed out also
        /// show later reloads.
        /// </summary>
        private readonly List<Parameter> procedureParameters;
        private bool returnsData;
        private bool isValidProcedure;
        private string errorMessage;
        /// <summary>
        /// Holds the result of the last fetch, not just whether one was attempted; false means the
        /// next property read tries again.
        /// </summary>
        private bool attributesRetrieved;

        public CachedDataSourceProcedure(InformationModelCache cache, DataSourceProcedure item, CachedDataSourceSchema parent)
            : base(cache, item, parent, Resources.DataSourceProcedureDisplayName)
        {
            procedureParameters = new List<Parameter>();
        }

        public CachedDataSourceProcedure(InformationModelCache cache, DataSourceProcedure item)
            : base(cache, item, Resources.DataSourceProcedureDisplayName)
        {
            procedureParameters = new List<Parameter>();
        }

        public override bool CanHaveChildren
        {
            get { return false; }
        }

        public override Bitmap Icon
        {
            get { return global::Elteno.Dxp.Forms.Properties.Resources.FolderProcedure; }
        }

        /// <summary>
        /// Returns a read-only wrapper over the live list, not a copy.
        /// </summary>
        public ReadOnlyCollection<Parameter> ProcedureParameters
        {
            get
            {
                GetAttributes();
                return procedureParameters.AsReadOnly();
            }
        }

        public bool ReturnsData
        {
            get
            {
                GetAttributes();
                return returnsData;
            }
        }

        public bool IsValidProcedure
        {
            get
            {
                GetAttributes();
                return isValidProcedure;
            }
        }

        public string ErrorMessage
        {
            get
            {
                GetAttributes();
                return errorMessage;
            }
        }

        /// <summary>
        /// The out values overwrite the fields even when the call reports failure, so a failed
        /// fetch can still leave an error message behind.
        /// </summary>
        private void GetAttributes()
        {
            List<Parameter> parameters;

            if (!attributesRetrieved)
            {
                attributesRetrieved = Build().GetAttributes(Manager,
                                                                out isValidProcedure,
                                                                out errorMessage,
                                                                out parameters,
                                                                out returnsData);

                // Cleared before refilling so a retried fetch does not append duplicate
                // parameters.
                procedureParameters.Clear();
                procedureParameters.AddRange(parameters);
            }
        }
    }
}
