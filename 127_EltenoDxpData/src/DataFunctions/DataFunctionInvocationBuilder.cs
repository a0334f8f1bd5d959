using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Data.Import;

using Elteno.Dxp.Framework.ImmutableCollections;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions {
    /// <summary>
    /// Represents a factory for creating <see cref="DataFunctionInvocation"/> instances.
    /// </summary>
    /// <seealso cref="DataFunctionInvocation"/>
    [ApiVersion("3.1.0")]
    public sealed class DataFunctionInvocationBuilder {
        /// <summary>
        /// Collects inputs and settings, then creates an invocation. The invocation takes ownership
        /// of the inputs that are added here.
        /// </summary>
        private readonly DataFunctionDefinition definition;
        private readonly IDictionary<string, DataRowReader> inputArguments;
        private readonly ImportContext importContext;
        private PartialDataLoadReport loadReport;
        private bool mangleColumnNames;
        private ImmutableDictionary<string, string> additionalSettings;
        private readonly string dataFunctionInstanceName;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataFunctionInvocationBuilder"/> class with a data function definition and an import context.
        /// </summary>
        /// <param name="functionDefinition">The data function definition.</param>
        /// <param name="importContext">The import context.</param>
        /// <exception cref="System.ArgumentNullException">importContext</exception>
        /// <exception cref="ArgumentNullException"><paramref name="functionDefinition"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="importContext"/> is null.</exception>
        [ApiVersion("3.1.0")]
        public DataFunctionInvocationBuilder(DataFunctionDefinition functionDefinition, ImportContext importContext) : this(functionDefinition, importContext, null) {
        }

        internal DataFunctionInvocationBuilder(DataFunctionDefinition functionDefinition, ImportContext importContext, string dataFunctionInstanceName) {
            Robustness.ValidateArgumentNotNull("functionDefinition", functionDefinition);
            Robustness.ValidateArgumentNotNull("importContext", importContext);
            this.definition = functionDefinition;
            this.inputArguments = new Dictionary<string, DataRowReader>();
            this.importContext = importContext;
            // Column names are mangled by default; internal callers can turn this off before
            // calling Build.
            this.mangleColumnNames = true;
            this.dataFunctionInstanceName = dataFunctionInstanceName;
        }

        internal bool MangleColumnNames {
            get { return this.mangleColumnNames; }
            set { this.mangleColumnNames = value; }
        }

        internal ImmutableDictionary<string, string> AdditionalSettings {
            get { return this.additionalSettings; }
            set { this.additionalSettings = value; }
        }

        internal PartialDataLoadReport LoadReport {
            get { return this.loadReport; }
            set { this.loadReport = value; }
        }

        /// <summary>
        /// Adds an input for the given input name.
        /// </summary>
        /// <param name="name">The name of the input the input.</param>
        /// <param name="value">The value of the input.</param>
        /// <exception cref="System.ArgumentException">An input for for <paramref name="name"/> has already been added.</exception>
        /// <exception cref="System.ArgumentNullException">name, argument or value</exception>
        /// <seealso cref="DataFunctionDefinition.InputParameters"/>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "value", Justification = "Designed overload for reuse of a similar parameter name.")]
        [ApiVersion("3.1.0")]
        public void AddInput(string name, DataRowReader value) {
            // Names must be non-empty and readers non-null; adding a name twice throws and keeps
            // the first reader.
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            Robustness.ValidateArgumentNotNull("value", value);
            if (this.inputArguments.ContainsKey(name)) {
                throw ExceptionHelper.Argument("An input for the parameter '{0}' has already been added.", name);
            }
            this.inputArguments[name] = value;
        }

        /// <summary>
        /// Builds a new <see cref="DataFunctionInvocation"/> instance.
        /// </summary>
        /// <returns>A new data function invocation instance.</returns>
        [ApiVersion("3.1.0")]
        public DataFunctionInvocation Build() {
            // Every call to Build creates a new invocation over the same readers, and each
            // invocation disposes those readers when it is disposed.
            return new DataFunctionInvocation(this.definition, this.inputArguments, this.importContext, this.mangleColumnNames, this.additionalSettings, this.loadReport, this.dataFunctionInstanceName);
        }

        /// <summary>
        /// Disposes the inputs collected so far; the readers are not removed from the builder, so
        /// they should not be passed to Build afterwards.
        /// </summary>
        internal void Cleanup() {
            this.inputArguments.Values.ForEach(r => r.Dispose());
        }
    }
}
