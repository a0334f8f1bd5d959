using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;

using Elteno.Dxp.Framework.ImmutableCollections;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions {
    /// <summary>
    /// An instance of a data function. This is what you use to supply invocation specific arguments to a <see cref="DataFunctionDefinition"/>.
    /// </summary>
    /// <seealso cref="DataFunctionDefinition.Invoke(DataFunctionInvocation)"/>
    [ApiVersion("3.1.0")]
    public sealed class DataFunctionInvocation : IDisposable {
        /// <summary>
        /// Inputs and outputs are keyed by parameter name, and each name can appear at most once.
        /// </summary>
        private readonly DataFunctionDefinition definition;
        private readonly IDictionary<string, DataRowReader> inputArguments;
        private readonly IDictionary<string, DataRowReader> outputResults;
        private readonly ImportContext importContext;
        private readonly ICollection<IDisposable> toDispose;
        private readonly bool mangleColumnNames;
        private readonly IList<IDisposable> toDisposeLater;
        private readonly ImmutableDictionary<string, string> additionalSettings;
        private readonly PartialDataLoadReport loadReport;
        private readonly string dataFunctionInstanceName;
        private InformationLinkElement executedInformationLinkElement;
        private bool disposed;

        internal DataFunctionInvocation(DataFunctionDefinition functionDefinition, IDictionary<string, DataRowReader> inputArguments, ImportContext importContext, bool mangleColumnNames, ImmutableDictionary<string, string> additionalSettings = null, PartialDataLoadReport loadReport = null, string dataFunctionInstanceName = null) {
            Robustness.ValidateArgumentNotNull("functionDefinition", functionDefinition);
            Robustness.ValidateArgumentNotNull("inputArguments", inputArguments);
            Robustness.ValidateArgumentNotNull("importContext", importContext);
            this.definition = functionDefinition;
            // The caller's dictionary is copied, so adding inputs to a builder after Build does
            // not change this invocation.
            this.inputArguments = new Dictionary<string, DataRowReader>(inputArguments);
            this.outputResults = new Dictionary<string, DataRowReader>();
            this.importContext = importContext;
            this.toDispose = new List<IDisposable>();
            this.mangleColumnNames = mangleColumnNames;
            this.toDisposeLater = new List<IDisposable>();
            // A null settings argument becomes an empty dictionary, so AdditionalSettings is never
            // null.
            this.additionalSettings = additionalSettings ?? new ImmutableDictionary<string, string>();
            this.loadReport = loadReport;
            this.dataFunctionInstanceName = dataFunctionInstanceName;
            this.executedInformationLinkElement = null;

            // The invocation takes ownership of every input reader and disposes it when the
            // invocation is disposed.
            foreach (DataRowReader input in this.inputArguments.Values) {
                this.toDispose.Add(input);
            }
        }

        /// <summary>
        /// Gets the data function definition for this data function invocation.
        /// </summary>
        /// <seealso cref="DataFunctionDefinition"/>
        [ApiVersion("3.1.0")]
        public DataFunctionDefinition DataFunctionDefinition { get { return this.definition;  } }

        /// <summary>
        /// Gets the <see cref="ImportContext"/> associated with this data function invocation.
        /// </summary>
        /// <seealso cref="ImportContext"/>
        [ApiVersion("3.1.0")]
        public ImportContext ImportContext { get { return this.importContext;  } }

        internal string DisplayName {
            get {
                // With no instance name the definition name is used; when the two match, the name
                // is shown once. Otherwise both are shown, for example "Sales (Regression)" for
                // instance "Sales" of definition "Regression".
                if (string.IsNullOrWhiteSpace(this.dataFunctionInstanceName)) {
                    return this.DataFunctionDefinition.DisplayName;
                } else if (this.DataFunctionDefinition.DisplayName == this.dataFunctionInstanceName) {
                    return this.dataFunctionInstanceName;
                }
                return Localization.FormatInvariant("{0} ({1})", this.dataFunctionInstanceName, this.DataFunctionDefinition.DisplayName);
            }
        }

        internal bool MangleColumnNames {
            get { return this.mangleColumnNames; }
        }

        internal ImmutableDictionary<string, string> AdditionalSettings {
            get { return this.additionalSettings; }
        }

        internal PartialDataLoadReport LoadReport {
            get { return this.loadReport; }
        }

        internal InformationLinkElement ExecutedInformationLinkElement {
            get {
                return this.executedInformationLinkElement;
            }

            set {
                this.executedInformationLinkElement = value;
            }
        }

        /// <summary>
        /// Gets an input identified by the specified name.
        /// </summary>
        /// <param name="name">The name of the input.</param>
        /// <returns>A data row reader.</returns>
        /// <exception cref="ArgumentException"><paramref name="name"/> is not a valid input name.</exception>
        /// <seealso cref="DataFunctionDefinition.InputParameters"/>
        [ApiVersion("3.1.0")]
        public DataRowReader GetInput(string name) {
            if (!this.inputArguments.ContainsKey(name)) {
                throw ExceptionHelper.Argument("No input with name '{0}' could be found.", name);
            }
            return this.inputArguments[name];
        }

        /// <summary>
        /// Determines whether an input has been set for the input identified by the specified name.
        /// </summary>
        /// <param name="name">The name of the input.</param>
        /// <returns>
        /// True if an input has been set for the input identified by the specified name; false if an input has not been set for the input identified by the specified name.
        /// </returns>
        /// <seealso cref="DataFunctionDefinition.InputParameters"/>
        [ApiVersion("3.2.0")]
        public bool HasInput(string name) {
            return this.inputArguments.ContainsKey(name);
        }

        /// <summary>
        /// Gets an input identified by the specified name, if the input has been set.
        /// </summary>
        /// <param name="name">The name of the input.</param>
        /// <param name="value">When this method returns, contains the input for the interface member if that member was defined and set on the object, or null reference (Nothing in Visual Basic) if it had not yet been set. This parameter is passed uninitialized.</param>
        /// <returns>True if a table argument has been added for the specified interface member; otherwise, false.</returns>
        /// <seealso cref="DataFunctionDefinition.InputParameters"/>
        [ApiVersion("3.1.0")]
        public bool TryGetInput(string name, out DataRowReader value) {
            return this.inputArguments.TryGetValue(name, out value);
        }

        /// <summary>
        /// Gets an output identified by the specified name.
        /// </summary>
        /// <param name="name">The name of the output.</param>
        /// <returns>A data row reader.</returns>
        /// <exception cref="ArgumentException"><paramref name="name"/> is not a valid output name.</exception>
        /// <seealso cref="DataFunctionDefinition.OutputParameters"/>
        [ApiVersion("3.1.0")]
        public DataRowReader GetOutput(string name) {
            if (!this.outputResults.ContainsKey(name)) {
                throw ExceptionHelper.Argument("No output with name '{0}' could be found.", name);
            }
            return this.outputResults[name];
        }

        /// <summary>
        /// Gets an output identified by the specified name, if the output has been set.
        /// </summary>
        /// <param name="name">The name of the output.</param>
        /// <param name="value">When this method returns, contains the output for the interface member if that member was defined and has been set on the object, or null reference (Nothing in Visual Basic) otherwise. This parameter is passed uninitialized.</param>
        /// <returns>True if an output has been set for the specified interface member; otherwise, false.</returns>
        /// <seealso cref="DataFunctionDefinition.OutputParameters"/>
        [ApiVersion("3.1.0")]
        public bool TryGetOutput(string name, out DataRowReader value) {
            return this.outputResults.TryGetValue(name, out value);
        }

        /// <summary>
        /// Sets an output identified by the specified name.
        /// </summary>
        /// <param name="name">The name of the output.</param>
        /// <param name="value">A data row reader.</param>
        /// <exception cref="InvalidOperationException">An output with the name <paramref name="name"/> has already been set.</exception>
        /// <seealso cref="DataFunctionDefinition.OutputParameters"/>
        [ApiVersion("3.1.0")]
        public void SetOutput(string name, DataRowReader value) {
            // Outputs are write-once; a second set for the same name throws, and the reader
            // already stored is kept.
            if (this.outputResults.ContainsKey(name)) {
                throw ExceptionHelper.InvalidOperation("Tried to set output result with name '{0}' more than once.", name);
            }
            this.outputResults[name] = value;
        }

        /// <summary>
        /// Combines the origins of every column across all input readers into one origin; with no
        /// inputs the combined list is empty.
        /// </summary>
        internal ColumnOrigin CreateInputColumnsOrigin() {
            var importOrigins = new ImmutableListBuilder<ColumnOrigin>();
            foreach (DataRowReader reader in this.inputArguments.Values) {
                foreach (DataRowReaderColumn column in reader.Columns) {
                    importOrigins.Add(column.ColumnOrigin);
                }
            }

            return ColumnOrigin.Combine(importOrigins.Build());
        }

        /// <summary>
        /// With no outputs there is nothing to relabel, so the method returns before the input
        /// origins are built.
        /// </summary>
        internal void CreateCustomDataFunctionExecutorColumnOrigins() {
            if (this.outputResults.Count == 0)
                return;

            var funcInputColumnOrigin = this.CreateInputColumnsOrigin();

            // Only outputs declared by the definition and actually set are relabeled; set outputs
            // with names the definition does not declare keep their original origins.
            foreach (OutputParameter outputParameter in this.DataFunctionDefinition.OutputParameters) {
                DataRowReader outputReader;
                if (this.TryGetOutput(outputParameter.Name, out outputReader)) {
                    var dataOrigin = DataOrigin.CustomDataFunction(this.DataFunctionDefinition.ServiceType);

                    // Create new column origins for the columns in the output.
                    foreach (DataRowReaderColumn column in outputReader.Columns) {
                        // Each output column gets a new source origin for the custom data
                        // function, keeping the column name and any external id, and this is
                        // combined with the origins of all inputs so the result can be traced back
                        // to them.
                        var newColumnOrigin = ColumnOrigin.SourceColumn(column.Name, ColumnOrigin.TryGetExternalId(column.Properties), dataOrigin);
                        column.ReplaceColumnOrigin(ColumnOrigin.Combine(newColumnOrigin, funcInputColumnOrigin));
                    }
                }
            }
        }

        /// <summary>
        /// Marks an object as requiring disposal; it will be disposed when the invocation itself is disposed with <see cref="Dispose"/>.
        /// </summary>
        /// <param name="disposable">The disposable.</param>
        /// <exception cref="InvalidOperationException">The data function invocation has already been disposed.</exception>
        [ApiVersion("3.1.0")]
        public void AddDisposable(IDisposable disposable) {
            Robustness.Validate(!this.disposed, "Cannot add objects to be disposed; invocation already disposed.");
            this.toDispose.Add(disposable);
        }

        /// <summary>
        /// Finalize the data function invocation and dispose of any input and output readers.
        /// </summary>
        [ApiVersion("3.1.0")]
        public void Dispose() {
            // The disposed flag is set first, so a second call does nothing and any later
            // AddDisposable throws.
            if (!this.disposed) {
                this.disposed = true;

                // Everything in the first list is disposed before anything in the later list, so
                // objects added with AddDisposableLater can still be used while the inputs and
                // outputs are being disposed.
                foreach (IDisposable disposable in this.toDispose) {
                    disposable.Dispose();
                }

                foreach (IDisposable disposable in this.toDisposeLater) {
                    disposable.Dispose();
                }
            }
        }

        internal void AddDisposableLater(IDisposable disposable)
        {
            Robustness.Validate(!this.disposed, "Cannot add objects to be disposed later; invocation already disposed.");
            this.toDisposeLater.Add(disposable);
        }

        /// <summary>
        /// Outputs are only disposed with the invocation after this call; before it, their disposal
        /// is left to whoever set them.
        /// </summary>
        internal void MarkAllOutputsForDispose()
        {
            foreach (var output in this.outputResults.Values)
            {
                this.AddDisposable(output);
            }
        }
    }
}
