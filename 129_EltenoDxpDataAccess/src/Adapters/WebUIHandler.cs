using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Represents an object that controls user interactions taking place in a web based UI
    /// and participates in building an instance.
    /// </summary>
    /// <typeparam name="T">The type of object that the WebUIHandler is used to build.</typeparam>
    [DataAccessApi]
    public abstract class WebUIHandler<T>
    {
        /// <summary>
        /// When overridden in a derived class, returns the script that runs in the parent UI context.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token.</param>
        protected abstract string GetScriptCore(CancellationToken cancellationToken);

        /// <summary>
        /// When overridden in a derived class, returns the style sheet that runs in the parent UI context.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token.</param>
        protected abstract string GetStyleSheetCore(CancellationToken cancellationToken);

        /// <summary>
        /// When overridden in a derived class, executes a callback on the server and returns a response.
        /// </summary>
        /// <param name="parameters">The parameters that were submitted.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        protected abstract object ExecuteCallbackCore(IReadOnlyDictionary<string, string> parameters, CancellationToken cancellationToken);

        /// <summary>
        /// When overridden in a derived class, builds an instance on the server.
        /// </summary>
        /// <param name="parameters">The parameters that were submitted.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        protected abstract T BuildCore(IReadOnlyDictionary<string, string> parameters, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the script that runs in the parent UI context.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A script.</returns>
        public string GetScript(CancellationToken cancellationToken) => GetScriptCore(cancellationToken);

        /// <summary>
        /// Returns the style sheet that runs in the parent UI context.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A style sheet.</returns>
        public string GetStyleSheet(CancellationToken cancellationToken) => GetStyleSheetCore(cancellationToken);

        /// <summary>
        /// Executes a callback on the server and returns a response.
        /// </summary>
        /// <param name="parameters">The parameters that were submitted.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        public object ExecuteCallback(IReadOnlyDictionary<string, string> parameters, CancellationToken cancellationToken) => ExecuteCallbackCore(parameters, cancellationToken);

        /// <summary>
        /// Builds an instance.
        /// </summary>
        /// <param name="parameters">The parameters that were submitted.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        public T Build(IReadOnlyDictionary<string, string> parameters, CancellationToken cancellationToken) => BuildCore(parameters, cancellationToken);

        /// <summary>
        /// Builds parameters from an instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        public IReadOnlyDictionary<string, string> BuildParameters(T instance, CancellationToken cancellationToken) => BuildParametersCore(instance, cancellationToken);

        /// <summary>
        /// When overridden in a derived class, builds parameters from an instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        protected virtual IReadOnlyDictionary<string, string> BuildParametersCore(T instance, CancellationToken cancellationToken) => new Dictionary<string, string>();
    }
}
