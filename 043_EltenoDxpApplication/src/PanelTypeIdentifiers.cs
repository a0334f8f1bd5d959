using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application {
	/// <summary>
	/// Contains all identifiers for the side panel types that are included in the Elteno core.
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class PanelTypeIdentifiers : TypeIdentifiers {
		/// <summary>
		/// A private constructor together with abstract means this class is used only as a holder
		/// of static identifiers.
		/// </summary>
		private PanelTypeIdentifiers() { }

		/// <summary>
		/// The filter panel type identifier.
		/// </summary>
		[ApiVersion("2.0")]
		public static readonly TypeIdentifier FilterPanel = CreateEltenoTypeIdentifier("Elteno.FilterPanel",
																																		 Properties.Resources.FilterPanelTitle);

		/// <summary>
		/// The details-on-demand panel type identifier.
		/// </summary>
		[ApiVersion("2.0")]
		public static readonly TypeIdentifier DetailsOnDemandPanel = CreateEltenoTypeIdentifier("Elteno.DetailsOnDemandPanel",
																																													Properties.Resources.DetailsOnDemandTitle);

		/// <summary>
		/// The old bookmark panel type identifier.
		/// </summary>
		[System.Obsolete("Use PanelTypeIdentifiers.BookmarkPanel2 instead.")]
		[ApiVersion("2.0")]
		public static readonly TypeIdentifier BookmarkPanel = CreateEltenoTypeIdentifier("Elteno.BookmarkPanel",
																																												Properties.Resources.BookmarkPanelTitle);

		/// <summary>
		/// The bookmark panel type identifier.
		/// </summary>
		[ApiVersion("3.3.0")]
		public static readonly TypeIdentifier BookmarkPanel2 = CreateEltenoTypeIdentifier("Elteno.BookmarkPanel2",
																																												Properties.Resources.BookmarkPanelTitle);


		/// <summary>
		/// The tag panel type identifier.
		/// </summary>
		[ApiVersion("2.0")]
		public static readonly TypeIdentifier TagPanel = CreateEltenoTypeIdentifier("Elteno.TagPanel",
																																									Properties.Resources.TagPanelTitle);

		/// <summary>
		/// The lists panel type identifier.
		/// </summary>
		[ApiVersion("3.2.0")]
		public static readonly TypeIdentifier ListsPanel = CreateEltenoTypeIdentifier("Elteno.ListsPanel",
																																										Properties.Resources.ListsPanelIdentifierDisplayName,
																																										Properties.Resources.ListsPanelIdentifierDescription);

		/// <summary>
		/// The legacy webpage panel type identifier.
		/// </summary>
		[ApiVersion("4.0.0")]
		public static readonly TypeIdentifier CollaborationPanel = CreateEltenoTypeIdentifier("Elteno.CollaborationPanel",
																																											 Properties.Resources.WebPagePanelDisplayName,
																																											 Properties.Resources.WebPagePanelIdentifierDescription);

		/// <summary>
		/// The data panel type identifier.
		/// </summary>
		[ApiVersion("5.0.0")]
		public static readonly TypeIdentifier DataPanel = CreateEltenoTypeIdentifier("Elteno.DataPanel",
																																						 Properties.Resources.DataPanelTitle,
																																						 Properties.Resources.DataPanelIdentifierDescription);

		/// <summary>
		/// The stand in panel type identifier.
		/// </summary>
		internal static readonly TypeIdentifier PanelStandIn = CreateEltenoTypeIdentifier("Elteno.PanelStandIn",
																																												"Panel Stand-in");
	}
}
