/*
 * Fixes the behaviour that every custom data transformation shares, so derived classes only define
 * the transformation itself. Rows map one-to-one from input to output. The output is treated as
 * able to change even when the input is identical. No prompt model is offered. Loading goes
 * through a connection-based loading view built around this instance.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// A base implementation of a custom Elteno data transformation.
    /// </summary>
    [Serializable]
    [ApiExtendable]
    [ApiVersion(ApiVersions.Version210)]
    [PersistenceVersion(1, 0)]
    public abstract class CustomDataTransformation : DataTransformation
    {
        /// <summary>
        /// Protected default constructor required for derived classes.
        /// </summary>
        [ApiVersion(ApiVersions.Version210)]
        protected CustomDataTransformation()
        {
        }

        /// <summary>
        /// Protected serialization constructor required for derived classes.
        /// </summary>
        [ApiVersion(ApiVersions.Version210)]
        protected CustomDataTransformation(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Each output row is declared to match the input row in the same position, and the session
        /// and registries are ignored; sealing keeps derived classes from changing this.
        /// </summary>
        internal sealed override InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, LoadingView input, CxxSession session, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry)
        {
            return InputRowMapTo.SameRow;
        }

        /// <summary>
        /// Returning true stops callers from assuming that unchanged input gives unchanged output.
        /// </summary>
        internal override bool MayHaveDifferentOutputEvenIfInputIsIdentical()
        {
            return true;
        }

        /// <summary>
        /// An add-rows origin column from the input is reported as lost, whatever its name.
        /// </summary>
        internal sealed override bool DoesAddRowsOriginColumnSurvive(string inputOriginColumn)
        {
            return false;
        }

        internal sealed override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext, LoadingView input, CxxViewResult inputMeta, out TransformationPromptModel promptRequest)
        {
            // No prompt functionality for custom transformations
            promptRequest = null;
            return false;
        }

        /// <summary>
        /// Each call builds a new view that wraps the input, this transformation and the import
        /// context.
        /// </summary>
        internal sealed override TransformationLoadingView CreateLoadingView(LoadingView input, SnapshotSafeImportContext importContext)
        {
            return new ConnectionBasedTransformationLoadingView(input, this, importContext);
        }

        internal override bool IsCustomDataTransformation => true;
    }
}
