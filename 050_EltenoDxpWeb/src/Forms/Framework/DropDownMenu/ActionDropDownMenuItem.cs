/*
 * Presents an action trigger as a drop-down menu entry whose id, text and image come from the
 * trigger, and whose click passes the trigger's invocation script to the queueing callback.
 */
using System;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
	[DoNotUseOutsideAssembly]
	internal class ActionDropDownMenuItem : DropDownMenuItem
	{
		private readonly ActionTrigger actionTrigger;
		private readonly Action<string> enqueueScript;

		public ActionDropDownMenuItem(ActionTrigger actionTrigger, Action<string> enqueueScript)
			: base($"InvokeAction:{actionTrigger.DocumentNodeId.ToString()}", actionTrigger.DisplayName, null)
		{
			this.actionTrigger = actionTrigger;
			this.enqueueScript = enqueueScript;
			ImageUrl = actionTrigger.Svg;
		}

		/// <summary>
		/// Without a target the entry is disabled and has no tooltip.
		/// </summary>
		public override bool Enabled => actionTrigger.Target?.Enabled ?? false;
		public override string Tooltip => actionTrigger.Target?.Tooltip;

		public override bool OnClicked()
		{
			string script = actionTrigger.GetInvocationScript();
			// A null or empty script queues nothing, yet the click still reports true.
			if (!String.IsNullOrEmpty(script))
			{
				enqueueScript(script);
			}
			return true;
		}
	}
}
