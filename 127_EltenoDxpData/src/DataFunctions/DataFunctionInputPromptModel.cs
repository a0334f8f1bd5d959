/*
 * Holds the state of one data function input prompt, built either for full configuration or for
 * the tuning popout. The private constructor is reached only through the two factory methods. Full
 * configuration takes the new-document flag and log context from the caller. The popout factory
 * always passes false for isNewDocument and true for popout mode, and builds its own log context.
 * Only UpdateAutomatically is writable, so the prompt can change it without touching the data
 * function.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Utilities;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions {
    internal sealed class DataFunctionInputPromptModel {
        private readonly DataFunction dataFunction;
        private readonly bool isNewDocument;
        private readonly bool onlyExternalTables;
        /// <summary>
        /// Not readonly: it starts from the function's UpdateBehavior, but later changes through
        /// UpdateAutomatically stay in the model only.
        /// </summary>
        private bool updateAutomatically;
        private readonly bool popoutMode;
        private readonly DataFunctionActionLogContext logContext;

        private DataFunctionInputPromptModel(
            DataFunction dataFunction,
            bool isNewDocument,
            bool onlyExternalTables,
            bool popoutMode,
            DataFunctionActionLogContext logContext)
        {
            this.dataFunction = dataFunction;
            this.isNewDocument = isNewDocument;
            this.onlyExternalTables = onlyExternalTables;
            // True only for DataFunctionUpdateBehavior.Automatic; any other behavior starts as
            // false.
            this.updateAutomatically = dataFunction.UpdateBehavior == DataFunctionUpdateBehavior.Automatic;
            this.popoutMode = popoutMode;
            this.logContext = logContext;
        }

        internal static DataFunctionInputPromptModel CreateForFullConfiguration(DataFunction dataFunction, bool isNewDocument,
            bool onlyExternalTables, DataFunctionActionLogContext logContext) {
            return new DataFunctionInputPromptModel(dataFunction, isNewDocument, onlyExternalTables, false, logContext);
        }

        internal static DataFunctionInputPromptModel CreateForTuningPopout(DataFunction dataFunction, bool onlyExternalTables) {
            // Both services come from the data function's context, so that context must provide
            // ApplicationThread and ServerLoggerManager. The log context is tagged with the
            // thread's session and analysis instance ids.
            var applicationThread = dataFunction.Context.GetService<ApplicationThread>();
            var logContext = new DataFunctionActionLogContext(dataFunction.Context.GetService<ServerLoggerManager>(),
                "Fx tuning in visualization", applicationThread.SessionId, applicationThread.AnalysisInstanceId);
            // A popout is never treated as a new document, whatever the document state.
            return new DataFunctionInputPromptModel(dataFunction, false, onlyExternalTables, true, logContext);
        }

        public DataFunction DataFunction {
            get { return this.dataFunction; }
        }

        public bool IsNewDocument {
            get { return this.isNewDocument; }
        }

        public bool OnlyExternalTables {
            get { return this.onlyExternalTables; }
        }

        public bool UpdateAutomatically {
            get { return this.updateAutomatically; }
            set { this.updateAutomatically = value; }
        }

        public bool TuningPopoutMode {
            get { return this.popoutMode; }
        }

        public DataFunctionActionLogContext LogContext {
            get { return this.logContext;  }
        }
    }
}
