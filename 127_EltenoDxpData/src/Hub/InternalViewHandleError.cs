namespace Elteno.Dxp.Data.Hub
{
    /// <summary>
    /// Wrapper class containing internal <see cref="ViewHandleError"/>.
    /// </summary>
    internal class InternalViewHandleError : ViewHandleError
    {
        private readonly string errorMessage;
        private readonly string hint;

        /// <summary>
        /// Creates an instance of the InternalViewHandleError class.
        /// </summary>
        /// <param name="errorMessage">The error message containing error information.</param>
        /// <param name="hint">A hint about the error.</param>
        public InternalViewHandleError(string errorMessage, string hint)
        {
            this.errorMessage = errorMessage;
            this.hint = hint;
        }

        /// <summary>
        /// Gets the detailed log message.
        /// </summary>
        public override string GetLogMessage()
        {
            return this.errorMessage;
        }

        /// <summary>
        /// Gets the short display message.
        /// </summary>
        /// <returns>The short display message.</returns>
        public override string GetShortDisplayMessage()
        {
            return this.errorMessage;
        }

        /// <summary>
        /// Gets the hint.
        /// </summary>
        /// <returns>The hint.</returns>
        public override string GetHint()
        {
            return this.hint;
        }

        /// <summary>
        /// Gets the detailed display message.
        /// </summary>
        /// <returns>The detailed display message.</returns>
        public override string GetErrorDetails()
        {
            return this.errorMessage;
        }

        /// <summary>
        /// Gets the detailed error.
        /// </summary>
        /// <returns>The detailed error.</returns>
        public override string GetDetailedError()
        {
            return this.errorMessage;
        }

        /// <summary>
        /// Gets the help topic id.
        /// </summary>
        /// <returns>Always null.</returns>
        public override string GetHelpTopicId()
        {
            return null;
        }
    }
}
