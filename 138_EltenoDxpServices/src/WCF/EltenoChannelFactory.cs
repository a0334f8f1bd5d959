/*
 * Creates request channels for a client, passing each one this factory, the endpoint address, the
 * via URI and the shared service data. Opening does no work, so the asynchronous open finishes at
 * once with an already-completed task.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;


namespace Elteno.Dxp.Services.WCF
{
	class EltenoChannelFactory : ChannelFactoryBase<IRequestChannel>
	{
		private readonly WcfServiceData serviceData;

		public EltenoChannelFactory(BindingContext bindingContext, WcfServiceData serviceData)
			: base(bindingContext.Binding)
		{
			this.serviceData = serviceData;
		}

		protected override IRequestChannel OnCreateChannel(EndpointAddress address, Uri via)
		{
			return new EltenoRequestChannel(this, address, via, this.serviceData);
		}

		protected override void OnOpen(TimeSpan timeout)
		{
		}

		protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
		{
			this.OnOpen(timeout);
			// The task keeps the caller's state as its AsyncState, so it serves as the
			// IAsyncResult given to the callback and returned.
			var completion = new TaskCompletionSource<object>(state);
			completion.SetResult(null);
			if (callback != null)
			{
				callback(completion.Task);
			}
			return completion.Task;
		}

		protected override void OnEndOpen(IAsyncResult result)
		{
		}
	}
}
