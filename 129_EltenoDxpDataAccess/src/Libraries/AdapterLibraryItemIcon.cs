using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>Represents a data library item icon.</summary>
	[DataAccessApi]
	public sealed class AdapterLibraryItemIcon {

		/// <summary>
		/// Only some of these values have public static instances. The streaming table values can
		/// be set only inside this assembly.
		/// </summary>
		internal enum Known {
			DataConnection,
			DataTable,
			DisabledDataTable,
			EnabledStreamingTable,
			DisabledStreamingTable,
			Folder,
		}

		/// <summary>Represents the icon of a data connection.</summary>
		public static readonly AdapterLibraryItemIcon DataConnection = new(Known.DataConnection);

		/// <summary>Represents the icon of an enabled data table.</summary>
		public static readonly AdapterLibraryItemIcon DataTable = new(Known.DataTable);

		/// <summary>Represents the icon of a disabled data table.</summary>
		public static readonly AdapterLibraryItemIcon DisabledDataTable = new(Known.DisabledDataTable);

		/// <summary>Represents the icon of a folder.</summary>
		public static readonly AdapterLibraryItemIcon Folder = new(Known.Folder);

		/// <summary>Creates a new instance of <see cref="AdapterLibraryItemIcon"/>.</summary>
		/// <param name="svgContent">The icon content. This content must be an SVG image tagged with <c>&lt;svg&gt;</c>.</param>
		public AdapterLibraryItemIcon(string svgContent) {
			// A null SVG is rejected. The content is not checked to be SVG.
			Robustness.ValidateArgumentNotNull(nameof(svgContent), svgContent);
			SvgContent = svgContent;
		}

		/// <summary>
		/// A known icon has a null SvgContent, so renderers must branch on KnownIcon.
		/// </summary>
		internal AdapterLibraryItemIcon(Known knownIcon) {
			KnownIcon = knownIcon;
		}

		/// <summary>The icon content. This content is an SVG image tagged with <c>&lt;svg&gt;</c>.</summary>
		public string SvgContent { get; }

		/// <summary>
		/// This is null for icons made from custom SVG.
		/// </summary>
		internal Known? KnownIcon { get; }
	}
}
