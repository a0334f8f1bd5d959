using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Hub
{
    /// <summary>
    /// Wrapper class containing a <see cref="DataAdapterError"/>.
    /// </summary>
    internal class DataAdapterViewHandleError : ViewHandleError
    {
        private readonly DataAdapterError dataAdapterError;

        /// <summary>
        /// Creates an instance of the DataAdapterViewHandleError class.
        /// </summary>
        /// <param name="dataAdapterError">The <see cref="DataAdapterError"/> containing error information.</param>
        public DataAdapterViewHandleError(DataAdapterError dataAdapterError)
        {
            this.dataAdapterError = dataAdapterError;
        }

        /// <summary>
        /// Gets the data adapter error.
        /// </summary>
        public DataAdapterError AdapterError
        {
            get { return this.dataAdapterError; }
        }

        /// <summary>
        /// Gets the detailed log message.
        /// </summary>
        public override string GetLogMessage()
        {
            return this.dataAdapterError.GetLogMessage();
        }

        /// <summary>
        /// Gets the short display message.
        /// </summary>
        /// <returns>The short display message.</returns>
        public override string GetShortDisplayMessage()
        {
            return this.dataAdapterError.GetShortDisplayMessage();
        }

        /// <summary>
        /// Gets the hint.
        /// </summary>
        /// <returns>The hint.</returns>
        public override string GetHint()
        {
            return this.dataAdapterError.GetHint();
        }

        /// <summary>
        /// Gets the detailed display message.
        /// </summary>
        /// <returns>The detailed display message.</returns>
        public override string GetErrorDetails()
        {
            return this.dataAdapterError.GetErrorDetails();
        }

        /// <summary>
        /// Gets the detailed error.
        /// </summary>
        /// <returns>The detailed error.</returns>
        public override string GetDetailedError()
        {
            return this.dataAdapterError.GetDetailedError();
        }

        /// <summary>
        /// Gets the help topic id.
        /// </summary>
        /// <returns>The help topic id.</returns>
        public override string GetHelpTopicId()
        {
            return this.dataAdapterError.GetHelpTopicId();
        }

        /// <summary>
        /// This is true only when the wrapped error is a DataAdapterLimitExceededError or a
        /// subclass of it.
        /// </summary>
        public bool IsLimitExceededError()
        {
            return this.dataAdapterError is DataAdapterLimitExceededError;
        }
    }
}
