using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Producers.Visitors;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.DataOperations {
    /// <summary>
    /// A class providing more information about an on-demand operation that is created from Information Services.
    /// </summary>
    [ApiVersion("7.10.0")]
    public sealed class InformationLinkOnDemandOperation : DataOperation, IHasTransformations {

        private readonly DataOnDemandColumnProducer producer;

        internal InformationLinkOnDemandOperation(DataOnDemandColumnProducer producer)
            : base(producer) {
            this.producer = producer;
        }

        #region API

        /// <summary>
        /// Gets the name of the data source.
        /// </summary>
        public override string DisplayName {
            get {
                return producer.GetDataOverviewDataSourceNode().DisplayName;
            }
        }

        /// <summary>
        /// Gets a list of inputs used by the operation.
        /// </summary>
        public override IReadOnlyList<DataOperation> Inputs {
            get {
                // An on-demand operation reads straight from its data source, so it reports no
                // upstream operations and the list is always empty.
                return new ImmutableList<DataOperation>(Array.Empty<DataOperation>());
            }
        }

        /// <summary>
        /// Gets the identifier of the Information Link that the on-demand operation was created from.
        /// </summary>
        public Guid InformationLinkId {
            [ApiVersion("7.10.0")]
            get {
                // The cast assumes the producer of an Information Link operation always carries an
                // InformationLinkDataOnDemandImpl; any other implementation makes this getter
                // throw InvalidCastException.
                return ((InformationLinkDataOnDemandImpl)producer.NeedsRefreshComputer).InformationLinkId;
            }
        }

        /// <summary>
        /// Gets whether the operation can have its associated transformations replaced. The transformations can be retrieved with
        /// the <see cref="GetTransformations"/> method and replaced with the <see cref="ReplaceTransformations"/> method.
        /// <para/>
        /// For details, refer to the <see cref="ReplaceTransformations"/> method.
        /// </summary>
        /// <returns>True if all <see cref="DataTransformation"/> objects and their corresponding <see cref="DataExpression"/> objects can be replaced. False otherwise.</returns>
        [ApiVersion("7.10.0")]
        public bool CanReplaceTransformations() {
            return HasTransformationsCommon.CanReplaceTransformations(producer);
        }

        /// <summary>
        /// Gets the <see cref="DataTransformation"/> objects of this data operation. Note that the returned list is a read-only clone of the transformations
        /// that this data operation uses.
        /// <para/>
        /// For details, refer to the <see cref="ReplaceTransformations"/> method.
        /// </summary>
        /// <returns>An read-only list of <see cref="DataTransformation"/> objects.</returns>
        [ApiVersion("7.10.0")]
        public IList<DataTransformation> GetTransformations() {
            return producer.ClonedTransformations;
        }

        /// <summary>
        /// Replaces all the <see cref="DataTransformation"/>s in this data operation with those provided. A transformation cannot be replaced if
        /// any of its expressions does not implement the <see cref="CloneExpressionWithReplacementVariables"/> method. The <seealso cref="DataTransformationExtensions.CanReplaceExpressions(DataTransformation)"/>
        /// method can be used to determine if a <see cref="DataTransformation"/> and its expressions can be replaced individually, while the <see cref="CanReplaceTransformations"/> method can be
        /// used to determine if the entire data operation's <see cref="DataTransformation"/>s can be replaced.
        /// <para/>
        /// The provided transformations are allowed to reference ordinary columns that are not in the information model. The resulting data operations
        /// that will reference such columns will throw a missing column exception if executed.
        /// <para/>
        /// This method executes the data load synchronously, and should therefore not be used on the main thread.
        /// </summary>
        /// <param name="transformations">The new <see cref="DataTransformation"/> objects to be applied by this data operation.</param>
        [ApiVersion("7.10.0")]
        public void ReplaceTransformations(IEnumerable<DataTransformation> transformations) {
            Robustness.ValidateArgumentNotNull("transformations", transformations);

            // Checked before the load starts so that a transformation whose expressions cannot be
            // cloned with replacement variables fails at once, leaving the producer unchanged.
            HasTransformationsCommon.ThrowIfNotCanReplaceTransformations(producer);

            // The edit and the reload run together and synchronously, which is why the
            // documentation above warns against calling this on the main thread.
            EditAndRefreshSynchronously(producer, (p, loadSettings) => {
                // The replacement raises no prompts, so an empty prompt list is returned to the
                // refresh.
                p.ReplaceTransformations(transformations, false);
                return Array.Empty<PromptRequest>();
            }, true);
        }

        #endregion

        internal override void ReloadCore(DataLoadSettings loadSettings) {
            // A reload goes back to the on-demand source with the given settings rather than
            // reusing the data already loaded.
            DataOnDemandCommon.RefreshSynchronously(producer, loadSettings);
        }

        internal override T Accept<T>(IDataOperationVisitor<T> visitor) {
            return visitor.Visit(this);
        }
    }

    /// <summary>
    /// A class providing more information about a remove columns operation. A remove columns operation is created when the data manager is
    /// merged with another data table that has more columns.
    /// </summary>
    [ApiVersion("7.10.0")]
    public sealed class RemoveColumnsOperation : DataOperation {
        private readonly RemoveColumnsColumnProducer producer;
        private readonly DataOperation original;

        internal RemoveColumnsOperation(RemoveColumnsColumnProducer producer) : base(producer) {
            // The input operation is built once here from the wrapped producer, so Inputs and
            // OriginalData always return the same instance.
            original = producer.Producer.Accept(new DataOperationCreator());
            this.producer = producer;
        }

        #region API

        /// <summary>
        /// Gets the name of the operation.
        /// </summary>
        public override string DisplayName {
            get { return Resources.DataTableStructuralOverview_RemoveColumns; }
        }

        /// <summary>
        /// Gets a list of inputs used by the operation.
        /// </summary>
        public override IReadOnlyList<DataOperation> Inputs {
            get { return new ImmutableList<DataOperation>(new[] { original }); }
        }

        /// <summary>
        /// Gets the original data operation with redundant columns.
        /// </summary>
        public DataOperation OriginalData {
            [ApiVersion("7.10.0")]
            get { return original; }
        }

        /// <summary>
        /// A list of <see cref="DataColumnSignature"/> objects describing the columns that are removed.
        /// </summary>
        /// <returns>The signature of the removed columns.</returns>
        [ApiVersion("7.10.0")]
        public IList<DataColumnSignature> GetRemovedColumns() {
            // A new list is returned each time, so callers can change it without touching the
            // producer's removed columns.
            return new List<DataColumnSignature>(producer.RemovedColumns);
        }

        #endregion

        internal override T Accept<T>(IDataOperationVisitor<T> visitor) {
            return visitor.Visit(this);
        }
    }

    /// <summary>
    /// A class providing more information about a remove rows operation. A remove rows operation is created when the data manager is
    /// filtered.
    /// </summary>
    [ApiVersion("7.10.0")]
    public sealed class RemoveRowsOperation : DataOperation {
        private readonly DataOperation original;
        
        internal RemoveRowsOperation(RemoveRowsColumnProducer producer) : base(producer) {
            // Only the wrapped producer's data is kept; this class has no other use for the
            // producer after construction.
            original = producer.OriginalData.Accept(new DataOperationCreator());
        }

        #region API

        /// <summary>
        /// Gets the name of the operation.
        /// </summary>
        public override string DisplayName {
            get { return Resources.DataTableStructuralOverview_RemoveRows; }
        }
        
        /// <summary>
        /// Gets a list of inputs used by the operation.
        /// </summary>
        public override IReadOnlyList<DataOperation> Inputs {
            get { return new ImmutableList<DataOperation>(new[] { original }); }
        }

        /// <summary>
        /// Gets the original data operation with redundant rows.
        /// </summary>
        public DataOperation OriginalData {
            [ApiVersion("7.10.0")]
            get { return original; }
        }

        #endregion

        internal override T Accept<T>(IDataOperationVisitor<T> visitor) {
            return visitor.Visit(this);
        }
    }
}
