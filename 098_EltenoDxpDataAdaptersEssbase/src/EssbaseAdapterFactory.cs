using System.Xml;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Essbase.Properties;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
	/// <summary>
	/// Implements a factory that can be used to obtain an Essbase cube adapter.
	/// </summary>
	internal sealed class EssbaseAdapterFactory : DataAdapterFactory
	{
		/// <summary>
		/// This identifier must stay the same for saved adapter configurations to keep resolving to
		/// this factory.
		/// </summary>
		public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new DataAdapterTypeIdentifier("Elteno.EssbaseAdapter");

		public EssbaseAdapterFactory() : base(TypeIdSingleton, Resources.AdapterName)
		{
		}

		protected override DataAdapterFactoryKind AdapterFactoryKindCore
		{
			get { return DataAdapterFactoryKind.Cube; }
		}

		protected override DriverAvailability DriverAvailabilityCore
		{
			// Unavailable when the EssbaseAdapter check fails; otherwise the driver is reported as
			// available and tested.
			get { return !EssbaseAdapter.IsAvailable ? DriverAvailability.Unavailable : DriverAvailability.Installed; }
		}

		protected override string UnavailableMessageCore
		{
			get { return EssbaseAdapter.UnavailableMessage; }
		}

		#region Custom Adapter Info Retrieval

		/// <summary>
		/// Creates a new instance of the <see cref="DataAdapter"/> implemented object given an XmlElement containing a collection of properties. Only
		/// used by adapter loader.
		/// </summary>
		/// <param name="adapterElement">The adapter element.</param>
		public override DataAdapter Create(System.Xml.XmlElement adapterElement)
		{
			return new EssbaseAdapter(adapterElement);
		}

		/// <summary>
		/// Deserializes the custom <see cref="AdapterSchemaInfo"/> from the given element.
		/// </summary>
		/// <param name="adapterElement">The adapter element.</param>
		public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
		{
			return new EssbaseMetadata(adapterElement);
		}

		#endregion

		#region Create

		/// <summary>
		/// Creates a data adapter builder that can be shown in a user interface.
		/// The method may be called to get a model for the GUI even if the driver is unavailable.
		/// </summary>
		protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
		{
			return new EssbaseAdapterBuilder();
		}

		#endregion

		#region Create View Model

		/// <summary>
		/// Creates a view model that will be shown in a default user interface.
		/// </summary>
		protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings,
			DataAdapterBuilder builder)
		{
			// The cast requires a builder created by CreateDataAdapterBuilderCore; any other
			// builder type throws InvalidCastException.
			return new EssbaseAdapterViewModel(executionContext, credentialSettings, (EssbaseAdapterBuilder)builder);
		}

		#endregion
	}
}
