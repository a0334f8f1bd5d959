using System;
using System.ServiceModel.Channels;


namespace Elteno.Dxp.Services.WCF
{
	/// <summary>
	/// Pairs SOAP 1.1 text encoding with the custom transport; the encoder must come before the
	/// transport element, since WCF requires the transport to be last in the stack.
	/// </summary>
	class EltenoBinding : Binding
	{
		private readonly WcfServiceData serviceData;
		private readonly EltenoTransportBindingElement bindingElement;
		private readonly TextMessageEncodingBindingElement textMessageEncodingBindingElement;

		public EltenoBinding(WcfServiceData serviceData)
		{
			this.serviceData = serviceData;
			this.bindingElement = new EltenoTransportBindingElement(serviceData);
			this.textMessageEncodingBindingElement = new TextMessageEncodingBindingElement { MessageVersion = MessageVersion.Soap11 };
		}


		public override BindingElementCollection CreateBindingElements()
		{
			var elements = new BindingElementCollection { this.textMessageEncodingBindingElement, this.bindingElement };
			// Including options in the clone that are not supported by our custom channel is supported, and makes our
			// Scheme property safe, since we will only be returning Http or Https schemes.
			return elements.Clone();
		}

		/// <summary>
		/// Only ever returns http or https, chosen by IsHttps on the service data, so the scheme
		/// always matches what the transport sends.
		/// </summary>
		public override string Scheme
		{
			get
			{
				if (!this.serviceData.IsHttps)
				{
					return Uri.UriSchemeHttp;
				}
				return Uri.UriSchemeHttps;
			}
		}
	}
}
