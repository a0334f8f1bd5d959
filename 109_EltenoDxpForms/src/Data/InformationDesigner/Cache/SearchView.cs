/*
 * Acts as a parentless tree node that is never stored in the cache. Its children are either
 * library search results or the information model root, depending on the current search
 * parameters. The constructor turns the requested element types into library item types and
 * subscribes to the root's Refreshed event, which only DisposeCore unsubscribes. Search replaces
 * the parameters and asks for the children again, and GetChildren reads those parameters to choose
 * between searching through the manager, showing the root, or showing the root's children.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	[DoNotUseOutsideAssembly]
	internal sealed class SearchView : CachedItem
	{
		private readonly Guid id;
		private readonly string name;
		/// <summary>
		/// Null means root mode, where children come from the cache root; otherwise children are
		/// search results for these parameters.
		/// </summary>
		private SearchParameters paras;
		private readonly List<InternalLibraryItemType> typeLimitations;
		private readonly List<ElementType> elementTypeLimitations;
		/// <summary>
		/// Set only while GetChildren runs, so that NodeAdded does not add nodes to the children
		/// while they are being rebuilt.
		/// </summary>
		private bool isRefreshing;
		private readonly bool useRootAsDefault;
		private readonly bool showRoot;

		public SearchView(InformationModelCache cache, IEnumerable<ElementType> typeLimitations)
			: this(cache, typeLimitations, true)
		{
		}

		public SearchView(InformationModelCache cache, IEnumerable<ElementType> typeLimitations, bool useRootAsDefault)
			: this(cache, typeLimitations, useRootAsDefault, useRootAsDefault)
		{
		}

		/// <summary>
		/// For example, limitations Table and Element give the item types DataSource, Column,
		/// Filter, Join, Procedure and InformationLink. The two shorter constructors pass true for
		/// useRootAsDefault and copy it into showRoot.
		/// </summary>
		public SearchView(InformationModelCache cache, IEnumerable<ElementType> typeLimitations, bool useRootAsDefault, bool showRoot)
			: base(string.Empty, cache)
		{
			this.id = Guid.NewGuid();
			this.name = id.ToString();
			this.useRootAsDefault = useRootAsDefault;
			this.showRoot = showRoot;
			cache.Root.Refreshed += Root_Refreshed;

			this.typeLimitations = new List<InternalLibraryItemType>();
			foreach (ElementType elementType in typeLimitations)
				foreach (InternalLibraryItemType.KnownType knownType in Convert(elementType))
					this.typeLimitations.Add(InternalLibraryItemType.Get(knownType));

			elementTypeLimitations = new List<ElementType>(typeLimitations);

			// Without the root as default, the view starts in search mode with type limits but no
			// pattern.
			if (!useRootAsDefault)
				paras = new SearchParameters() { ItemTypes = this.typeLimitations };
		}

		/// <summary>
		/// The library item types that hold elements of the given type: any element is a column,
		/// filter, join, procedure or information link; tables are found through their data
		/// sources. Element types that no library item type holds in this version add none.
		/// </summary>
		private static InternalLibraryItemType.KnownType[] Convert(ElementType elementType)
		{
			switch (elementType)
			{
				// DataSource and Table map to the same item type, so a limitation list with both
				// adds DataSource twice.
				case ElementType.DataSource:
				case ElementType.Table:
					return new[] { InternalLibraryItemType.KnownType.DataSource };
				case ElementType.Folder:
					return new[] { InternalLibraryItemType.KnownType.Folder };
				case ElementType.Column:
					return new[] { InternalLibraryItemType.KnownType.Column };
				case ElementType.Filter:
					return new[] { InternalLibraryItemType.KnownType.Filter };
				case ElementType.Join:
					return new[] { InternalLibraryItemType.KnownType.Join };
				case ElementType.Procedure:
					return new[] { InternalLibraryItemType.KnownType.Procedure };
				case ElementType.InformationLink:
					return new[] { InternalLibraryItemType.KnownType.InformationLink };
				case ElementType.Element:
					return new[]
					{
						InternalLibraryItemType.KnownType.Column, InternalLibraryItemType.KnownType.Filter, InternalLibraryItemType.KnownType.Join,
						InternalLibraryItemType.KnownType.Procedure, InternalLibraryItemType.KnownType.InformationLink
					};
				default:
					return new InternalLibraryItemType.KnownType[0];
			}
		}

		protected override void RemoveFromCache()
		{
			throw ExceptionHelper.InvalidOperation("The search view is never added to the cache.");
		}

		public IEnumerable<ElementType> ElementLimitations
		{
			get
			{
				return elementTypeLimitations;
			}
		}

		protected override void DisposeCore()
		{
			Cache.Root.Refreshed -= Root_Refreshed;
		}

		public override Guid Id
		{
			get
			{
				return id;
			}
		}

		public override string Name
		{
			get
			{
				return name;
			}
		}

		public override CachedItem Parent
		{
			get
			{
				return null;
			}
		}

		public override bool CanHaveChildren
		{
			get
			{
				return true;
			}
		}

		public override string Path
		{
			get
			{
				return string.Empty;
			}
		}

		public override string SearchExpression
		{
			get
			{
				return string.Empty;
			}
		}

		public bool ShowRoot
		{
			get
			{
				return showRoot;
			}
		}

		public bool IsInSearchMode
		{
			get
			{
				return paras != null;
			}
		}

		/// <summary>
		/// The added node is read from OldValue. Additions are ignored while GetChildren is
		/// rebuilding, and model errors are shown as a recoverable message instead of being thrown.
		/// </summary>
		public void NodeAdded(object sender, CachedItemChangedEventArgs e)
		{
			try
			{
				if (!isRefreshing)
					AddChild(e.OldValue);
			}
			catch (InformationModelException ex)
			{
				DesignerForm.ShowRecoverableExceptionMessage(ex, null, true, Resources.IsUnableToPerformSearch);
			}
		}

		public void Search(string searchExpression)
		{			
			// A null or empty expression leaves search mode only when the root is the default;
			// otherwise it searches by type alone.
			if (string.IsNullOrEmpty(searchExpression))
			{
				if (useRootAsDefault)
					paras = null;
				else
					paras = new SearchParameters() { ItemTypes = this.typeLimitations };
			}
			else
			{
				paras = new SearchParameters() { ItemTypes = this.typeLimitations, SearchPattern = searchExpression };
			}

			ReplaceChildren();
		}

		public override System.Drawing.Bitmap Icon
		{
			get
			{
				return null;
			}
		}

		protected override IEnumerable<CachedItem> GetChildren()
		{
			isRefreshing = true;
			List<CachedItem> result = new List<CachedItem>();

			if (paras != null)
			{
				try
				{
					// Each hit is requested with its type and associations and mapped to its
					// cached element through the cache.
					foreach (CachedModelElement element in Cache.GetCachedElements(Manager.Search(paras, LibraryEntry.Fields.Type | LibraryEntry.Fields.Associations)))
						result.Add(element);
				}
				catch (InformationModelException ex)
				{
					// A validation error is dropped silently. A communication error shows the
					// connection-lost message, and any other model error shows a recoverable one.
					// In each case the children are whatever was collected before the error.
					if (ex.FaultCode != InformationModelExceptionFaultCode.ValidationError)
					{
						if (ex.FaultCode == InformationModelExceptionFaultCode.CommunicationError)
							DesignerForm.ShowConnectionLostMessage(ex);
						else
							DesignerForm.ShowRecoverableExceptionMessage(ex, null, true, Resources.IsUnableToPerformSearch);
					}
				}
			}
			else if(showRoot)
				result.Add(Cache.Root);
			else
				result.AddRange(Cache.Root.Children);

			isRefreshing = false;

			return result;
		}

		protected override bool SupportsChildSorting(out IComparer<CachedItem> childComparer)
		{
			childComparer = CachedModelElement.Comparer;
			return true;
		}

		private void Root_Refreshed(object sender, EventArgs e)
		{
			// Only the mode that lists the root's children copies them, so only that mode is
			// rebuilt when the root refreshes; search results and the single root node are left as
			// they are.
			if (paras == null && !showRoot)
				ReplaceChildren();
		}

		protected override void RefreshCore()
		{
		}
	}
}
