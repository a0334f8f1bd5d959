/*
 * Legend entry for the sector size axis that supplies only its localized title; layout, rendering
 * and axis handling all come from LegendAxisItem.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Legend item that shows the sector size axis.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(1, 1)]
	[Serializable]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "Already public in 7.0.")]
	public sealed class LegendSectorSizeItem : LegendAxisItem
	{
		internal LegendSectorSizeItem(bool visible)
			: base(visible)
		{
		}

		/// <summary>
		/// Gets the title of the item.
		/// </summary>
		public override string Title
		{
			get { return Resources.DisplayName_SectorSize; }
		}

		#region Serialization and cloning

		/// <summary>
		/// Deserialization constructor that reads nothing itself, so all persisted state belongs to
		/// the base item.
		/// </summary>
		private LegendSectorSizeItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Called by the framework to serialize this item.
		/// </summary>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Writes only the base item's data, mirroring the constructor above, so a saved item
			// restores with no extra fields.
			base.GetObjectData(info, context);
		}
		#endregion
	}
}
