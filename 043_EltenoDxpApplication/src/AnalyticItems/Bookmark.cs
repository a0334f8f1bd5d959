/*
 * Captures, stores and restores the state of a document as a bookmark made of optional component
 * items (active page, active visual, page configuration, filter settings and organization, data
 * properties and markings), selected by BookmarkComponentFlags. A bookmark is built in one of
 * three ways: from a live document through Create, by cloning another bookmark with new
 * properties, or by reading the XML written by SaveXml, which ReadFromZip reaches after loading
 * the embedded resources stored beside it. Apply first intersects the stored flags with the
 * requested ones and collects and matches the data column contexts of the selected items, then
 * pushes each selected item back into the document. Properties carries the metadata used to build
 * a bookmark, and BookmarkApplyContext carries the options for one Apply call and gathers the
 * issues reported during it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Text;
using System.Xml;
using log4net;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.UserDirectory;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Services;
using Utilities = Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// A bookmark stores the state of an <see cref="Document"/>.
	/// </summary>
	[ApiVersion("3.3.0")]
	public sealed class Bookmark
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(Bookmark));
		/// <summary>
		/// Read once from this assembly's name and exposed through AssemblyVersion.
		/// </summary>
		private static readonly Version Version = typeof(Bookmark).Assembly.GetName().Version;

		private readonly ActivePageAnalyticItem activePage;
		private readonly ActiveVisualAnalyticItem activeVisual;
		private readonly string author;
		private readonly string authorDisplayName;
		/// <summary>
		/// Which component items this bookmark claims to hold; when read from XML it is rebuilt
		/// from the child elements present, not from a stored value.
		/// </summary>
		private readonly BookmarkComponentFlags components;
		private readonly DataPropertiesAnalyticItem dataProperties;
		private readonly Filters.FilterOrganizationAnalyticItem filterOrganization;
		private readonly Filters.FilterSettingsAnalyticItem filterSettings;
		private readonly Guid id;
		private readonly bool isPublic;
		private readonly DataMarkingSelectionCollectionAnalyticItem markings;
		private readonly DateTime modified;
		private readonly string name;
		private readonly PageConfigurationAnalyticItem pageConfiguration;

		private readonly Comment comment; // Info about comment, or null for regular bookmark

		/// <summary>
		/// Copies only the metadata; every component item stays null, so the other constructors
		/// must fill them.
		/// </summary>
		private Bookmark(Properties properties)
		{
			this.id = properties.Id;
			this.name = properties.Name;
			this.isPublic = properties.IsPublic;
			this.modified = properties.Modified;
			this.author = properties.Author;
			this.authorDisplayName = properties.AuthorDisplayName;
			this.components = properties.Components;
			this.comment = properties.Comment;
		}

		/// <summary>
		/// Takes the template's component items as they are instead of capturing new ones, while
		/// metadata and the Components flags come from properties, so the flags may name items that
		/// are null here.
		/// </summary>
		private Bookmark(Bookmark template, Properties properties)
			: this(properties)
		{
			this.pageConfiguration = template.pageConfiguration;
			this.filterSettings = template.filterSettings;
			this.filterOrganization = template.filterOrganization;
			this.dataProperties = template.dataProperties;
			this.markings = template.markings;
			this.activePage = template.activePage;
			this.activeVisual = template.ActiveVisual;
		}

		/// <summary>
		/// Captures the current state of the document, building each component item only when its
		/// flag is set in properties.
		/// </summary>
		private Bookmark(Document document, Properties properties, Page page)
			: this(properties)
		{
			// Fetched up front but used only by the page configuration item.
			BookmarkManager bookmarkManager = document.Context.GetService<BookmarkManager>();

			if (properties.HasComponent(BookmarkComponentFlags.ActivePage))
			{
				// The context with the currently active visual.
				this.activePage = new ActivePageAnalyticItem(document);
			}

			if (properties.HasComponent(BookmarkComponentFlags.ActiveVisual))
			{
				// The currently active visual.
				this.activeVisual = new ActiveVisualAnalyticItem(document);
			}
			// Without a page, the page-bound components are left null even if their flags are set.
			// The flags in properties are still copied to components, so Apply may see a set flag
			// with a null item, which it skips.
			if (page != null)
			{
				if (properties.HasComponent(BookmarkComponentFlags.PageConfiguration))
				{
					// Visuals.
					this.pageConfiguration = new PageConfigurationAnalyticItem(page, bookmarkManager, properties);
				}

				if (properties.HasComponent(BookmarkComponentFlags.FilterSettings))
				{
					// Filters settings.
					this.filterSettings = new Filters.FilterSettingsAnalyticItem(page.FilterPanel);
				}

				if (properties.HasComponent(BookmarkComponentFlags.FilterOrganization))
				{
					// Filters organization.
					this.filterOrganization = new Filters.FilterOrganizationAnalyticItem(page.FilterPanel);
				}

				if (properties.HasComponent(BookmarkComponentFlags.Properties))
				{
					// visual properties, and page data properties
					this.dataProperties = DataPropertiesAnalyticItem.CreateFromPage(page);
				}
			}

			// Markings come from the document data, so they are captured whether or not a page is
			// given.
			if (properties.HasComponent(BookmarkComponentFlags.MarkedRecords))
			{
				// Markings.
				this.markings = new DataMarkingSelectionCollectionAnalyticItem(document.Data.Markings);
			}
		}

		/// <summary>
		/// Rebuilds a bookmark from the element written by SaveXml; only ReadFromXml calls it, so
		/// any exception here surfaces as a SerializationException.
		/// </summary>
		private Bookmark(XmlElement xmlElement, AnalyticItemSerializationContext context, IDictionary<Guid, User> bookmarkIdToUserMapping = null)
		{
			// When GenerateNewId is set, as ReadFromZip does, a fresh id replaces the stored one;
			// otherwise a missing or malformed Id attribute makes XmlConvert throw.
			this.id = context.GenerateNewId ? Guid.NewGuid() : XmlConvert.ToGuid(xmlElement.GetAttribute("Id"));
			this.name = XmlStringConvert.Decode(xmlElement.GetAttribute("Name"));
			this.isPublic = XmlConvert.ToBoolean(xmlElement.GetAttribute("IsPublic"));
			// Read with the same serialization mode that SaveXml uses to write Modified.
			this.modified = XmlConvert.ToDateTime(xmlElement.GetAttribute("Modified"), XmlDateTimeSerializationMode.Unspecified);

			this.comment = Comment.ReadFromXml(xmlElement);

			//Handle explicitly that it could be in old format where it was saved as user name and not composite name.
			//Attempt to load user object and ensure author is saved as composite name.
			string authorFromXml = XmlStringConvert.Decode(xmlElement.GetAttribute("Author"));
			// Id was assigned above, so with GenerateNewId the lookup uses the fresh id. The
			// author is replaced only if the mapping has a non-null user for this id, the stored
			// author equals that user's Name and differs from its CompositeName; for example
			// stored "U" with Name "U" and CompositeName "C" gives "C", while stored "C" is kept.
			// The cast throws if the mapped user is not a ServerPrincipal.
			if (bookmarkIdToUserMapping != null && bookmarkIdToUserMapping.ContainsKey(Id) && bookmarkIdToUserMapping[Id] != null
				&& authorFromXml.EqualsOrdinal(((ServerPrincipal)bookmarkIdToUserMapping[Id]).Name) && !authorFromXml.EqualsOrdinal(((ServerPrincipal)bookmarkIdToUserMapping[Id]).CompositeName))
			{
				this.author = ((ServerPrincipal)bookmarkIdToUserMapping[id]).CompositeName;
			}
			else
			{
				this.author = authorFromXml;
			}

			// Without the attribute the field stays null and AuthorDisplayName falls back to
			// Author.
			if (xmlElement.HasAttribute("AuthorDisplayName"))
			{
				this.authorDisplayName = xmlElement.GetAttribute("AuthorDisplayName");
			}

			// Starts empty; each child element found below adds its flag, so the flags match
			// exactly the items that were read.
			this.components = BookmarkComponentFlags.None;

			// A relative name here matches only a direct child element of the bookmark element.
			if (xmlElement.SelectSingleNode("ActivePage") is XmlElement activePageElement)
			{
				// The context with the currently active visual.
				this.activePage = new ActivePageAnalyticItem(activePageElement);
				this.components |= BookmarkComponentFlags.ActivePage;
			}

			if (xmlElement.SelectSingleNode("ActiveVisual") is XmlElement activeVisualElement)
			{
				// The current active visual.
				this.activeVisual = new ActiveVisualAnalyticItem(activeVisualElement);
				this.components |= BookmarkComponentFlags.ActiveVisual;
			}

			if (xmlElement.SelectSingleNode("PageConfiguration") is XmlElement pageConfigurationElement)
			{
				// Visuals.
				this.pageConfiguration = new PageConfigurationAnalyticItem(pageConfigurationElement, context);
				this.components |= BookmarkComponentFlags.PageConfiguration;
			}

			if (xmlElement.SelectSingleNode("FilterSettings") is XmlElement filterSettingsElement)
			{
				// Filter settings.
				this.filterSettings = new Filters.FilterSettingsAnalyticItem(filterSettingsElement);
				this.components |= BookmarkComponentFlags.FilterSettings;
			}

			if (xmlElement.SelectSingleNode("FilterOrganization") is XmlElement filterOrganizationElement)
			{
				// Filter organization.
				this.filterOrganization = new Filters.FilterOrganizationAnalyticItem(filterOrganizationElement);
				this.components |= BookmarkComponentFlags.FilterOrganization;
			}

			if (xmlElement.SelectSingleNode("DataProperties") is XmlElement dataPropertiesElement)
			{
				// Various visual properties.
				this.dataProperties = new DataPropertiesAnalyticItem(dataPropertiesElement, context);
				this.components |= BookmarkComponentFlags.Properties;
			}

			if (xmlElement.SelectSingleNode("Markings") is XmlElement markingsElement)
			{
				// Markings.
				this.markings = new DataMarkingSelectionCollectionAnalyticItem(markingsElement, context);
				this.components |= BookmarkComponentFlags.MarkedRecords;
			}
		}

		#region Public API

		/// <summary>
		/// The author of the bookmark.
		/// </summary>
		[ApiVersion("3.3.0")]
		public string Author => this.author;

		/// <summary>
		/// The type of the bookmark.
		/// </summary>
		[ApiVersion("3.3.0")]
		public BookmarkComponentFlags Components => this.components;

		/// <summary>
		/// The globally unique id. This value does not change when the bookmark is resaved or changed.
		/// </summary>
		[ApiVersion("3.3.0")]
		public Guid Id => this.id;

		/// <summary>
		/// A value indicating whether the bookmark is shared or private.
		/// </summary>
		[ApiVersion("3.3.0")]
		public bool IsPublic => this.isPublic;

		/// <summary>
		/// The last modification time. This value does not change when the id of the bookmark is changed.
		/// </summary>
		[ApiVersion("3.3.0")]
		public DateTime Modified => this.modified;

		/// <summary>
		/// The name of the bookmark.
		/// </summary>
		[ApiVersion("3.3.0")]
		public string Name => this.name;

		/// <summary>
		/// Returns the display name unless it is null or empty, then the author.
		/// </summary>
		internal string AuthorDisplayName
		{
			get
			{
				if (!string.IsNullOrEmpty(this.authorDisplayName))
				{
					return this.authorDisplayName;
				}
				return this.Author;
			}
		}

		internal static Version AssemblyVersion
		{
			get
			{
				return Version;
			}
		}

		internal Comment Comment
		{
			get { return this.comment; }
		}

		internal ActiveVisualAnalyticItem ActiveVisual
		{
			get { return this.activeVisual; }
		}

		internal ActivePageAnalyticItem ActivePage
		{
			get { return this.activePage; }
		}

		internal bool HasComment => this.comment != null;

		[ApiVersion("3.3.0")]
		public override bool Equals(object obj)
		{
			// Only the metadata and the comment are compared; the component items, the display
			// name and the Components flags are not, so two bookmarks with different captured
			// states but the same metadata are equal.
			Bookmark other = obj as Bookmark;
			if (other == null)
			{
				return false;
			}

			return
				this.id == other.id &&
				this.name == other.name &&
				this.isPublic == other.isPublic &&
				this.modified == other.modified &&
				this.author == other.author &&
				this.comment == other.comment
				;
		}

		[ApiVersion("3.3.0")]
		public override int GetHashCode()
		{
			// Mixes the same fields Equals compares: start at 23, then multiply by 37 and add each
			// hash, letting overflow wrap; for an id hash h the first step gives 23 * 37 + h = 851
			// + h.
			unchecked
			{
				int result = 23;
				result = result * 37 + this.id.GetHashCode();
				result = result * 37 + this.name.GetHashCodeOrdinal();
				result = result * 37 + this.isPublic.GetHashCode();
				result = result * 37 + this.modified.GetHashCode();
				result = result * 37 + this.author.GetHashCodeOrdinal();
				// A null comment adds nothing, so such bookmarks hash on the five other fields
				// alone.
				if (this.comment != null)
					result = result * 37 + this.comment.GetHashCode();
				return result;
			}
		}
		#endregion

		#region Internal API
		/// <summary>
		/// Creates a new bookmark according to properties.
		/// </summary>
		internal static Bookmark Create(Document document, Properties properties)
		{
			// Uses the document's active page; if there is none, the page-bound components are
			// left out.
			return new Bookmark(document, properties, document.ActivePageReference);
		}

		internal static Bookmark Create(Document document, Properties properties, Page page)
		{
			return new Bookmark(document, properties, page);
		}

		/// <summary>
		/// Creates a new bookmark by cloning the other bookmark according to the bookmark properties.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static Bookmark Create(Bookmark bookmark, Properties properties)
		{
			return new Bookmark(bookmark, properties);
		}

		/// <summary>
		/// Creates a new bookmark by reading from file. The bookmark id is replaced.
		/// If a user mapping is provided, this will be used to set the author to the user's name with domain.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static Bookmark ReadFromXml(Stream stream, AnalyticItemSerializationContext context, IDictionary<Guid, User> bookmarkIdToUsermapping = null)
		{
			// Every failure, including a missing root element, is logged and rethrown as a
			// SerializationException carrying the original as its inner exception.
			try
			{
				// The absolute path only matches when the document's root element is named
				// Bookmark.
				if (!(SafeXmlHelper.LoadXmlDocument(stream).SelectSingleNode("/Bookmark") is XmlElement element))
				{
					throw ExceptionHelper.InvalidOperation("No bookmark element found.");
				}

				return new Bookmark(element, context, bookmarkIdToUsermapping);
			}
			catch (Exception e)
			{
				Logger.Error("Could not deserialize bookmark.", e);
				throw new SerializationException("Could not deserialize bookmark.", e);
			}
		}

		internal static Bookmark ReadFromZip(byte[] bytes)
		{
			using (MemoryStream stream = new MemoryStream(bytes))
			{
				return Bookmark.ReadFromZip(stream);
			}
		}

		/// <summary>
		/// Reads the layout SaveZip writes: the ".emb" entries are loaded first into a dictionary
		/// keyed by hash, so items in bookmark.xml can resolve them through the serialization
		/// context.
		/// </summary>
		internal static Bookmark ReadFromZip(Stream stream)
		{
			using (ZipReader zipReader = new ZipReader(stream))
			{
				Dictionary<string, ImmutableEmbeddedResource> embeddedResources = new Dictionary<string, ImmutableEmbeddedResource>();

				// The suffix is matched case-insensitively.
				foreach (var zipEntryName in zipReader.GetEntries().Where(e => e.EndsWith(".emb", StringComparison.OrdinalIgnoreCase)))
				{
					using (Stream zipEntryStream = zipReader.Stream4Entry(zipEntryName))
					{
						ImmutableEmbeddedResource embeddedResource = ImmutableEmbeddedResource.Read(zipEntryStream);
						// Dictionary.Add throws on a repeated hash, which is why SaveZip writes
						// each hash only once.
						embeddedResources.Add(embeddedResource.Hash, embeddedResource);
					}
				}

				using (Stream zipEntryStream = zipReader.Stream4Entry("bookmark.xml"))
				{
					AnalyticItemSerializationContext context = new AnalyticItemSerializationContext(null, embeddedResources);
					// An imported bookmark always gets a new id, and with no user mapping the
					// author is kept exactly as stored.
					context.GenerateNewId = true;
					return Bookmark.ReadFromXml(zipEntryStream, context, null);
				}
			}
		}

		/// <summary>
		/// Restores the selected components into the document in a fixed order: the active page
		/// first, then the active visual and page configuration, then filters on the resulting
		/// active page, then properties and markings.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void Apply(Document document, BookmarkApplyContext context)
		{
			Page changedPage = null;
			Visual changedPageVisual = null;
			// A comment anchored to a visual: if that visual is on a page other than the stored
			// active page, changedPage is set so the active page step moves to the visual's page;
			// the visual itself is handed to the active visual step in either case.
			if (comment != null && comment.Anchor.VisualId != null) // If it's a comment it might reside on another page
			{
				// find out if we are currently on the page with the commented visual
				changedPageVisual = document.Pages.GetVisualWithDocumentNodeId(comment.Anchor.VisualId.Value);
				if (changedPageVisual != null && changedPageVisual.GetAncestor<Page>().DocumentNodeId != this.activePage.PageContext.Id)
				{
					// we are currently not on the correct page, lets navigate to the correct page first.
					changedPage = changedPageVisual.Context.GetAncestor<Page>();
				}
			}

			// Only components both stored and requested are applied; for example stored
			// FilterSettings|MarkedRecords with requested FilterSettings|PageConfiguration applies
			// only FilterSettings.
			Properties apply = Properties.Create(this, context.Components);
			// Contexts are collected and matched before any item is applied and stored on the
			// context so the items' Apply calls can use them.
			var contextChecker = this.CollectContexts(apply, document);
			context.MatchedContexts = contextChecker;

			if (apply.HasComponent(BookmarkComponentFlags.ActivePage))
			{
				this.activePage.Apply(document, context, changedPage);
			}

			if (apply.HasComponent(BookmarkComponentFlags.ActiveVisual))
			{
				ActiveVisual.Apply(document, context, changedPageVisual);
			}

			if (apply.HasComponent(BookmarkComponentFlags.PageConfiguration) && pageConfiguration != null)
			{
				pageConfiguration.Apply(document, context);
			}

			// Read after the page steps have run, so filters go to whichever page is active at
			// that point.
			Page activePage = document.ActivePageReference;
			if (activePage != null)
			{
				FilterPanel filterPanel = activePage.FilterPanel;

				if (apply.HasComponent(BookmarkComponentFlags.FilterSettings) && filterSettings != null)
				{
					// With a filtering scheme, filter settings are applied through the context
					// alone; otherwise they need the page's filter panel, and with neither they
					// are skipped.
					if (context.FilteringScheme != null)
					{
						filterSettings.Apply(context);
					}
					else if (filterPanel != null)
					{
						filterSettings.Apply(filterPanel, context);
					}
				}

				if (apply.HasComponent(BookmarkComponentFlags.FilterOrganization) && filterPanel != null && filterOrganization != null)
				{
					filterOrganization.Apply(filterPanel, context);
				}
			}

			if (apply.HasComponent(BookmarkComponentFlags.Properties) && dataProperties != null)
			{
				dataProperties.Apply(document, context);
			}

			if (apply.HasComponent(BookmarkComponentFlags.MarkedRecords))
			{
				markings.Apply(document, context);
			}
		}

		/// <summary>
		/// Check if the current bookmark contains the same properties and markings as the other bookmark. Check does not include ids and names.
		/// </summary>
		internal bool ContainsCommentBookmark(Bookmark otherComment)
		{
			if (this.Comment == null || otherComment == null || otherComment.Comment == null)
				return false;
			if (!this.Comment.Anchor.Equals(otherComment.Comment.Anchor))
				return false;

			if (this.filterSettings == null || otherComment.filterSettings == null || !this.filterSettings.Contains(otherComment.filterSettings))
				return false;
			if (this.markings == null || otherComment.markings == null || !this.markings.Contains(otherComment.markings))
				return false;
			if (this.dataProperties == null || otherComment.dataProperties == null || !this.dataProperties.Contains(otherComment.dataProperties))
				return false;

			return true;
		}

		/// <summary>
		/// Gets the embedded resources which are part of the text areas.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal List<ImmutableEmbeddedResource> GetEmbeddedResources()
		{
			// Only page configuration, markings and data properties are searched; the filter and
			// active page or visual items are not. Duplicate resources are kept in the list.
			AllEmbeddedResourcesFinder finder = new AllEmbeddedResourcesFinder();
			var rootItems = new AnalyticItem[] {this.pageConfiguration, this.markings, this.dataProperties};
            foreach (var item in rootItems.Where(i => i != null))
            {
                item.Accept(finder);
            }

			return finder.EmbeddedResources;
		}

		internal void SaveXml(Stream stream, CxxSession session)
		{
			XmlWriterSettings settings = new XmlWriterSettings
			{
				Indent = true
			};

			// The writer is disposed at the end of the block, which flushes the element into the
			// stream.
			using (XmlWriter writer = XmlWriter.Create(stream, settings))
			{
				// Attributes come first, then the child elements; the reader finds children by
				// name, so their order does not matter when reading.
				writer.WriteStartElement("Bookmark");

				writer.WriteAttributeString("Name", XmlStringConvert.Encode(this.name));
				writer.WriteAttributeString("Id", XmlConvert.ToString(this.Id));
				writer.WriteAttributeString("IsPublic", XmlConvert.ToString(this.isPublic));
				writer.WriteAttributeString("Modified", XmlConvert.ToString(this.modified, XmlDateTimeSerializationMode.Unspecified));
				writer.WriteAttributeString("Author", XmlStringConvert.Encode(this.author));
				// Left out when empty; reading then leaves the field null and AuthorDisplayName
				// falls back to Author.
				if (!string.IsNullOrEmpty(this.authorDisplayName))
				{
					writer.WriteAttributeString("AuthorDisplayName", XmlStringConvert.Encode(this.authorDisplayName));
				}
				if (this.comment != null)
				{
					comment.WriteToXml(writer);
				}

				if (this.activePage != null)
				{
					this.activePage.WriteToXml(writer);
				}

				if (this.ActiveVisual != null)
				{
					this.ActiveVisual.WriteToXml(writer);
				}

				if (this.pageConfiguration != null)
				{
					this.pageConfiguration.WriteToXml(writer);
				}

				if (this.filterSettings != null)
				{
					this.filterSettings.WriteToXml(writer);
				}

				if (this.filterOrganization != null)
				{
					this.filterOrganization.WriteToXml(writer);
				}

				if (this.dataProperties != null)
				{
					this.dataProperties.WriteToXml(writer);
				}

				if (this.markings != null)
				{
					// Markings are the only item that needs the session to be written.
					this.markings.WriteToXml(writer, session);
				}

				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Writes each embedded resource as an entry named by its hash plus ".emb", then the
		/// bookmark XML as "bookmark.xml", which is the layout ReadFromZip expects.
		/// </summary>
		internal void SaveZip(Stream stream)
		{
			using (ZipWriter zipWriter = new ZipWriter(stream, true))
			{
				// The same resource can be reached from several items, so each hash is written
				// only once.
				Set<string> writtenEntries = new Set<string>();

				foreach (var embeddedResource in this.GetEmbeddedResources())
				{
					// only store it once.
					if (!writtenEntries.Contains(embeddedResource.Hash))
					{
						writtenEntries.Add(embeddedResource.Hash);
						using (Stream embeddedStream = zipWriter.Stream4Entry(embeddedResource.Hash + ".emb"))
						{
							embeddedResource.Save(embeddedStream);
						}
					}
				}

				using (Stream zipEntryStream = zipWriter.Stream4Entry("bookmark.xml"))
				{
					// The session for writing markings comes from the global service provider, not
					// from a caller.
					var session = GlobalServicesAccess.GlobalServiceProvider.GetService<CxxSession>();
					this.SaveXml(zipEntryStream, session);
				}
			}
		}

		#endregion

		#region Private

		/// <summary>
		/// Visits the items selected by apply, under conditions like those in Apply, then matches
		/// every collected data column context against the document data.
		/// </summary>
		private AllDataColumnContextsFinder CollectContexts(Properties apply, Document document)
		{
			AllDataColumnContextsFinder finder = new AllDataColumnContextsFinder();
			if (apply.HasComponent(BookmarkComponentFlags.ActivePage))
			{
				this.activePage.Accept(finder);
			}

			if (apply.HasComponent(BookmarkComponentFlags.ActiveVisual))
			{
				ActiveVisual.Accept(finder);
			}

			Page activePage = document.ActivePageReference;
			if (activePage != null)
			{
				// Unlike Apply, the page configuration is visited only when there is an active
				// page.
				if (apply.HasComponent(BookmarkComponentFlags.PageConfiguration) && pageConfiguration != null)
				{
					pageConfiguration.Accept(finder);
				}

				FilterPanel filterPanel = activePage.FilterPanel;
				// Unlike Apply, filter settings are visited only when the active page has a filter
				// panel, even if a filtering scheme would be used.
				if (apply.HasComponent(BookmarkComponentFlags.FilterSettings) && filterPanel != null && filterSettings != null)
				{
					filterSettings.Accept(finder);
				}

				if (apply.HasComponent(BookmarkComponentFlags.FilterOrganization) && filterPanel != null && filterOrganization != null)
				{
					filterOrganization.Accept(finder);
				}
			}

			if (apply.HasComponent(BookmarkComponentFlags.Properties) && dataProperties != null)
			{
				dataProperties.Accept(finder);
			}

			if (apply.HasComponent(BookmarkComponentFlags.MarkedRecords))
			{
				this.markings.Accept(finder);
			}

			finder.MatchCollected(document.Data);
			return finder;
		}

		/// <summary>
		/// This class holds all properties relevant to a bookmark.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal sealed class Properties
		{
			private Properties()
			{
			}

			public string Author { get; set; }
			public string AuthorDisplayName { get; set; }
			public BookmarkComponentFlags Components { get; set; }
			public Guid Id { get; set; }
			public bool IsPublic { get; set; }
			public DateTime Modified { get; set; }
			public string Name { get; set; }
			public bool ForceCaptureOfVisuals { get; set; }
			public Comment Comment { get; set; }


			/// <summary>
			/// Creates bookmark properties copied from a bookmark.
			/// </summary>
			internal static Properties Create(Bookmark bookmark)
			{
				return new Properties
				{
					Name = bookmark.Name,
					Id = bookmark.Id,
					IsPublic = bookmark.IsPublic,
					Modified = bookmark.Modified,
					Author = bookmark.Author,
					AuthorDisplayName = bookmark.authorDisplayName,
					Components = bookmark.Components,
					Comment = bookmark.Comment
				};
			}

			/// <summary>
			/// Creates bookmark properties copied from a bookmark
			/// but masked by the mask.
			/// </summary>
			internal static Properties Create(Bookmark bookmark, BookmarkComponentFlags componentsMask)
			{
				var properties = Create(bookmark);
				// Clears every flag not in the mask.
				properties.Components &= componentsMask;
				return properties;
			}

			/// <summary>
			/// Creates default bookmark properties but not comment related
			/// </summary>
			internal static Properties Create(string name, BookmarkComponentFlags components)
			{
				// Builds ordinary, non-comment bookmark properties, with no thread id and an empty
				// anchor.
				return Create(name, components, false, null, CommentAnchor.Empty);
			}

			/// <summary>
			/// Creates bookmark properties with default values.
			/// </summary>
			internal static Properties Create(string name, BookmarkComponentFlags components, bool isComment, Guid? threadId, CommentAnchor anchor)
			{
				// One timestamp, in local time, is shared by the properties and the new comment.
				var modified = DateTime.Now;
				var id = System.Guid.NewGuid();

				return new Properties
				{
					Name = name,
					Id = id,
					IsPublic = false,
					Modified = modified,
					Author = EltenoPrincipal.CurrentIPrincipal.Identity.Name,
					AuthorDisplayName = EltenoPrincipal.CurrentDisplayName,
					Components = components,
					Comment = isComment ? new Comment(modified, threadId ?? id, anchor) : null
				};
			}

			internal bool HasComponent(BookmarkComponentFlags component)
			{
				// True when any bit of the argument is set, so combined flags match if any one of
				// them is present.
				return (Components & component) != 0;
			}
		}

		/// <summary>
		/// Visits analytic items and keeps every embedded resource it reaches, in visit order.
		/// </summary>
		private class AllEmbeddedResourcesFinder : AnalyticItemVisitor
		{
			private readonly List<ImmutableEmbeddedResource> embeddedResources = new List<ImmutableEmbeddedResource>();

			public List<ImmutableEmbeddedResource> EmbeddedResources
			{
				get { return this.embeddedResources; }
			}

			internal override void Visit(ImmutableEmbeddedResource embeddedResource)
			{
				this.EmbeddedResources.Add(embeddedResource);
			}
		}

		#endregion
	}

	/// <summary>
	/// Holds the options for one Apply call and gathers the issues reported while it runs.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class BookmarkApplyContext
	{
		private readonly StringBuilder issues = new StringBuilder();

		public BookmarkApplyContext(AnalyticItemCache analyticItemCache, bool bookmarkShouldBeApplied, BookmarkComponentFlags components, Application.Bookmarks.FilterBookmarkApplyMethod filterSettingsApplyMode = Application.Bookmarks.FilterBookmarkApplyMethod.SetAllFilters)
		{
			this.AnalyticItemCache = analyticItemCache;
			BookmarkShouldBeApplied = bookmarkShouldBeApplied;
			this.Components = components;
			FilterSettingsApplyMode = filterSettingsApplyMode;
		}

		public AnalyticItemCache AnalyticItemCache { get; private set; }
		public bool BookmarkShouldBeApplied { get; private set; }
		public BookmarkComponentFlags Components { get; set; }
		public Application.Bookmarks.FilterBookmarkApplyMethod FilterSettingsApplyMode { get; private set; }
		/// <summary>
		/// Filled in by Bookmark.Apply before any component is applied.
		/// </summary>
		public AllDataColumnContextsFinder MatchedContexts { get; set; }
		public FilteringScheme FilteringScheme { get; set; }
		public bool HasIssues
		{
			get { return this.issues.Length > 0; }
		}

		public bool AddContent { get; set; }

		/// <summary>
		/// True whenever IdOfSpecificVisualizationToAdd is set to a non-empty Guid.
		/// </summary>
		public bool OnlyAddSpecificVisualization
		{
			get { return Guid.Empty != IdOfSpecificVisualizationToAdd; }
		}

		public Guid IdOfSpecificVisualizationToAdd { get; set; }

		public string GetIssues()
		{
			return this.issues.ToString();
		}

		/// <summary>
		/// The issue is a composite format string formatted with the invariant culture, so literal
		/// braces must be doubled; each issue ends with a line break, and HasIssues becomes true
		/// after the first one.
		/// </summary>
		public void ReportIssue(string issue, params object[] args)
		{
			this.issues.AppendFormat(Utilities.Localization.InvariantCulture, issue, args);
			this.issues.AppendLine();
		}
	}
}
