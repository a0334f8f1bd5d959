namespace Elteno.Dxp.Application.Bookmarks
{
	using System;

	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Factory that creates <see cref="ActiveVisualBookmarkComponent"/> instances.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class ActiveVisualBookmarkComponentFactory : BookmarkComponentFactory
	{
		/// <summary>
		/// Initializes an instance of the ActiveVisualBookmarkComponentFactory class.
		/// </summary>
		internal ActiveVisualBookmarkComponentFactory()
		{
		}

		#region Overrides

		/// <inheritdoc/>
		internal override string DisplayName
		{
			// The name the end user sees for this kind of component.
			get { return Resources.BookmarkActiveVisualDescription; }
		}

		/// <inheritdoc/>
		internal override BookmarkComponent CreateBookmarkComponent()
		{
			// Returns a new component that is not attached; it must be added to a bookmark before
			// Update or Apply.
			return new ActiveVisualBookmarkComponent();
		}

		#endregion // Overrides
	}
}
