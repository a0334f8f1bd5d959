using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// Base class for custom implementations of the <see cref="ValueRendererSettings"/> contract.
	/// For each custom value renderer that needs to maintain its own settings, a custom
	/// value renderer settings class must be created.
	///
	/// You may add extra properties to your custom settings class if you need them in order
	/// to properly persist your custom value renderer. Define the property names in the constructor
	/// and create one or several pairs of getter/setter methods exposing your own properties to the client code.
	/// Please note that your class will also need to implement persistence separately.
	/// </summary>
	/// <seealso cref="PersistenceVersionAttribute"/>
	[ApiExtendable]
	[ApiVersion("2.2.0")]
	[PersistenceVersion(3, 0)]
	[Serializable]
	public abstract class CustomValueRendererSettings : ValueRendererSettings
	{
		/// <summary>
		/// Constructor used by custom value renderer settings implementations.
		/// </summary>
		[ApiVersion("2.2.0")]
		protected CustomValueRendererSettings() { }

		/// <summary>
		/// Constructor used by the Elteno serialization framework to create instances from XML and JSON. Do not remove.
		/// </summary>
		/// <param name="info">The SerializationInfo containing the object to be deserialized</param>
		/// <param name="context">The serialization context</param>
		protected CustomValueRendererSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

		/// <summary>
		/// Serializes this object into an SerializationInfo instance.
		/// </summary>
		/// <param name="info">The SerializationInfo where this object will be deserialized into</param>
		/// <param name="context">The serialization context</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only base state is written. Subclasses that add properties must serialize them in
			// their own override and call this one too.
			base.GetObjectData(info, context);
		}

		/// <summary>Names of the properties.</summary>
		[ApiVersion("2.2.0")]
		public abstract class PropertyNames : ValueRendererSettings.PropertyNames
		{
			/// <summary>
			/// This constructor is not meant to be used by clients, but it is required
			/// for compilation of DocumentPropertys.
			/// </summary>
			protected PropertyNames()
			{
			}
		} 
	}
}
