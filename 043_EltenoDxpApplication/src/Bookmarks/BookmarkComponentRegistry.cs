namespace Elteno.Dxp.Application.Bookmarks
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using Elteno.Dxp.Framework.ApplicationModel;

	using Elteno.Dxp.Internal;

	/// <summary>
	/// The BookmarkComponentRegistry defines a component registry for bookmark component.
	/// </summary>
	internal sealed class BookmarkComponentRegistry : ExtensionRegistry
	{
		/// <summary>
		/// Kept in registration order; duplicates are not rejected, so one factory type may appear
		/// more than once.
		/// </summary>
		private readonly List<BookmarkComponentFactory> bookmarkComponentFactories = new List<BookmarkComponentFactory>();

		#region Constructors

		internal BookmarkComponentRegistry()
		{
		}

		#endregion // Constructors

		#region Methods

		/// <summary>
		/// Registers new bookmark component factory.
		/// </summary>
		/// <param name="bookmarkComponentFactory">The bookmark component factory to be registered.</param>
		/// <exception cref="System.InvalidOperationException">Thrown when called outside an
		/// initialization handler.</exception>
		internal void Register(BookmarkComponentFactory bookmarkComponentFactory)
		{
			// Throws unless called during extension initialization, so the list cannot change
			// after it is read.
			ValidateModificationAllowed();
			this.bookmarkComponentFactories.Add(bookmarkComponentFactory);
		}

		#endregion // Methods

		#region Properties

		/// <summary>
		/// The bookmark component factories (read-only).
		/// </summary>
		/// <returns>Returns the bookmark component factories.</returns>
		/// <exception cref="System.InvalidOperationException">Thrown when called after
		/// a document model has been created by active extensions.</exception>
		internal IList<BookmarkComponentFactory> BookmarkComponentFactories
		{
			get
			{
				ValidateReadingAllowed();
				// A read-only wrapper over the live list rather than a copy; callers cannot add to
				// it.
				return new ReadOnlyCollection<BookmarkComponentFactory>(this.bookmarkComponentFactories);
			}
		}

		#endregion // Properties

		#region Internal Methods

		/// <summary>
		/// Finds a particular bookmark component factory.    
		/// </summary>
		/// <typeparam name="T">The type of the factory to find.</typeparam>
		/// <exception cref="System.InvalidOperationException">Thrown when called after
		/// a document model has been created by active extensions.</exception>
		[DoNotUseOutsideAssembly]
		internal BookmarkComponentFactory FindFactory<T>() where T : BookmarkComponentFactory
		{
			ValidateReadingAllowed();
			// Matches the exact type only, so subclasses of T are not found; returns null when
			// nothing matches and the first match when there are duplicates.
			return this.bookmarkComponentFactories.Find(factory => factory.GetType() == typeof(T));
		}

		#endregion // Internal Methods
	}
}
