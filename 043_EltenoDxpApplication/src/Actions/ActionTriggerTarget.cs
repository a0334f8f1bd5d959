using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// The target of an external action trigger.
	/// </summary>
	[Serializable]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	[PersistenceVersion(56, 0)]
	internal abstract class ActionTriggerTarget : DocumentNode
	{
		#region PropertyNames
		/// <summary>
		/// Property names.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Display
			/// </summary>
			public static readonly PropertyName Display = CreatePropertyName("Display");
		}
		#endregion

		#region Constructor

		/// <summary>
		/// Creates a new trigger target.
		/// </summary>
		public ActionTriggerTarget()
		{
			// Event relays are runtime state, not serialized, so both constructors must set them
			// up.
			InitRuntimeProperties();
		}

		private void InitRuntimeProperties()
		{
			CreateEventRelay(PropertyNames.Display, DisplayTriggerDeclarer);
		}

		private static readonly StatelessDependencyDeclarer DisplayTriggerDeclarer = DisplayTriggerDeclarer_;

		private static Trigger DisplayTriggerDeclarer_(DocumentNode documentNode)
		{
			// Any node that is not a target never triggers display updates.
			ActionTriggerTarget target = documentNode as ActionTriggerTarget;
			if (target != null)
			{
				return target.GetDisplayTrigger();
			}
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Deserializing constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected ActionTriggerTarget(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Needed here as well, or a loaded target would never raise display updates.
			InitRuntimeProperties();
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// The display name of this target type.
		/// </summary>
		public abstract string DisplayName { get; }

		/// <summary>
		/// The tooltip of this target type.
		/// </summary>
		public abstract string Tooltip { get; }

		/// <summary>
		/// True if the target should be enabled in the UI, something that triggers display updates.
		/// </summary>
		public abstract bool Enabled { get; }


		/// <summary>
		/// A trigger that will produce events when we should update the trigger.
		/// </summary>
		public abstract Trigger GetDisplayTrigger();

		#endregion
	}
}
