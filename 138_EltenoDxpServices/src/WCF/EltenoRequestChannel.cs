using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Services.WCF
{
    /// <summary>
    /// IRequestChannel Settings
    /// </summary>
    internal class EltenoRequestChannel : ChannelBase, IRequestChannel
    {
        private readonly WcfServiceData serviceData;

        // will look something like /elteno/wcomserver.asmx.
        private readonly Uri relativeUri;

        /// <summary>
        /// Create an instance of the Elteno request channel.
        /// </summary>
        /// <param name="channelManager">The channel manager that manages the channel.</param>
        /// <param name="address">The address to send messages to.</param>
        /// <param name="via">The URI that was used to create the channel.</param>
        /// <param name="serviceData">The service data.</param>
        public EltenoRequestChannel(EltenoChannelFactory channelManager, EndpointAddress address, Uri via, WcfServiceData serviceData)
            : base(channelManager)
        {
            this.serviceData = serviceData;
            this.RemoteAddress = address;
            this.Via = via;
            relativeUri = new Uri(this.RemoteAddress.Uri.PathAndQuery, UriKind.Relative);
        }

        /// <summary>Gets the address this channel is sending messages to.</summary>
        public EndpointAddress RemoteAddress { get; }

        /// <summary>Gets the value of the via uri.</summary>
        public Uri Via { get; }

        /// <summary>
        /// Send a request and synchronously wait for a reply.
        /// </summary>
        /// <param name="message">The message to send.</param>
        /// <returns>The reply message.</returns>
        public Message Request(Message message)
        {
            return Request(message, TimeSpan.FromMilliseconds(Services.Http.HttpSettings.TimeoutMs));
        }

        /// <summary>
        /// Send a request and synchronously wait for a reply.
        /// </summary>
        /// <param name="message">The message to send.</param>
        /// <param name="timeout">The timeout to use.</param>
        /// <returns>The reply message.</returns>
        public Message Request(Message message, TimeSpan timeout)
        {
            // Outgoing headers are dropped, so only the buffered SOAP body reaches the wire; the
            // request gets its own content type and optional trace header instead.
            message.Headers.Clear();

            Services.Http.EltenoHttpResponse response = null;
            try
            {
                // The method data is missing when the call did not go through the client wrapper;
                // then retries never allow duplicates and no method name is logged.
                message.Properties.TryGetValue(WcfMethodData.PropertyName, out object oMethodData);
                WcfMethodData methodData = oMethodData as WcfMethodData;

                // Now create the message body/data that will make up the content for our query.
                using (MessageBuffer outboundMessageBuffer = message.CreateBufferedCopy(int.MaxValue))
                {
                    // Duplicate-causing retries are only allowed when the caller opted in through
                    // the retry variant of the invoke methods.
                    var requestDescription = new Services.Http.RetryOptions
                    {
                        AllowReAuthenticate = this.serviceData.AllowReAuthenticate,
                        AllowRetryToCauseDuplicateRequests = methodData?.AllowRetryOnAllErrors ?? false,
                        OnRetryAction = WebServicePerformanceCounters.WebService.WebServiceRetry,
                        RequestLoggingFunctionName = methodData?.MethodName,
                    };

                    // The body is written inside the callback, so each retry rebuilds a fresh
                    // message from the buffer; a plain Message can be written only once.
                    response = Services.Http.EltenoHttpClient.ExecuteRequestOnAnyEltenoServerWithRetry(relativeUri, this.serviceData.Principal!,
                        requestDescription,
                    request =>
                    {
                        request.ContentType = "text/xml; charset=utf-8";
                        // The method name header is sent only while HTTP tracing is on, so normal
                        // traffic carries no extra header.
                        if (!string.IsNullOrEmpty(methodData?.MethodName) && Services.Http.EltenoHttpClient.IsHttpTraceEnabled)
                        {
                            request.SetHeaderValue("x-elteno-soap-method", methodData.MethodName);
                        }

                        using (Message outboundMessage = outboundMessageBuffer.CreateMessage())
                        {
                            request.SetBody(stream =>
                            {
                                // The writer is disposed after each write, which flushes it into
                                // the request stream before the request is sent.
                                using (XmlTextWriter textWriter = new XmlTextWriter(stream))
                                {
                                    outboundMessage.WriteMessage(textWriter);
                                }
                            });
                        }
                    },
                        new Services.Http.RequestOptions
                        {
                            Method = Services.Http.RequestMethod.Post,
                            Timeout = timeout
                        });

                    // This is the inbound message we we can read from our query using various XML readers.
                    // Its body is read into memory and the response disposed here, as a service client
                    // need not close the reply it is handed (Mono's does not), and an open response keeps
                    // its connection from the pool.
                    var body = new System.IO.MemoryStream();
                    response.GetBodyAsStreamNotNull().CopyTo(body);
                    response.Dispose();
                    body.Position = 0;
                    return Message.CreateMessage(XmlDictionaryReader.CreateTextReader(body, Encoding.UTF8,
                            this.serviceData.XmlDictionaryReaderQuotas, _ => { response.Dispose(); }),
                        int.MaxValue, MessageVersion.Soap11);
                }
            }
            catch (Services.Http.EltenoHttpClientException e)
            {
                // Only a 500 whose body is XML is treated as a SOAP fault; any other status or
                // content type rethrows the HTTP client exception.
                if (e.HttpStatus == HttpStatusCode.InternalServerError)
                {
                    string contentType = e.ResponseHeaders?[HttpResponseHeader.ContentType];
                    // An empty body or a missing content type cannot hold a fault, so it counts as
                    // an ordinary failure.
                    if (!string.IsNullOrEmpty(e.ResponseBody) && !string.IsNullOrEmpty(contentType)
                        && contentType.Contains("text/xml"))
                    {
                        // Return the fault to the WCF call so it throws the CommunicationException.
                        return Message.CreateMessage(XmlDictionaryReader.CreateTextReader(Encoding.UTF8.GetBytes(e.ResponseBody), this.serviceData.XmlDictionaryReaderQuotas),
                            int.MaxValue, MessageVersion.Soap11);
                    }
                }

                // Not a SOAP fault.
                throw;
            }
            catch (Exception)
            {
                // Once the reply message owns the response, the reader close callback disposes it;
                // this path covers failures before that handoff.
                response?.Dispose();

                throw;
            }
        }

        //This method is called when the channel is opened.
        protected override void OnOpen(TimeSpan timeout)
        {
            // Nothing
        }

        //This method is called when the channel is aborted.
        protected override void OnAbort()
        {
            // Nothing
        }

        protected override void OnClose(TimeSpan timeout)
        {
            // Nothing
        }

        //Asynchronous operations are not supported
        #region Async calls
        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            // The channel is synchronous only; any begin/end call throws.
            throw new NotImplementedException();
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            throw new NotImplementedException();
        }

        public IAsyncResult BeginRequest(Message message, AsyncCallback callback, object state)
        {
            throw new NotImplementedException();
        }

        public IAsyncResult BeginRequest(Message message, TimeSpan timeout, AsyncCallback callback, object state)
        {
            throw new NotImplementedException();
        }

        public Message EndRequest(IAsyncResult result)
        {
            throw new NotImplementedException();
        }

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
            throw new NotImplementedException();
        }

        protected override void OnEndClose(IAsyncResult result)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
