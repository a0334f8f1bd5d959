namespace Elteno.Dxp.Services.WCF
{
    /// <summary>
    /// Holds data about the Wcf method that is about to be called, used to share data between the WcfServiceClient and the RequestChannel.
    /// </summary>
    internal class WcfMethodData
    {
        /// <summary>
        /// Name when storing in properties.
        /// </summary>
        public const string PropertyName = "Elteno.MethodData";

        /// <summary>
        /// When all errors should cause a retry when sending the message, this might cause a duplicate post to the server.
        /// </summary>
        public bool AllowRetryOnAllErrors { get; set; }

        /// <summary>
        /// Name of the method to send to the server when tracing is enabled.
        /// </summary>
        public string? MethodName { get; set; }
    }
}
