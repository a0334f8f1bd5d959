/*
 * Implements IServiceProvider for the prompt models derived from it by forwarding each GetService
 * call to the provider given at construction, which must not be null.
 */
using System;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Portfolio.Prompting
{
	/// <summary>
	/// Model base class for all prompt models
	/// </summary>
	internal class PromptModelBase : IServiceProvider
	{
		private readonly IServiceProvider serviceProvider;

		public PromptModelBase(IServiceProvider serviceProvider)
		{
			Robustness.ValidateArgumentNotNull("ServiceProvider", serviceProvider);
			this.serviceProvider = serviceProvider;
		}

		public object GetService(Type serviceType)
		{
			return serviceProvider.GetService(serviceType);
		}
	}
}
