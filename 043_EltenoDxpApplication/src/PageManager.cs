using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Document node that manages the page collection and handles their navigation.
	/// </summary>
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityFieldAdded(56, 0, "StatusBarOnTop", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(56, 0, "NavBarOnTop", typeof(bool))]
	internal sealed class PageManager : DocumentNode, IUniqueNameGenerator
	{
		//
		// Dynamic properties
		//		
		private readonly UndoableProperty<PageNavigationMode> navigationMode;
		private readonly PageCollection pages;
		private readonly UndoableProperty<bool> statusBarOnTop;
		private readonly UndoableProperty<bool> navBarOnTop;

		/// <summary>
		/// Provides the name string for all properties (and events) of Elteno.Dxp.Application.PageManager
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Protected constructor so that derived classes can override properties.
			/// </summary>
			protected PropertyNames()
				: base()
			{
			}
			
			/// <summary>
			/// Gets the property name for the <see cref="Elteno.Dxp.Application.PageManager.NavigationMode"/> property.
			/// </summary>
			/// <seealso cref="Elteno.Dxp.Application.PageNavigationMode"/>
			/// <seealso cref="Elteno.Dxp.Application.Page"/>
			public static readonly PropertyName NavigationMode = CreatePropertyName("NavigationMode");
			/// <summary>
			/// Gets the property name for the <see cref="Elteno.Dxp.Application.PageManager.StatusBarOnTop"/> property.
			/// </summary>
			public static readonly PropertyName StatusBarOnTop = CreatePropertyName("StatusBarOnTop");
			/// <summary>
			/// Gets the property name for the <see cref="Elteno.Dxp.Application.PageManager.NavBarOnTop"/> property.
			/// </summary>
			public static readonly PropertyName NavBarOnTop = CreatePropertyName("NavBarOnTop");
		}

		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Protected constructor so that derived classes can override properties.
			/// </summary>
			protected PrivatePropertyNames()
				: base()
			{
			}
			
			/// <summary>
			/// Gets the property name for the <see cref="Elteno.Dxp.Application.PageManager.Pages"/> property.
			/// This is a read-only property.
			/// </summary>
			/// <seealso cref="Elteno.Dxp.Application.Page"/>
			public static readonly PropertyName Pages = CreatePropertyName("Pages");
		}

		#region Construction / destruction

		/// <summary>
		/// Initializes the declared constructor.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PageManager()
		{
			CreateProperty(PropertyNames.NavigationMode, out this.navigationMode, PageNavigationMode.Tabs);
			CreateReadOnlyProperty(PrivatePropertyNames.Pages, new PageCollection(), out this.pages);
			CreateProperty(PropertyNames.StatusBarOnTop, out this.statusBarOnTop, false);
			CreateProperty(PropertyNames.NavBarOnTop, out this.navBarOnTop, false);
			InitRuntimeNodes();
		}
		
		private static void InitRuntimeNodes() {
		}

		/// <summary>
		/// Called when the node is configured.
		/// </summary>
		protected override void OnConfigure()
		{
			base.OnConfigure();

			// A missing preference manager or missing visualization preferences leaves both flags
			// at their constructor defaults of false.
			var visPref = Context.GetService<PreferenceManager>()?.GetPreference<VisualizationPreferences>();
			if (visPref == null) return;

			// The user's preferences overwrite the flags on every configure, so these values
			// follow the preferences rather than any earlier assignment.
			StatusBarOnTop = visPref.StatusOnTop;
			NavBarOnTop = visPref.NavOnTop;
		}

		#endregion

		internal Document Document
		{
			get { return Context.GetAncestor<Document>(); }
		}

		/// <summary>
		/// Gets a collection of all the pages that exist in the application document.
		/// </summary>
		public PageCollection Pages
		{
			get { return this.pages; }
		}

		/// <summary>
		/// Gets or sets the active page in the application document.
		/// </summary>
		/// <exception cref="ArgumentNullException">Thrown if the setter is given a <c>null</c> value.</exception>
		/// <exception cref="ArgumentException">Thrown if the setter is given a value that is not contained in <see cref="Pages"/> collection.</exception>
		public Page ActivePage {
			get { return this.Pages.ActivePage; }
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				// The active page must be one of this manager's pages; a page from another
				// document or one already removed is rejected before the collection is touched.
				if (!this.Pages.Contains(value))
					throw ExceptionHelper.Argument("The page must be part of the collection.");
				this.Pages.ActivePage = value;
			}
		}

		/// <summary>
		/// Gets the visual that is active on the active page.
		/// </summary>
		public Visual ActiveVisual {
			get {
				// With no active page, such as an empty page collection, every Active... accessor
				// returns null instead of throwing.
				if (this.ActivePage == null)
					return null;
				return this.ActivePage.ActiveVisualReference;
			}
		}
		
		/// <summary>
		/// Gets the filtering selection that is active on the active page.
		/// </summary>
		public DataFilteringSelection ActiveFiltering {
			get {
				if (this.ActivePage == null)
					return null;
				return this.ActivePage.ActiveFilteringSelectionReference;
			}
		}
		
		/// <summary>
		/// Gets the marking selection that is active on the active page.
		/// </summary>
		public DataMarkingSelection ActiveMarking {
			get {
				if (this.ActivePage == null)
					return null;
				return this.ActivePage.ActiveMarkingSelectionReference;
			}
		}
		
		/// <summary>
		/// Gets the data table that is active on the active page.
		/// </summary>
		public DataTable ActiveTable {
			get {
				if (this.ActivePage == null)
					return null;
				return this.ActivePage.ActiveDataTableReference;
			}
		}
	    
		/// <summary>
		/// Gets or sets how the active page is changed when the user switches page in the UI.
		/// </summary>
		public PageNavigationMode NavigationMode {
			get { return this.navigationMode.Value; }
			set { this.navigationMode.Value = value; }
		}

		public bool StatusBarOnTop
		{
			get { return this.statusBarOnTop.Value; }
			set { this.statusBarOnTop.Value = value; }
		}

		public bool NavBarOnTop
		{
			get { return this.navBarOnTop.Value; }
			set { this.navBarOnTop.Value = value; }
		}

		//
		// Service methods
		//
		
		#region General

		/// <summary>
		/// Returns an implementation of the specified service type
		/// that is provided by this document node or its ancestors,
		/// or <c>null</c> if no provider for the service type was found.
		/// </summary>
		/// <param name="serviceType">An object that specifies the type of service object to get.</param>
		protected override object GetService(Type serviceType)
		{
			// Child nodes that ask for a unique name generator receive this manager, so page
			// titles stay unique within the document.
			if (serviceType == typeof(IUniqueNameGenerator))
				return this;

			return base.GetService(serviceType);
		}

		#endregion

		//
		// Private methods
		//

		#region Persistence

		private PageManager(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.NavigationMode, out this.navigationMode);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Pages, out this.pages);
			// Files saved before version 56 carry no entries for these two flags, so they are
			// created with false instead of being read from the stream.
			if (GetPersistedVersion(info, context, typeof(PageManager)).GreaterThanOrEqual(56, 0)) {
                DeserializeProperty(info, context, PropertyNames.StatusBarOnTop, out this.statusBarOnTop);
                DeserializeProperty(info, context, PropertyNames.NavBarOnTop, out this.navBarOnTop);
			} else {
                // Same defaults as the regular constructor, so a document from an older version
                // loads as if both bars sat in their default position.
                CreateProperty(PropertyNames.StatusBarOnTop, out this.statusBarOnTop, false);
                CreateProperty(PropertyNames.NavBarOnTop, out this.navBarOnTop, false);
			}

			InitRuntimeNodes();
		}

		/// <summary>
		/// Gets the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">Stores the data needed for serialization. This parameter is passed uninitialized.</param>
		/// <param name="context">Describes the source and destination of a given serialized stream.</param>
		/// <seealso cref="M:System.Runtime.Serialization.IObjectReference.GetRealObject(System.Runtime.Serialization.StreamingContext)"/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			PersistenceVersionAttribute version = context.GetPersistingVersion();
			// Only persistence serialization needs the down-conversion; other serialization writes
			// the live property as it is.
			if (context.IsPersistenceSerialization()) {
				PageNavigationMode serializedNavigationMode = NavigationMode;
				// Files older than version 43 have no Off value, so Off is written as None when
				// saving in that older format; other modes are written unchanged.
				if (version.IsLessThan(43, 0) && (serializedNavigationMode == PageNavigationMode.Off))
					serializedNavigationMode = PageNavigationMode.None;	// compatibility for version < 43
				SerializeReadOnlyProperty(info, context, PropertyNames.NavigationMode, serializedNavigationMode);
			} else
				SerializeProperty(info, context, this.navigationMode);

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Pages, this.pages);
			
			// Writing these flags only for version 56 and later keeps files saved in an older
			// format readable by readers that do not expect them.
			if (version.GreaterThanOrEqual(56, 0)) {
				SerializeProperty(info, context, statusBarOnTop);
				SerializeProperty(info, context, navBarOnTop);
			}
		}

		#endregion

		string IUniqueNameGenerator.GenerateUniqueName(string nameSuggestion)
		{
			// Surrounding whitespace is trimmed first, so " Page 1 " and "Page 1" are compared as
			// the same title.
			nameSuggestion = nameSuggestion.Trim();
			return NameString.CreateUniqueName(nameSuggestion, this.Pages.Select(vp => vp.Title));
		}

		bool IUniqueNameGenerator.IsUnique(string name)
		{
			foreach (var v in this.pages) {
				// Ordinal comparison with no trimming, so titles that differ only by case or by
				// surrounding spaces count as different.
				if (string.CompareOrdinal(v.Title, name) == 0)
					return false;
			}
			return true;
		}

		string IUniqueNameGenerator.RenameUniqueName(string originalName, string suggestedName)
		{
			suggestedName = suggestedName.Trim();
			// The page being renamed is left out of the taken names, so keeping its current title
			// does not force a new suffix.
			var nameList = new List<string>(this.Pages.Count);
			foreach (var v in this.Pages) {
				// Every page whose title equals originalName is excluded, so duplicates of that
				// title are all treated as free.
				if (v.Title != originalName)
					nameList.Add(v.Title);
			}
			return NameString.CreateUniqueName(suggestedName, nameList);
		}
	}
}
