/*
 * Builds toolbox entries for component types, taking each entry's description and icon from the
 * custom attributes on the type, inherited ones included. ComponentToolboxBitmapAttribute names an
 * image that is resolved relative to ToolboxBitmapIdentifier, the same type the item constructor
 * passes to GetImage. If reading the attributes throws InvalidOperationException or
 * TypeLoadException, the exception message becomes the item's description.
 */
namespace Elteno.Dxp.Forms.Design
{
	using System;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Runtime.Serialization;
	using System.ComponentModel;
	using Elteno.Dxp.Forms.Design.ToolboxBitmaps;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

    [AttributeUsage(AttributeTargets.Class)]
	[EltenoInternal]
	public sealed class ComponentToolboxBitmapAttribute : ToolboxBitmapAttribute
	{
		/// <summary>
		/// The image name is resolved against ToolboxBitmapIdentifier rather than against the
		/// decorated class.
		/// </summary>
		public ComponentToolboxBitmapAttribute(string imageName)
			: base(typeof(ToolboxBitmapIdentifier), imageName)
		{
		}
	}

	/// <summary>
	/// GUI representation of to toolbox item.
	/// </summary>
	[Serializable]
	[EltenoInternal]
	public sealed class ComponentToolboxItem : ToolboxItem
	{
		/// <summary>The normal constructor.</summary>
		/// <param name="toolType">Class of <see cref="Control">Control</see></param>
		public ComponentToolboxItem(Type toolType)
			: base(toolType)
		{
			// A null type keeps whatever the base constructor set up, with no description or
			// bitmap added.
			if (toolType == null)
			{
				return;
			}

			object[] attributes = null;

			try
			{
				attributes = toolType.GetCustomAttributes(true);
			}
			catch (InvalidOperationException e)
			{
				Description = Localization.FormatInvariant(
					"Unable to retrieve toolbox information. InvalidOperationException message: {0}", e.Message);

				return;
			}
			catch (TypeLoadException e)
			{
				Description = Localization.FormatInvariant("Unable to retrieve toolbox information. TypeLoadException message: {0}", e.Message);
				return;
			}

			if (attributes == null)
			{
				return;
			}

			bool hasDescription = false;
			bool hasToolboxImage = false;

			// The flags make the first matching attribute win. A bitmap attribute whose GetImage
			// returns null leaves hasToolboxImage false, so a later bitmap attribute can still
			// supply the icon.
			foreach (Attribute attribute in attributes)
			{
				var description = attribute as DescriptionAttribute;
				if (!hasDescription && description != null)
				{
					Description = description.Description;
					hasDescription = true;
				}

				var toolboxImage = attribute as ToolboxBitmapAttribute;
				if (!hasToolboxImage && toolboxImage != null)
				{
					Image image = toolboxImage.GetImage(typeof(ToolboxBitmapIdentifier));

					if (image != null)
					{
						Bitmap = new Bitmap(image);
						hasToolboxImage = true;
					}
				}
			}
		}

		/// <summary>
		/// Serialization constructor; the base Deserialize restores the item's state.
		/// </summary>
		private ComponentToolboxItem(SerializationInfo info, StreamingContext context)
		{
			Deserialize(info, context);
		}
	}
}
