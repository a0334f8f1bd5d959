/*
 * Shows an action visual's floating buttons on the web client. GetSettingsBundle builds one JSON
 * entry per trigger that GetTriggersWithLicensedExternalAction returns for the FloatingButton
 * display. CreateUpdateScript adds the stored bounds to that bundle and wraps it in a client
 * initialize call. The script is emitted on content initialization. It is enqueued again when the
 * trigger list changes, when a trigger's access point or target changes, when a target's display
 * changes, or when UpdateBounds is called.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms;

namespace Elteno.Dxp.Web.Actions
{
	/// <summary>
	/// A web control for displaying floating buttons.
	/// </summary>
	internal class ActionFloatingButtonsWebControl : WebControlBase
	{
		/// <summary>
		/// Stays an empty rectangle until UpdateBounds is called, so an earlier script sends x, y,
		/// width and height as 0.
		/// </summary>
		private Rectangle _bounds;
		private readonly Application.Visual _model;

		public ActionFloatingButtonsWebControl(Application.Visual model)
		{
			this._model = model;

			// The composite trigger covers three cases: items added to or removed from the trigger
			// collection, a trigger's access point or target changing, and a target's display
			// changing. Any of them re-sends the whole button list.
			EventManager.AddEventHandler(
				new ExternalEventHandler(UpdateButtons),
				Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(model.ActionTriggers,
					ActionTriggerCollection.PropertyNames.Items),
					Trigger.CreateSubTreeTrigger(model, typeof(ActionTrigger),
						ActionTrigger.PropertyNames.AccessPoint,
						ActionTrigger.PropertyNames.Target),
					Trigger.CreateSubTreeTrigger(model, typeof(ActionTriggerTarget),
						ActionTriggerTarget.PropertyNames.Display)));
		}

		protected override void GetContentInitializationScripts(StringBuilder scriptBuilder)
		{
			base.GetContentInitializationScripts(scriptBuilder);
			scriptBuilder.Append(CreateUpdateScript(_model));
		}

		/// <summary>
		/// Returns the settings needed for the current display state of the floating button.
		/// </summary>
		public static JsonBundle GetSettingsBundle(Application.Visual visual)
		{
			var settings = new JsonBundle();

			var btns = new List<JsonBundle>();

			foreach (var trigger in visual.ActionTriggers.GetTriggersWithLicensedExternalAction(
				ActionTriggerAccessPointDisplay.FloatingButton))
			{
				var triggerTarget = trigger.Target;
				var externalAction = trigger.ExternalActionTriggerTarget.ExternalActionReference;
				// The button id is the trigger's node id and actionId is the external action's
				// node id, so the client can tell two triggers apart even when they share the same
				// action.
				var button = new JsonBundle
				{
					["id"] = trigger.DocumentNodeId.ToString(),
					["actionId"] = externalAction.DocumentNodeId.ToString(),
					["text"] = triggerTarget.Tooltip,
					["svg"] = externalAction.Icon.Svg,
					["enabled"] = triggerTarget.Enabled
				};
				btns.Add(button);
			}

			// With no matching triggers this is an empty array, not a missing key.
			settings["buttons"] = btns.ToArray();

			return settings;
		}

		public void UpdateBounds(Rectangle bounds)
		{
			_bounds = bounds;
			// Resending the whole script on a bounds change makes the client re-run initialize
			// with the new rectangle.
			UpdateButtons();
		}

		private string CreateUpdateScript(Application.Visual model)
		{
			var settings = GetSettingsBundle(model);
			settings["bounds"] = new JsonBundle()
			{
				["x"] = _bounds.X,
				["y"] = _bounds.Y,
				["width"] = _bounds.Width,
				["height"] = _bounds.Height
			};
			return "Elteno.Actions.FloatingButtons.initialize('" + Id + "', " + settings.ToJson() + ");";
		}

		private void UpdateButtons()
		{
			EnqueueScript("UpdateFloatingButtons", sb =>
			{
				sb.Append(CreateUpdateScript(_model));
			});
		}
	}
}
