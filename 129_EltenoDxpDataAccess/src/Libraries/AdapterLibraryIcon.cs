using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>Represents a data library icon.</summary>
	[DataAccessApi]
	public sealed class AdapterLibraryIcon {

		internal enum Known {
			Default,
			DataStreams
		}

		/// <summary>Represents the icon used when no other icon has been set.</summary>
		public static readonly AdapterLibraryIcon Default = new(Known.Default);

		/// <summary>Creates a new instance of <see cref="AdapterLibraryIcon"/>.</summary>
		/// <param name="svgContent">The icon content. This content must be an SVG image tagged with <c>&lt;svg&gt;</c>.</param>
		public AdapterLibraryIcon(string svgContent) {
			// A null SVG is rejected. The content itself is not checked to be SVG.
			Robustness.ValidateArgumentNotNull(nameof(svgContent), svgContent);
			SvgContent = svgContent;
		}

		/// <summary>
		/// A known icon has a null SvgContent, so consumers must check KnownIcon first.
		/// </summary>
		internal AdapterLibraryIcon(Known knownIcon) {
			KnownIcon = knownIcon;
		}

		/// <summary>The icon content. This content is an SVG image tagged with <c>&lt;svg&gt;</c>.</summary>
		public string SvgContent { get; }

		/// <summary>
		/// This is null for icons made from custom SVG and set for the built-in icons.
		/// </summary>
		internal Known? KnownIcon { get; }
	}
}
