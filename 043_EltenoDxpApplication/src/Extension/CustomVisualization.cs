using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// Implements the <see cref="Visualization"/> interface by exposing the CreateType method as protected methods.
	/// Clients inherit from this class to add custom visualizations to Elteno.
	///
	/// Instances of the class must support the <see cref="ICloneable"/> interface and properly implement the <see cref="object.GetHashCode"/> and <see cref="object.Equals(object)"/> methods for comparison to work properly.
	/// Think carefully about what you mean by "equal".
	/// </summary>
	[PersistenceVersion(5, 0)]
	[ToolContext]
	[ApiExtendable]
	[ApiVersion("3.0.0")]
	[Serializable]
	public class CustomVisualization : CustomVisual
	{
		[ApiVersion("3.0.0")]
		protected CustomVisualization()
		{
			// Both constructors must call Init, because the event relays are not created on the
			// deserialization path otherwise.
			Init();
		}

		void Init()
		{
			// The relays run synchronously, and each one re-reads its trigger from the virtual
			// hook. By default the hooks return NeverTrigger, so the properties never signal a
			// change.
			CreateEventRelay(PropertyNames.ActiveDataTableReference, _ => GetActiveDataTableReferenceTriggerCore(), EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.ActiveMarkingReference, _ => GetActiveMarkingReferenceTriggerCore(), EventRelayMode.PropagateEventsInAffectedViews);
		}

		internal DataTable ActiveDataTableReference
		{
			get { return GetActiveDataTableReferenceCore(); }
		}

		internal DataMarkingSelection ActiveMarkingReference
		{
			get { return GetActiveMarkingReferenceCore(); }
		}

		[ApiVersion("3.0.0")]
		protected virtual DataTable GetActiveDataTableReferenceCore()
		{
			// Null means no active table. Subclasses override this together with the matching
			// trigger so that changes are relayed.
			return null;
		}

		[ApiVersion("3.0.0")]
		protected virtual Trigger GetActiveDataTableReferenceTriggerCore()
		{
			return Trigger.NeverTrigger;
		}

		[ApiVersion("3.0.0")]
		protected virtual DataMarkingSelection GetActiveMarkingReferenceCore()
		{
			return null;
		}

		[ApiVersion("3.0.0")]
		protected virtual Trigger GetActiveMarkingReferenceTriggerCore()
		{
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Constructor used by the Elteno serialization framework to create instances from XML and JSON. Do not remove.
		/// </summary>
		/// <param name="info">The SerializationInfo containing the object to be deserialized</param>
		/// <param name="context">The serialization context</param>
		[ApiVersion("3.0.0")]
		protected CustomVisualization(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Deserialization skips the protected parameterless constructor, so the relays are set
			// up here as well.
			Init();
		}

		/// <summary>
		/// Serializes this object into an SerializationInfo instance.
		/// </summary>
		/// <param name="info">The SerializationInfo where this object will be deserialized into</param>
		/// <param name="context">The serialization context</param>
		[ApiVersion("3.0.0")]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Expert support: Property names.
		/// </summary>
		[ApiVersion("3.0.0")]
		public abstract class PropertyNames : CustomVisual.PropertyNames
		{
			/// <summary>
			/// This constructor is not meant to be used by clients, but it is required
			/// for compilation of DocumentPropertys.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Internal property names that the relays in Init key on. Renaming them changes which
			/// properties those relays notify.
			/// </summary>
			internal static readonly PropertyName ActiveDataTableReference = DocumentNode.PropertyNames.CreatePropertyName("ActiveDataTableReference");
			internal static readonly PropertyName ActiveMarkingReference = DocumentNode.PropertyNames.CreatePropertyName("ActiveMarkingReference");
		}
	}
}
