namespace Elteno.Dxp.Framework
{
    /// <summary>
    /// Interface that is shared between the prompt Service and the prompt request task.
    /// </summary>
    internal interface IAsyncPromptServiceHandler
    {
        /// <summary>
        /// Takes all the requests made to the prompt service and processes them sequential on the synchronization thread.
        /// Caller is responsible for only call this on the thread that the dialogs should be displayed from.
        /// </summary>
        void ConsumePromptRequests();
    }
}
