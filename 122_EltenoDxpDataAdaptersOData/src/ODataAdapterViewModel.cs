using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.OData
{
    /// <summary>
    /// Represents the view part in a ViewModel driven user interface for the 
    /// OData adapter.
    /// </summary>
    internal sealed class ODataAdapterViewModel : DataAdapterViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ODataAdapterViewModel"/> class.
        /// </summary>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="dataAdapterCredentialSettings">The data adapter credential settings.</param>
        /// <param name="builder">The builder.</param>
        public ODataAdapterViewModel(
            IDataAdapterExecutionContext executionContext,
            CredentialsViewModel dataAdapterCredentialSettings,
            ODataAdapterBuilder builder)
            : base(executionContext, dataAdapterCredentialSettings, builder)
        {
        }

        /// <summary>
        /// Gets the data adapter builder for this view model.
        /// </summary>
        public ODataAdapterBuilder Builder
        {
            // Returns null, not an exception, when the base builder is of another type.
            get { return DataAdapterBuilder as ODataAdapterBuilder; }
        }
    }
}
