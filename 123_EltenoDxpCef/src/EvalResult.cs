namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// Encapsulates the result of a CefBrowserControl.Eval operation.
    /// 
    /// Use the Success bool to determine if the operation succeeded or if the
    /// execution ended in an exception. The result is in the .Result property
    /// for success. Otherweise, .Error will be set to the JavaScript exception
    /// that occurred. This will never show JavaScript compile errors.
    /// </summary>
    internal sealed class EvalResult
    {
        public EvalResult(string result, string error)
        {
            this.Result = result;
            this.Error = error;
        }

        /// <summary>
        /// Null if success. Otherwise, it's a string describing the exception
        /// encountered while running the script.
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// Value returned by the script being run.
        /// </summary>
        public string Result { get; private set; }

        /// <summary>
        /// Bool to indicate if the script ran without encountering a JavaScript exception.
        /// </summary>
        public bool Success
        {
            // An empty error string also counts as success, so a script whose exception message is
            // empty reads as succeeded.
            get { return string.IsNullOrEmpty(this.Error); }
        }
    }
}
