/*
 * Exposes a SOAP client-deployment service through IClientDeploymentService by passing each public
 * method's single service call, as a delegate, to the base class's InvokeService or
 * InvokeServiceWithRetry. Lookups (distribution, areas, package, metadata) go through
 * InvokeServiceWithRetry, while workspace creation, adding files and deployment use InvokeService.
 * The constructor gives the base class the principal, a service name and a factory that builds the
 * generated client from a binding and address.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Services.WCF;

namespace Elteno.Dxp.Services.Deployment
{
	[Serializable]
	internal class ClientDeploymentServiceException : ServiceException
	{
		private ClientDeploymentServiceException(ServiceException serviceException)
			: base(serviceException)
		{
		}

		public static Exception CreateCustomException(Exception exception)
		{
			// The factory wraps the ServiceException in this type; the final argument is passed as
			// null.
			return CreateCustomException<ClientDeploymentServiceException, FaultInfo>(
				exception,
				delegate(ServiceException serviceException) { return new ClientDeploymentServiceException(serviceException); },
				null);
		}
	}

	internal class ClientDeploymentService :
		EltenoWcfClient<ClientDeploymentServiceClient, ZalviniaSoapServices.ClientDeploymentService>, IClientDeploymentService
	{
		[DoNotUseOutsideAssembly]
		internal ClientDeploymentService(EltenoPrincipal principal)
			: base(
				principal,
				"ClientDeploymentService",
				delegate(Binding binding, EndpointAddress address) { return new ClientDeploymentServiceClient(binding, address); })
		{
		}

		/// <summary>
		/// Routes exceptions from this client to ClientDeploymentServiceException's factory.
		/// </summary>
		protected override Exception CreateCustomException(Exception exception)
		{
			return ClientDeploymentServiceException.CreateCustomException(exception);
		}

		#region IClientDeploymentService Members

		public ClientDistribution GetDistribution(string area)
		{
			return this.InvokeServiceWithRetry(
				delegate { return Service.getDistribution(area); });
		}

		public ClientDistribution CreateWorkspace(string area)
		{
			return this.InvokeService(
				delegate { return Service.createWorkspace(area); });
		}

		public ClientDistribution AddFile(string attachmentId)
		{
			return InvokeService(delegate { return Service.addFile(attachmentId); });
		}

		public void DeployWorkspace(string version, string description)
		{
			// The third argument of deployWorkspace is always false here.
			InvokeService(delegate { Service.deployWorkspace(version, description, false); });
		}

		public string[] GetDeploymentAreas()
		{
			return this.InvokeServiceWithRetry(delegate { return Service.getDeploymentAreas(); });
		}

		public Guid GetPackage(Guid packageInstanceId)
		{
			// The service takes and returns the id as a string, and new Guid throws
			// FormatException if the returned text is not a valid GUID.
			return this.InvokeServiceWithRetry(delegate { return new Guid(Service.getPackage(packageInstanceId.ToString())); });
		}

		public DistributionInfo GetDistributionMetaData(string area)
		{
			return this.InvokeServiceWithRetry(delegate { return Service.getDistributionMetaData(area); });
		}

		#endregion
	}
}
