using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a legend item that could not be deserialized due to a missing extension.
	/// </summary>
	[PersistenceVersion(2, 0)]
	[Serializable]
	[ExtensionStandIn]
	[ApiVersion("2.0")]
	public sealed class LegendItemStandIn : LegendItem, IExplicitlyClonable
	{
		/// <summary>
		/// This field holds whatever data the missing extension saved, so the data can be written
		/// back unchanged.
		/// </summary>
		private readonly MissingExtension missingExtension;

		/// <summary>
		/// Constructor intended to be used by serialization code only.
		/// </summary>
		LegendItemStandIn()
			: base(false)
		{

		}

		/// <summary>
		/// Returns the name of the missing legend item.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal string MissingExtensionName
		{
			get { return this.missingExtension.MissingExtensionName; }
		}

		#region Persistence

		/// <summary>
		/// Constructs a <c>LegendItemStandIn</c> from persistent storage (serialization).
		/// </summary>
		/// <param name="info">SerializationInfo object holding the serialized data.</param>
		/// <param name="context">Context for the deserialization.</param>
		LegendItemStandIn(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// base.GetObjectData is passed in, presumably so the helper can tell which fields
			// belong to the base class apart from the extension's own fields.
			this.missingExtension = StandInHelper.Deserialize(info, context, base.GetObjectData);
		}

		/// <summary>
		/// Used to preserve the user options in persistent storage (serialization).
		/// </summary>
		/// <param name="info">SerializationInfo to populate with data.</param>
		/// <param name="context">Context for the serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The preserved extension data is written after the base fields so that the missing
			// type's content survives a save.
			StandInHelper.Serialize(info, context, this.missingExtension);
		}

		#endregion

		#region IExplicitlyClonable

		object IExplicitlyClonable.Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext,
			StreamingContext dContext)
		{
			return StandInHelper.Clone(this, dict, targetState, sContext, dContext);
		}

		void IExplicitlyClonable.UpdateReferences(CloneDict dict)
		{
			// The references inside the preserved data are remapped to the cloned objects after a
			// clone.
			this.missingExtension.UpdateReferences(dict);
		}

		#endregion

		#region Render

		internal override Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
		{
			return new Size(0, 0);
		}

		internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
		{
		}

		#endregion

		/// <summary>
		/// Title of the legend item.<br/>
		/// Used by clients that need to display the legend item.
		/// </summary>
		[ApiVersion("2.0")]
		public override string Title
		{
			get { return string.Empty; }
		}
	}
}
