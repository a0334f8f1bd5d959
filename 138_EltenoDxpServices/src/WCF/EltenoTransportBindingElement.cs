using System;
using System.ServiceModel.Channels;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Services.WCF
{
    /// <summary> Defines the Elteno Request binding element. </summary>
    internal class EltenoTransportBindingElement : TransportBindingElement
    {
        private readonly WcfServiceData serviceData;

        /// <summary> Initializes a new instance of the EltenoTransportBindingElement class. </summary>
        public EltenoTransportBindingElement(WcfServiceData serviceData)
        {
            this.serviceData = serviceData;
        }

        /// <summary>
        /// Gets the URI scheme of the transport.
        /// </summary>
        public override string Scheme
        {
            get
            {
                // The scheme follows the server picked when the client was built, so the binding
                // matches the endpoint address.
                if (!serviceData.IsHttps)
                {
                    return Uri.UriSchemeHttp;
                }

                return Uri.UriSchemeHttps;
            }
        }

        /// <summary>
        /// Create a Elteno transport binding element.
        /// </summary>
        /// <returns>A clone of the transport binding element.</returns>
        public override BindingElement Clone()
        {
            // The clone shares the same service data instance, so every copy sees the same
            // principal, quotas and retry settings.
            return new EltenoTransportBindingElement(this.serviceData);
        }

        /// <summary>
        /// Checks if the channel factory is supported by our custom implementation.
        /// </summary>
        /// <typeparam name="TChannel">The channel type to support</typeparam>
        /// <param name="context">The binding context.</param>
        /// <returns>True is the type is supported for this binding element.</returns>
        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            // Only request/reply is supported; WCF asks this before building, and any other
            // channel shape makes the factory build fail.
            return typeof(TChannel) == typeof(IRequestChannel);
        }

        /// <summary>Build a custom channel factory that can create IRequestChannels.</summary>
        /// <typeparam name="TChannel">The type of channel to build.</typeparam>
        /// <param name="context">The binding context.</param>
        /// <returns>An instance of IChannelFactory.</returns>
        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            Robustness.ValidateArgumentNotNull(nameof(context), context);

            if (!CanBuildChannelFactory<TChannel>(context))
            {
                throw new ArgumentException("Unsupported channel type: " + typeof(TChannel).Name + ", must be IRequestChannel.");
            }

            // The factory gets the shared service data, which it passes on to each channel it
            // creates.
            return new EltenoChannelFactory(context, this.serviceData) as IChannelFactory<TChannel>;
        }
    }
}
