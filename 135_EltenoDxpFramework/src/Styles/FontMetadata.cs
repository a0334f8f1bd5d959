namespace Elteno.Dxp.Framework.Styles;

/// <summary> Provides access to a font as document metadata. This usually corresponds to a font in the Theme Library. </summary>
/// <remarks> Each instance of FontMetadata is immutable. This usually means that anywhere you want to change a FontMetadata, you need to create a new instance. </remarks>
[Elteno.Dxp.Internal.ApiVersionAttribute("12.5.0")]
public sealed class FontMetadata
{

	/// <summary> Initializes a new instance of the <see cref="T:Elteno.Dxp.Framework.Styles.FontMetadata" /> class. </summary><remarks> Copies all information from metadata onto the new instance. </remarks><param name="metadata"> The font metadata to copy. </param>
	internal FontMetadata(FontMetadata metadata)
	{
		FamilyName = metadata.FamilyName;
		Size = metadata.Size;
		FontStyleFlags = metadata.FontStyleFlags;
		Unit = metadata.Unit;
	}

	/// <summary> Initializes a new instance of the <see cref="T:Elteno.Dxp.Framework.Styles.FontMetadata" /> class. </summary>
	///
	/// <param name="familyName">   Font family name of the new font. </param>
	/// <param name="size">         Size in points or pixels, eg. 9.75f. </param>
	/// <param name="fontStyleFlags"> (Optional) Will default to regular if not specified. </param>
	/// <param name="unit">         (Optional) Will default to point if not specified.
	/// Eg.new FontMetadata("Arial", 15, FontStyleFlags.Bold) </param>
	[Elteno.Dxp.Internal.ApiVersionAttribute("12.5.0")]
	public FontMetadata(string familyName, float size, FontStyleFlags fontStyleFlags = FontStyleFlags.Regular, FontUnit unit = FontUnit.Point)
	{
		FamilyName = familyName;
		Size = size;
		FontStyleFlags = fontStyleFlags;
		Unit = unit;
	}

	/// <summary> Gets the font family name of the new font. </summary>
	public string FamilyName
	{
		// With no setter, the family name is fixed at construction and every copy keeps it.
		[Elteno.Dxp.Internal.ApiVersionAttribute("12.5.0")]
		get;
	}

	/// <summary> Gets the font style used. </summary>
	public FontStyleFlags FontStyleFlags
	{
		[Elteno.Dxp.Internal.ApiVersionAttribute("12.5.0")]
		get;
		// The setter stays private so only the With methods can change a fresh copy, and an
		// instance is never changed after it is handed out.
		private set;
	}

	/// <summary> Gets the size of the font. </summary>
	public float Size
	{
		[Elteno.Dxp.Internal.ApiVersionAttribute("12.5.0")]
		get;
		private set;
	}

	internal float SizeInPoints
	{
		get
		{
			// Any unit other than Point is scaled by 0.75, so 16 pixels gives 12 points and a
			// Point size is returned unchanged.
			if (Unit != FontUnit.Point)
			{
				return Size * 0.75f;
			}

			return Size;
		}
	}

	/// <summary> Gets the unit used for the size. </summary>
	public FontUnit Unit
	{
		[Elteno.Dxp.Internal.ApiVersionAttribute("12.5.0")]
		get;
		private set;
	}

	/// <summary> Returns a copy of the current font metadata, but with a new font size. </summary>
	/// <remarks> FontMetadata is immutable, so this will create a new instance with the new FontSize. </remarks>
	/// <param name="size"> The new size. </param>
	/// <param name="unit"> The new unit. </param>
	/// <returns> A new instance of FontMetadata with the new size and unit. </returns>
	[Elteno.Dxp.Internal.ApiVersionAttribute("12.5.0")]
	public FontMetadata WithSize(float size, FontUnit unit)
	{
		// The initializer runs after the copy constructor, so the new size and unit replace the
		// copied ones while family name and style are kept. The private setters can only be used
		// here because this runs inside the class.
		return new FontMetadata(this) { Size = size, Unit = unit };
	}

	/// <summary> Returns a copy of the current font metadata, but with a new font style. </summary>
	/// <remarks> FontMetadata is immutable, so this will create a new instance with the new font style. </remarks>
	/// <param name="flags"> The new Font Style. </param>
	/// <returns> A copy of the current font metadata, with the new font style. </returns>
	[Elteno.Dxp.Internal.ApiVersionAttribute("12.5.0")]
	public FontMetadata WithStyle(FontStyleFlags flags)
	{
		// Only the style is replaced; family name, size and unit are carried over from this
		// instance.
		return new FontMetadata(this) { FontStyleFlags = flags };
	}

	internal FontInfo ToFontInfo()
	{
		// FontInfo holds pixels: a Pixel size passes through unchanged; a Point size is scaled by
		// 4/3, so 12 points become 16 pixels.
		float size = Unit == FontUnit.Pixel ? Size : Size * 4f / 3f;
		return new FontInfo(
			FamilyName,
			size,
			FontStyleFlags.HasFlag(FontStyleFlags.Bold),
			FontStyleFlags.HasFlag(FontStyleFlags.Italic),
			FontStyleFlags.HasFlag(FontStyleFlags.Strikeout),
			FontStyleFlags.HasFlag(FontStyleFlags.Underline));
	}
}
