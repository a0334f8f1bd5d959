using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.AnalyticItems {
	/// <summary>
	/// Provides access to the bookmark manager and the bookmark.
	/// </summary>
	/// <since>4.0</since>
	[ApiVersion("4.0.0")]
	[ToolContext]
	public class BookmarkContext {

		#region private fields
			
		private readonly Bookmark bookmark;
		private readonly BookmarkManager manager;
			
		#endregion
		
		#region constructors

		/// <summary>
		/// Stores both values as given, without null checks.
		/// </summary>
		internal BookmarkContext(Bookmark bookmark, BookmarkManager manager) {
			this.bookmark = bookmark;
			this.manager = manager;
		}
		
		#endregion
		
		#region public properties
		
		/// <summary>
		/// Gets the bookmark.
		/// </summary>
		/// <since>4.0</since>
		public Bookmark Bookmark { [ApiVersion("4.0.0")] get { return bookmark; } }

		/// <summary>
		/// Gets a bookmark manager.
		/// </summary>
		/// <since>4.0</since>
		public BookmarkManager BookmarkManager { [ApiVersion("4.0.0")] get { return manager; } }

		#endregion		
	}
}
