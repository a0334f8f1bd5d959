using System;
using Elteno.Dxp.Application.Export.Pdf;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
	/// <summary>
	/// Please do not use this object.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class GraphicalSettingsPresentation
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="GraphicalSettingsPresentation" /> class.
		/// </summary>
		/// <param name="itemId">The id of the item.</param>
		/// <param name="itemName">The name of the item.</param>
		/// <param name="graphicsMode">The graphics mode.</param>
		public GraphicalSettingsPresentation(Guid itemId, string itemName, GraphicsMode graphicsMode)
		{
			this.itemGuid = itemId;
			this.itemName = itemName;
			this.graphicsMode = graphicsMode;
			this.graphicsModeLocalText = LocalizationManager.GetLocalizedTextForGraphicsMode(graphicsMode);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the Global Id of visualization.
		/// </summary>
		public Guid ItemGuid
		{
			get { return itemGuid; }
		}

		/// <summary>
		/// Gets the name of the visualization.
		/// </summary>
		public string ItemName
		{
			get { return itemName; }
		}

		/// <summary>
		/// Gets or sets the graphics mode local text.
		/// </summary>
		public string GraphicsModeLocalText
		{
			get { return this.graphicsModeLocalText; }
			set
			{
				this.graphicsModeLocalText = value;
				// Any text other than the localized Vector text sets Raster, including unknown or
				// null values.
				if (this.graphicsModeLocalText == LocalizationManager.GetLocalizedTextForGraphicsMode(GraphicsMode.Vector))
				{
					this.graphicsMode = GraphicsMode.Vector;
				}
				else
				{
					this.graphicsMode = GraphicsMode.Raster;
				}
			}
		}

		/// <summary>
		/// Gets the graphics mode.
		/// </summary>
		public GraphicsMode GraphicsMode
		{
			get { return graphicsMode; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </returns>
		public override string ToString()
		{
			return this.graphicsModeLocalText;
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>
		/// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public override bool Equals(object obj)
		{
			GraphicalSettingsPresentation converted = obj as GraphicalSettingsPresentation;
			// Compares on the text rather than the GraphicsMode, so two texts that both map to
			// Raster still count as different.
			return converted != null && (converted.ItemGuid == ItemGuid && converted.ItemName == ItemName && converted.GraphicsModeLocalText == GraphicsModeLocalText);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public override int GetHashCode()
		{
			unchecked
			{
				const int HashCodeContribution = 13;
				const int HashPrime = 7;

				// Combines the id, name and text with factor 7, in the same fields Equals
				// compares. The hash changes when GraphicsModeLocalText is set, so an instance
				// should not be changed while it is kept in a hash-based collection.
				int hashCode = HashCodeContribution * HashPrime + this.itemGuid.GetHashCode();
				// Throws if the item name is null, though Equals accepts a null name.
				hashCode = hashCode * HashPrime + this.itemName.GetHashCode();
				hashCode = hashCode * HashPrime + this.graphicsModeLocalText.GetHashCode();
				return hashCode;
			}
		}

		#endregion

		#region Data Members

		private Guid itemGuid;
		private readonly string itemName;

		private string graphicsModeLocalText;
		private GraphicsMode graphicsMode;

		#endregion
	}
}
