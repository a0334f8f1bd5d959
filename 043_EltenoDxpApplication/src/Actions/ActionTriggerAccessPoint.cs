using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// An the place in the UI where a external action trigger will show an access point.
	/// </summary>
	[Serializable]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	[PersistenceVersion(56, 0)]
	internal sealed class ActionTriggerAccessPoint : DocumentNode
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

		/// <summary>
		/// Read-only: the display type of an access point can't change after construction.
		/// </summary>
		private readonly ActionTriggerAccessPointDisplay display;

		/// <summary>
		/// Creates a new trigger target.
		/// </summary>
		/// <param name="display"></param>
		public ActionTriggerAccessPoint(ActionTriggerAccessPointDisplay display)
		{
			CreateReadOnlyProperty(PropertyNames.Display, display, out this.display);
		}

		/// <summary>
		/// Deserializing constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		private ActionTriggerAccessPoint(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PropertyNames.Display, out display);
		}

		#region Public Properties

		/// <summary>
		/// The display name of this target type.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return GetDisplayName(display);
			}
		}

		#endregion

		/// <summary>
		/// Get the display values in an order as they should appear in the UI.
		/// </summary>
		/// <returns></returns>
		public static IEnumerable<ActionTriggerAccessPointDisplay> GetDisplayValuesInUiOrder()
		{
			// This order decides how the choices are listed in the UI, independent of enum values.
			yield return ActionTriggerAccessPointDisplay.ContextMenuItem;
			yield return ActionTriggerAccessPointDisplay.FloatingButton;
			yield return ActionTriggerAccessPointDisplay.TitleBarButton;
		}

		/// <summary>
		/// Get the display name of the value.
		/// </summary>
		/// <param name="display"></param>
		/// <returns></returns>
		public static string GetDisplayName(ActionTriggerAccessPointDisplay display)
		{
			switch (display)
			{
				case ActionTriggerAccessPointDisplay.ContextMenuItem:
					return Properties.Resources.ActionTriggerAccessPointDisplay_ContextMenuItem;
				case ActionTriggerAccessPointDisplay.FloatingButton:
					return Properties.Resources.ActionTriggerAccessPointDisplay_FloatingButton;
				case ActionTriggerAccessPointDisplay.TitleBarButton:
					return Properties.Resources.ActionTriggerAccessPointDisplay_TitleBarButton;
				default:
					// Any enum value not handled above throws, so a new display kind must be added
					// both here and to the UI order list.
					throw new ArgumentOutOfRangeException(nameof(display), display, null);
			}
		}

		/// <summary>
		/// The display type.
		/// </summary>
		public ActionTriggerAccessPointDisplay Display
		{
			get { return display; }
		}

		#region Serialization
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PropertyNames.Display, display);
		}
		#endregion
	}
}
