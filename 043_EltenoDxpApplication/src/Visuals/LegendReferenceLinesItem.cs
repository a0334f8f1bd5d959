/*
 * Keeps a legend entry in step with the fitting model collection's legend item. It draws nothing
 * and takes no space; instead it mirrors its Visible flag to and from that item. The target is
 * looked up through the IFittingModelHost service each time it is needed. It is null when no host
 * service is present, and then no synchronization handlers are registered.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Legend item that shows if reference lines are drawn.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(3, 0)]
	[Serializable]
	[Obsolete("Use FittingModels instead.")]
	public sealed class LegendReferenceLinesItem : LegendItem
	{
		[DoNotUseOutsideAssembly]
		internal LegendReferenceLinesItem(bool visible)
			: base(visible)
		{
		}

		/// <exclude/>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			LegendFittingModelCollectionItem implementation = this.Implementation;
			if (implementation != null)
			{
				// When this item's Visible changes, the value is copied onto the fitting model
				// legend item; the handler reads Implementation again rather than using the local
				// captured above.
				eventManager.AddEventHandler(
						InternalEventExecutionMode.ExecuteInCurrentView,
						(a, b) => { Implementation.Visible = Visible; },
						Trigger.CreatePropertyTrigger(this, PropertyNames.Visible));

				// This is the reverse direction: a change to the fitting model legend item's
				// Visible is copied back here, so toggling either one updates both.
				eventManager.AddEventHandler(
					InternalEventExecutionMode.ExecuteInCurrentView,
					(a, b) => { Visible = Implementation.Visible; },
					Trigger.CreatePropertyTrigger(implementation, PropertyNames.Visible));
			}
		}

		#region Serialization and cloning

		private LegendReferenceLinesItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Called by the framework to serialize this item.
		/// </summary>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the title of the item.
		/// </summary>
		public override string Title
		{
			get { return Resources.LegendReferenceLinesTitle; }
		}
		#endregion

		#region Public internal methods

		internal override Size OnGetPreferredSize(LegendViewContext viewContext, Elteno.Dxp.Drawing.SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
		{
			// Zero size so the item takes no room in the legend layout, matching the empty
			// OnRender below.
			return new Size(0, 0);
		}

		internal override void OnRender(LegendViewContext viewContext, Elteno.Dxp.Drawing.SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
		{
		}
		#endregion

		private LegendFittingModelCollectionItem Implementation
		{
			get
			{
				// The target is resolved on every access instead of being cached, so it follows
				// whichever host service the context currently provides.
				IFittingModelHost fittingModelHost = Context.GetService<IFittingModelHost>();
				if (fittingModelHost != null)
				{
					return fittingModelHost.FittingModels.LegendItem;
				}
				else
				{
					return null;
				}
			}
		}
	}
}
