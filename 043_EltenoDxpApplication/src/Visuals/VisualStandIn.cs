/*
 * Draws a placeholder for visual content whose type is backed by a MissingExtension record.
 * Drawing fills the layout area white and centres a localized message built from the type's
 * display name and description. The record is set only by the serialization constructor, which
 * passes StandInHelper the info and GetObjectData. GetObjectData writes the base data and then the
 * same record back. Cloning also goes through StandInHelper, and after it the record's references
 * are remapped from the clone dictionary.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Visualization stand in.
	/// </summary>
	[Serializable]
	[ExtensionStandIn]
	[PersistenceVersion(2, 0)]
	internal sealed class VisualStandIn : VisualContent, IExplicitlyClonable
	{
		private readonly MissingExtension missingExtension;

		/// <summary>
		/// Does not assign missingExtension, so the record comes only from the serialization
		/// constructor.
		/// </summary>
		private VisualStandIn()
		{
		}

		internal string MissingExtensionName
		{
			get { return missingExtension.MissingExtensionName; }
		}

		/// <summary>
		/// Perform custom rendering of this visual
		/// </summary>
		/// <param name="graphics">SfGraphics on which to draw.</param>
		/// <param name="layoutRectangle">The Rectangle on which to draw the visual.</param>
		/// <param name="renderPurpose">Specifies the purpose of rendering this visual.</param>
		internal override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose)
		{
			graphics.FillRectangle(SfBrushes.White, layoutRectangle);
			using (SfStringFormat sf = new SfStringFormat())
			{
				sf.Alignment = SfStringAlignment.Center;
				sf.LineAlignment = SfStringAlignment.Center;
				// Word trimming cuts the message at a word boundary when it does not fit inside
				// the rectangle.
				sf.Trimming = SfStringTrimming.Word;
				string text = Localization.Format(Properties.Resources.VisualStandInTextFormat, TypeId.DisplayName, TypeId.Description);
				graphics.DrawString(text, SfSystemFonts.DefaultFont, SfBrushes.Black, layoutRectangle, sf);
			}
		}

		/// <summary>
		/// Accept a visualization visitor
		/// </summary>
		/// <param name="visitor"></param>
		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		private VisualStandIn(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.missingExtension = StandInHelper.Deserialize(info, context, GetObjectData);
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The record is added after the base data, into the same info that the serialization
			// constructor later hands to StandInHelper.Deserialize.
			StandInHelper.Serialize(info, context, this.missingExtension);
		}

		#region IExplicitlyClonable Members

		object IExplicitlyClonable.Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext)
		{
			return StandInHelper.Clone(this, dict, targetState, sContext, dContext);
		}

		void IExplicitlyClonable.UpdateReferences(CloneDict dict)
		{
			// Remaps the references held by the missing-extension record through dict once the
			// clone exists.
			this.missingExtension.UpdateReferences(dict);
		}
		#endregion
	}
}
