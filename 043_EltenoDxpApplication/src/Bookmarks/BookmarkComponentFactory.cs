namespace Elteno.Dxp.Application.Bookmarks
{
	using System;

	using Elteno.Dxp.Internal;

	/// <summary>
	/// Factories that creates bookmark component instances.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal abstract class BookmarkComponentFactory
	{
		/// <summary>
		/// Initializes an instance of the BookmarkComponentFactory class.
		/// </summary>
		internal BookmarkComponentFactory()
		{
		}

		/// <summary>
		/// Get the display name of the factory.
		/// <remarks>This is the name that the end-user will see.</remarks>
		/// </summary>
		internal abstract string DisplayName { get; }

		/// <summary>
		/// Create a new instance of bookmark component for the factory.
		/// </summary>
		/// <returns>The created instance.</returns>
		internal abstract BookmarkComponent CreateBookmarkComponent();
	}
}
