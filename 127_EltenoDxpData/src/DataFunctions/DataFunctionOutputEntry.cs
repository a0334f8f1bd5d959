/*
 * Pairs the result produced for a data function output with an optional map of execution info
 * keyed by Guid. The producer result is required, while the map may be null and is returned
 * exactly as given.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Persistence;

using Elteno.Dxp.Framework.ApplicationModel;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions {
    [DoNotUseOutsideAssembly]
    internal sealed class DataFunctionOutputEntry {
        private readonly CxxViewResult producerResult;
        private readonly Dictionary<Guid, DataExecutionInfo> transformationNotifications;
        /// <summary>
        /// The map is stored by reference, so later changes made by the caller show through
        /// TransformationNotifications.
        /// </summary>
        public DataFunctionOutputEntry(CxxViewResult producerResult, Dictionary<Guid, DataExecutionInfo> transformationNotifications) {
            Robustness.ValidateArgumentNotNull("producerResult", producerResult);
            this.producerResult = producerResult;
            this.transformationNotifications = transformationNotifications;
        }

        public CxxViewResult ProducerResult {
            get {return this.producerResult;}
        }

        public Dictionary<Guid, DataExecutionInfo> TransformationNotifications {
            get {return this.transformationNotifications;}
        }
    }
}
