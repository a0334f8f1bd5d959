using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.OData
{
    internal sealed class ODataCredentialsPromptModel : BasicCredentialsPromptModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ODataCredentialsPromptModel"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="adapter">The adapter.</param>
        /// <param name="options">The options.</param>
        public ODataCredentialsPromptModel(IDataAdapterExecutionContext context, ODataAdapter adapter, CredentialsPromptOptions options)
        {
            Context = context;
            Adapter = adapter;
            Name = options.Name;
            AllowSkip = options.AllowSkip;
            SkipButtonText = options.SkipButtonText;
        }

        /// <summary>
        /// Gets the name of the data adapter instance this prompt is for.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets a value indicating whether skipping the prompt is allowed.
        /// </summary>
        public bool AllowSkip { get; private set; }

        /// <summary>
        /// Gets the text for a skip button in the credentials UI.
        /// </summary>
        public string SkipButtonText { get; private set; }

        /// <summary>
        /// Gets the execution context.
        /// </summary>
        public IDataAdapterExecutionContext Context { get; private set; }

        /// <summary>
        /// Gets the OData data adapter.
        /// </summary>
        public ODataAdapter Adapter { get; private set; }

        /// <summary>
        /// Gets the service setting.
        /// </summary>
        public ODataSetting ServiceSetting
        {
            get { return Adapter.ServiceSetting; }
        }

        /// <summary>
        /// Gets user credentials.
        /// </summary>
        /// <param name="username">The user name.</param>
        /// <param name="password">The password.</param>
        /// <returns>The result.</returns>
        public DataAdapterError TrySetCredentials(string username, string password)
        {
            DataAdapterError error = Adapter.TestDatabaseCredentials(new AdapterCredentialsValue(username, password), Context);
            if (error == null)
            {
                SetValidCredentials(username, password);
            }

            return error;
        }
    }
}
