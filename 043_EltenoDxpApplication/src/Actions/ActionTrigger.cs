using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// An external action trigger
	/// </summary>
	[Serializable]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	[PersistenceVersion(56, 0)]
	internal sealed class ActionTrigger : DocumentNode
	{
		#region PropertyNames
		/// <summary>
		/// Property names.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// AccessPoint
			/// </summary>
			public static readonly PropertyName AccessPoint = CreatePropertyName("AccessPoint");
			/// <summary>
			/// Target
			/// </summary>
			public static readonly PropertyName Target = CreatePropertyName("Target");
		}
		#endregion

		/// <summary>
		/// Both properties are undoable, so changes to them go through document undo.
		/// </summary>
		private readonly UndoableProperty<ActionTriggerAccessPoint> accessPoint;
		private readonly UndoableProperty<ActionTriggerTarget> target;

		#region Constructor

		/// <summary>
		/// Creates a new trigger.
		/// </summary>
		/// <param name="accessPoint"></param>
		public ActionTrigger(ActionTriggerAccessPoint accessPoint)
		{
			// An access point is required, while the target starts out null and may be set later.
			Robustness.ValidateArgumentNotNull(nameof(accessPoint), accessPoint);
			CreateProperty(PropertyNames.AccessPoint, out this.accessPoint, accessPoint);
			CreateProperty(PropertyNames.Target, out target, null);
		}

		private ActionTrigger(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.AccessPoint, out accessPoint);
			DeserializeProperty(info, context, PropertyNames.Target, out target);
		}

		#endregion

		#region Serialization

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, accessPoint);
			SerializeProperty(info, context, target);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// The access point for this trigger.
		/// </summary>
		public ActionTriggerAccessPoint AccessPoint
		{
			get
			{
				return accessPoint.Value;
			}
			set
			{
				// The access point may never be cleared, unlike Target, which accepts null.
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				accessPoint.Value = value;
			}
		}

		/// <summary>
		/// The target for this trigger.
		/// </summary>
		public ActionTriggerTarget Target
		{
			get
			{
				return target.Value;
			}
			set
			{
				target.Value = value;
			}
		}

		/// <summary>
		/// The target of this trigger as an external action reference.
		/// </summary>
		public ExternalActionTriggerTarget ExternalActionTriggerTarget
		{
			get
			{
				// Null when the target is unset or is another kind of target.
				return target.Value as ExternalActionTriggerTarget;
			}
		}

		/// <summary>
		/// The display name for this trigger.
		/// </summary>
		public string DisplayName
		{
			get
			{
				// Empty string, never null, when no target is set.
				return Target?.DisplayName ?? string.Empty;
			}
		}

		/// <summary>
		/// The svg for this trigger.
		/// </summary>
		public string Svg
		{
			get
			{
				// Null when there is no external action reference; Icon itself is not
				// null-checked.
				return ExternalActionTriggerTarget?.ExternalActionReference?.Icon.Svg;
			}
		}

		/// <summary>
		/// The icon name for this trigger.
		/// </summary>
		public ActionIcon? IconName
		{
			get
			{
				return ExternalActionTriggerTarget?.ExternalActionReference?.Icon.ActionIconName;
			}
		}
		#endregion

		/// <summary>
		/// A trigger that will trigger UI display updates.
		/// </summary>
		public Trigger GetDisplayTrigger()
		{
			// Fires for display changes anywhere under the trigger's targets, so buttons refresh
			// when a target's display changes.
			return Trigger.CreateSubTreeTrigger(this, typeof(ActionTriggerTarget), ActionTriggerTarget.PropertyNames.Display);
		}

		internal bool TryGetInvokeArgs(out InvokeArgs invokeArgs)
		{
			invokeArgs = null;
			var externalActionReference = ExternalActionTriggerTarget?.ExternalActionReference;
			if (externalActionReference == null)
			{
				return false;
			}
			// The false flag and the trigger's own node id are passed as given; the node id lets
			// the invocation be traced back to this trigger.
			invokeArgs = new InvokeArgs(externalActionReference.DocumentNodeId, InvocationMethod.Trigger, false, DocumentNodeId);
			return true;
		}

		/// <summary>
		/// Get the javascript that need to be evaluated to invoke the external action.
		/// </summary>
		public string GetInvocationScript()
		{
			if (TryGetInvokeArgs(out InvokeArgs invokeArgs))
			{
				// The arguments are embedded as JSON into a script call; a trigger with no action
				// reference gives an empty script.
				return $"Elteno.Application.invokeExternalAction({invokeArgs.ToJson()});";
			}
			return string.Empty;
		}
	}
}
