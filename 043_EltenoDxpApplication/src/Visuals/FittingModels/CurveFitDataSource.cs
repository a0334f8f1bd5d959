using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// A data source for reading the data from a fittingModel.
    /// Exports the data from a fittingModel as a table which can be
    /// used as input to a DataFunction.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(3, 0)]
    internal class CurveFitDataSource : DataSource, ISerializable
    {
        /// <summary>
        /// The model isn't serialized, so a deserialized instance has no model until one is
        /// assigned, for example by Clone.
        /// </summary>
        [NonSerialized]
        private FittingModel fittingModel;

        /// <summary> Creates a new instance. </summary>
        /// <param name="fittingModel">The fitting model to create the data source from./></param>
        public CurveFitDataSource(FittingModel fittingModel)
        {
            this.fittingModel = fittingModel;
        }

        protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
        {
            return DataSourceConnection.CreateConnection2(this, CreateReader, serviceProvider);
        }

        private DataRowReader CreateReader(IServiceProvider serviceProvider)
        {
            return new CurveFitDataRowReader(fittingModel);
        }

        internal override DataOrigin CreateOrigin()
        {
            // Columns reuse the origins of the fitting results, so this source never creates its
            // own origin.
            throw ExceptionHelper.InvalidOperation("Does not create new column origins so no new dataorigin needed or possible");
        }

        internal override DataSource Clone()
        {
            CurveFitDataSource result = (CurveFitDataSource) base.Clone();
            // The model is reattached by hand because it is not part of the serialized state.
            result.fittingModel = this.fittingModel;
            return result;
        }

        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            return DataSourceNode.Create("DataFunction.svg", DocumentTitle);
        }

        #region Serialization

        /// <summary>
        /// Returns false, so this source is never offered as a linkable source.
        /// </summary>
        public override bool IsLinkable
        {
            get { return false; }
        }

        private CurveFitDataSource(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion
    }
}
