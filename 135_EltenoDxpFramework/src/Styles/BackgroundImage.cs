/*
 * Describes a CSS background as three kinds of value: an image (none or a URL), a repeat mode for
 * each axis, and a size. Each one renders its CSS property value through ToHtmlCss. All state sits
 * in readonly fields that are set at construction. BackgroundImageUrl, BackgroundRepeat and
 * BackgroundSize persist through ISerializable: GetObjectData writes named keys, and a private
 * constructor reads them back under the same names. BackgroundRepeat and BackgroundSize compare by
 * value, and their ToString puts the CSS property name in front of the ToHtmlCss result.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

// This namespace holds classes related to visual styles, i.e. how the building blocks of the
// application look.
namespace Elteno.Dxp.Framework.Styles;

/// <summary>
/// Base for background-image values; each subclass supplies, through ToHtmlCss, the text that
/// follows background-image: in CSS.
/// </summary>
[Serializable]
[Immutable]
[PersistenceVersion(15, 0)]
internal abstract class BackgroundImage {

	[DoNotUseOutsideAssembly]
	internal BackgroundImage() { }

	[DoNotUseOutsideAssembly]
	internal BackgroundImage(SerializationInfo info, StreamingContext context) { }

	#region Methods
	internal abstract string ToHtmlCss();
	#endregion
}

[Serializable]
[Immutable]
[PersistenceVersion(15, 0)]
internal class BackgroundImageNone : BackgroundImage {

	[DoNotUseOutsideAssembly]
	internal BackgroundImageNone() { }

	[DoNotUseOutsideAssembly]
	internal BackgroundImageNone(SerializationInfo info, StreamingContext context) { }

	#region Methods
	/// <summary>
	/// The CSS keyword that shows no background image at all.
	/// </summary>
	internal override string ToHtmlCss() => "none";
	#endregion
}

[Serializable]
[Immutable]
[PersistenceVersion(15, 0)]
internal sealed class BackgroundImageUrl : BackgroundImage, ISerializable {
	#region Fields
	private readonly string url;
	#endregion

	#region Constructor
	/// <summary>
	/// The url is stored exactly as given and placed inside url(...), so img/a.png renders as
	/// url(img/a.png).
	/// </summary>
	public BackgroundImageUrl(string url) {
		this.url = url;
	}

	/// <summary>
	/// Used by ISerializable deserialization; the "url" key must match the one GetObjectData
	/// writes.
	/// </summary>
	private BackgroundImageUrl(SerializationInfo info, StreamingContext context) {
		this.url = info.GetString("url");
	}
	#endregion

	#region Properties
	public string Url => this.url;
	#endregion

	#region Methods
	/// <summary>
	/// Implemented explicitly, so it can only be called through the ISerializable interface.
	/// </summary>
	void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("url", this.Url);
	}

	internal override string ToHtmlCss() => string.Format("url({0})", this.Url);
	#endregion
}

[Serializable]
[PersistenceVersion(18, 0)]
internal class BackgroundRepeat : ISerializable {
	private readonly BackgroundRepeatValue repeatX;
	private readonly BackgroundRepeatValue repeatY;

	/// <summary>
	/// Puts the same value on both axes, which ToHtmlCss then renders as a single keyword.
	/// </summary>
	public BackgroundRepeat(BackgroundRepeatValue repeat)
		: this(repeat, repeat) {
	}

	public BackgroundRepeat(BackgroundRepeatValue repeatX, BackgroundRepeatValue repeatY) {
		this.repeatX = repeatX;
		this.repeatY = repeatY;
	}

	/// <summary>
	/// The "repeat-x" and "repeat-y" keys must stay identical to those written in GetObjectData.
	/// </summary>
	private BackgroundRepeat(SerializationInfo info, StreamingContext context) {
		this.repeatX = info.GetValue<BackgroundRepeatValue>("repeat-x");
		this.repeatY = info.GetValue<BackgroundRepeatValue>("repeat-y");
	}

	public BackgroundRepeatValue RepeatX {
		get {
			return this.repeatX;
		}
	}

	public BackgroundRepeatValue RepeatY {
		get {
			return this.repeatY;
		}
	}

	public override bool Equals(object obj) {
		var other = obj as BackgroundRepeat;
		if (other == null) return false;
		return other.RepeatX == this.RepeatX && other.RepeatY == this.RepeatY;
	}

	public override int GetHashCode() {
		// Uses both fields that Equals compares, so equal instances hash alike; scaling the x
		// value by 37 makes swapped axes usually hash differently.
		return (this.RepeatX.GetHashCode() * 37) + this.RepeatY.GetHashCode();
	}

	public override string ToString() {
		return Localization.FormatInvariant("background-repeat: " + this.ToHtmlCss());
	}

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("repeat-x", this.RepeatX);
		info.AddValue("repeat-y", this.RepeatY);
	}

	internal string ToHtmlCss() {
		// Space, Round and NoRepeat have their own keywords; every other value falls back to
		// repeat.
		Func<BackgroundRepeatValue, string> valueToString = value => {
			switch (value) {
				case BackgroundRepeatValue.Space:
					return "space";
				case BackgroundRepeatValue.Round:
					return "round";
				case BackgroundRepeatValue.NoRepeat:
					return "no-repeat";
				default:
					return "repeat";
			}
		};

		// Equal axes collapse to one keyword; otherwise x comes first, e.g. Repeat on x and
		// NoRepeat on y give "repeat no-repeat".
		return this.RepeatX == this.RepeatY
			? valueToString(this.RepeatX)
			: string.Format(CultureInfo.InvariantCulture, "{0} {1}", valueToString(this.RepeatX), valueToString(this.RepeatY));
	}
}

[Serializable]
[PersistenceVersion(18, 0)]
internal class BackgroundSize : ISerializable {
	private readonly float? height;
	private readonly BackgroundSizeType sizeType;
	private readonly float? width;

	public BackgroundSize(BackgroundSizeType sizeType, float? width = null, float? height = null) {
		// Width and height belong only to WidthAndHeightSpecified; for any other type, a width or
		// height is reported through ExceptionHelper.Argument. With WidthAndHeightSpecified,
		// either one may still be null, and ToHtmlCss renders that as auto.
		if (sizeType != BackgroundSizeType.WidthAndHeightSpecified) {
			if (width != null || height != null) {
				ExceptionHelper.Argument("Cannot specify width and height when size type is {0}", sizeType);
			}
		}

		this.sizeType = sizeType;
		this.width = width;
		this.height = height;
	}

	private BackgroundSize(SerializationInfo info, StreamingContext context) {
		this.sizeType = info.GetValue<BackgroundSizeType>("sizeType");
		// Width and height are read only for WidthAndHeightSpecified, because GetObjectData writes
		// them only in that case; other types keep both null.
		if (this.sizeType == BackgroundSizeType.WidthAndHeightSpecified) {
			this.width = info.GetValue<float?>("width");
			this.height = info.GetValue<float?>("height");
		}
	}

	public float? Height {
		get {
			return this.height;
		}
	}

	public BackgroundSizeType SizeType {
		get {
			return this.sizeType;
		}
	}

	public float? Width {
		get {
			return this.width;
		}
	}

	public override bool Equals(object obj) {
		var other = obj as BackgroundSize;
		if (other == null) return false;
		return other.SizeType == this.SizeType && other.Width == this.Width && other.Height == this.Height;
	}

	public override int GetHashCode() {
		// Combines all three fields that Equals compares, so equal sizes always hash the same.
		return ((this.SizeType.GetHashCode() * 37) + this.Height.GetHashCode()) * 37 + this.Width.GetHashCode();
	}

	public override string ToString() {
		return "background-size: " + this.ToHtmlCss();
	}

	public void GetObjectData(SerializationInfo info, StreamingContext context) {
		info.AddValue("sizeType", this.sizeType);
		if (this.SizeType == BackgroundSizeType.WidthAndHeightSpecified) {
			info.AddValue("width", this.Width);
			info.AddValue("height", this.Height);
		}
	}

	internal string ToHtmlCss() {
		// A set value becomes invariant-culture pixels whatever the thread culture, e.g. 12.5
		// gives 12.5px; null becomes auto.
		Func<float?, string> valueToString = value => value != null ? value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "px" : "auto";

		switch (this.SizeType) {
			case BackgroundSizeType.Auto:
				return "auto";

			case BackgroundSizeType.Contain:
				return "contain";

			case BackgroundSizeType.Cover:
				return "cover";

			default:
				// WidthAndHeightSpecified and any other type end up here, e.g. width 100 and no
				// height give "100px auto".
				return Localization.FormatInvariant("{0} {1}", valueToString(this.width), valueToString(this.height));
		}
	}
}
