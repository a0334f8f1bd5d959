using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    /// <summary>
    /// Provide values to the prompting dialog about credentials.
    /// </summary>
    internal class SalesforceCredentialsPromptModel : BasicCredentialsPromptModelBase
    {
        private readonly bool useSandboxUrl;

        private readonly SalesforceAdapter adapter;

        /// <summary>
        /// Initializes a new instance of the <see cref="SalesforceCredentialsPromptModel"/> class.
        /// </summary>
        public SalesforceCredentialsPromptModel(IDataAdapterExecutionContext context, SalesforceAdapter adapter, CredentialsPromptOptions options)
        {
            ExecutionContext = context;
            this.adapter = adapter;
            Name = options.Name;
            AllowSkip = options.AllowSkip;
            SkipButtonText = options.SkipButtonText;
            // The sandbox flag is copied once at construction, so later changes on the adapter are
            // not seen. SandboxUrl, in contrast, reads the adapter each time.
            this.useSandboxUrl = adapter.UseSandbox;
        }

        /// <summary>
        /// Gets the <see cref="IDataAdapterExecutionContext"/> instance for the current execution.
        /// </summary>
        public IDataAdapterExecutionContext ExecutionContext { get; private set; }

        /// <inheritdoc/>
        public string Name { get; private set; }

        /// <inheritdoc/>
        public bool AllowSkip { get; private set; }

        /// <inheritdoc/>
        public string SkipButtonText { get; private set; }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        public string SandboxUrl => this.adapter.SandboxUrl;

        /// <summary>
        /// Gets adapter
        /// </summary>
        public SalesforceAdapter Adapter => this.adapter;

        /// <summary>
        /// Gets a value indicating whether to use the sandbox URL or generate one.
        /// </summary>
        internal bool UseSandboxUrl => this.useSandboxUrl;
    }
}
