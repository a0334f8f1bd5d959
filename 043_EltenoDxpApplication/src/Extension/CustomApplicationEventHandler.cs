using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Provides a base implementation for <see cref="AnalysisApplication"/> related custom extensions.
    /// </summary>
    [ApiVersion(ApiVersions.Version20)]
    [ApiExtendable]
    public class CustomApplicationEventHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomApplicationEventHandler"/> class.
        /// </summary>
        [ApiVersion(ApiVersions.Version20)]
        public CustomApplicationEventHandler()
        {
        }

        /// <summary>
        /// Entry point used inside the assembly to raise the overridable hook; it adds no behaviour
        /// of its own.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void InvokeOnApplicationInstanceCreated(AnalysisApplication application)
        {
            OnApplicationInstanceCreated(application);
        }

        /// <summary>
        /// Called after an application instance is completed.
        /// </summary>
        /// <param name="application">The application that was triggered.</param>
        [ApiVersion(ApiVersions.Version20)]
        protected virtual void OnApplicationInstanceCreated(AnalysisApplication application)
        {
        }
    }
}
