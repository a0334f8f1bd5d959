using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Describes an external action trigger that targets an external action.
	/// </summary>
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal sealed class ExternalActionTriggerTarget : ActionTriggerTarget
	{
		/// <summary>
		/// A list of the different names that the PropertyNames class declares.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Visual Basic")]
		public new abstract class PropertyNames : ActionTriggerTarget.PropertyNames
		{
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The property name for the <see cref="ExternalActionReference"/> property.
			/// </summary>
			public static readonly PropertyName ExternalActionReference = CreatePropertyName("ExternalActionReference");
		}

		/// <summary>
		/// Cross reference to an action owned elsewhere in the document, so the target does not own
		/// the action.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<ExternalAction> externalActionReference;

		public ExternalActionTriggerTarget(ExternalAction externalAction)
		{
			Robustness.ValidateArgumentNotNull("externalAction", externalAction);
			CreateProperty(PropertyNames.ExternalActionReference, out externalActionReference, externalAction);
		}
		
		private ExternalActionTriggerTarget(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context,PropertyNames.ExternalActionReference, out externalActionReference);
		} 
		
		/// <summary>
		/// Gets a short display string that names the external action being pointed at by this trigger target.
		/// </summary>
		public override string DisplayName
		{
			// Falls back to an empty string when the reference is null, so the display name is
			// never null.
			get { return ExternalActionReference?.Name ?? string.Empty; }
		}

		/// <summary>
		/// Gets the tooltip text for the target. 
		/// </summary>
		public override string Tooltip
		{
			// Uses the display name when the action or its tooltip is null.
			get { return ExternalActionReference?.Tooltip ?? DisplayName; }
		}

		public ExternalAction ExternalActionReference
		{
			get { return externalActionReference.Value; }
		}

		/// <summary>
		/// Unlike DisplayName, this does not guard against a null reference and throws if the
		/// action is gone.
		/// </summary>
		public override bool Enabled
		{
			get
			{
				return ExternalActionReference.Enabled;
			}
		}

		/// <summary>
		/// Rebuilds the trigger when the reference changes, so it follows whichever action is
		/// currently targeted.
		/// </summary>
		public override Trigger GetDisplayTrigger()
		{
			return Trigger.CreateMutablePropertyTrigger(this, PropertyNames.ExternalActionReference, (ExternalAction externalAction) => ExternalActionTrigger(externalAction));
		}

		/// <summary>
		/// Fires when the icon type or name changes, when inputs are added or removed, or when any
		/// input's Enabled flag changes, since all of these alter how the target is shown.
		/// </summary>
		private static Trigger ExternalActionTrigger(ExternalAction externalAction)
		{
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(externalAction.Icon, ExternalAction.ActionIcon.PropertyNames.IconType),
				Trigger.CreatePropertyTrigger(externalAction, ExternalAction.PropertyNames.Name),
				Trigger.CreatePropertyTrigger(externalAction.Inputs, ExternalActionInputCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(externalAction, typeof(ExternalActionInput), ExternalActionInput.PropertyNames.Enabled)
			);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, externalActionReference);
		}
	}
}
