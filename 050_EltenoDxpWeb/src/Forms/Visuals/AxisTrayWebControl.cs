/*
 * Hosts an AxisTrayWebViewControl for one axis and sizes it to the view's preferred outer height
 * across the tray's thickness. It also emits client scripts that initialize the axis tray
 * selector. Visibility is cached in a field, evaluated from isVisible at construction and again
 * each time visibilityTrigger fires, after which onVisibleChanged is called. Initialization
 * scripts are skipped when the selector is hidden, and a resize invalidates the content.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	internal sealed class AxisTrayWebControl : WebControlBase
	{
		/// <summary>Axis</summary>
		private readonly Axis axis;

		/// <summary>WebView</summary>
		private readonly AxisTrayWebViewControl viewControl;

		/// <summary>Determines if control is visible or not.</summary>
		private bool visible;

		/// <summary>
		/// The horizontal flag decides which dimension of the preferred size is fixed; scaleDock
		/// defaults to default(ScaleDock).
		/// </summary>
		public AxisTrayWebControl(Axis axis, bool horizontal, Func<bool> isVisible, Trigger visibilityTrigger, Action onVisibleChanged, ScaleDock scaleDock = default(ScaleDock))
		{
			this.axis = axis;

			this.viewControl = new AxisTrayWebViewControl(axis);
			this.viewControl.View.Settings.ScaleAxisDock = scaleDock;
			this.viewControl.View.Settings.Horizontal = horizontal;

			// A null isVisible leaves the view setting unchanged and makes the control always
			// visible.
			if (null != isVisible)
			{
				this.viewControl.View.Settings.IsVisible = isVisible;
			}
			this.visible = (null == isVisible || isVisible());

			// Without both a delegate and a trigger, visible keeps its constructor value for the
			// control's lifetime.
			if (null != isVisible && null != visibilityTrigger)
			{
				EventManager.AddEventHandler(new ExternalEventHandler(() =>
				{
					visible = isVisible.Invoke();
					onVisibleChanged.Invoke();
				}), visibilityTrigger);
			}
		}

		public override bool Visible
		{
			get
			{
				return this.visible;
			}
		}

		/// <summary>
		/// Returns the associated axis.
		/// </summary>
		public Axis Axis { get { return axis; } }
		private bool ShowSelector
		{
			// The selector shows in author mode, or otherwise only when the axis has a non-empty
			// plot expression.
			get { return IsInAuthorMode || !Axis.PlotExpression.IsEmpty; }
		}


		internal override void AttachChildren()
		{
			base.AttachChildren();
			this.AddControl(viewControl, DockStyle.None);
		}

		internal override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			var structureSize = this.viewControl.View.GetPreferredOuterHeight();

			// Vertical trays fix the width, horizontal ones the height: with preferred size 40 and
			// proposed 300x200 the result is 40x200 vertically and 300x40 horizontally.
			if (!viewControl.View.Settings.Horizontal)
			{
				return new Size(structureSize, proposedInnerSize.Height);
			}
			else
			{
				return new Size(proposedInnerSize.Width, structureSize);
			}
		}


		protected override Box CreateBoxCore(Box parentBox)
		{
			return new WebControlBox(ContainmentModel.AxisTrayArea, this, parentBox);
		}

		protected override void GetContentInitializationScripts(ScriptChanges scripts)
		{
			base.GetContentInitializationScripts(scripts);

			if (!ShowSelector)
			{
				return;
			}

			Guid visualId = viewControl.View.Id;
			var settings = viewControl.View.CreateSettings();
			var fontInfo = this.GetService<PreferenceManager>().GetPreference<Dxp.Application.UserPreferences.ExpressionPreferences>().FontInfo;

			// The control Id becomes a CSS id selector and the view id a quoted string, while the
			// settings and font bundles are inserted as raw JSON object literals.
			string initializeScript = Localization.FormatInvariant("Elteno.Visuals.AxisTrayControl.initialize('#{0}','{1}',{2}, false, true, {3});",
				Id,
				visualId,
				settings.ToJson(),
				fontInfo.ToCssBundle().ToJson()
			);

			scripts.Add(new ScriptChange(initializeScript));

			// Right-click plot context menu binding is added only when IsProfessional is set.
			if (this.IsProfessional)
			{
				scripts.Add(new ScriptChange("Elteno.Visuals.PlotContextMenu.bindRightClick('#{0}', '{1}');", Id, visualId.ToString()));
			}
		}

		protected override void OnResize(Rectangle availableArea)
		{
			base.OnResize(availableArea);
			this.InvalidateContent();
		}
	}
}
