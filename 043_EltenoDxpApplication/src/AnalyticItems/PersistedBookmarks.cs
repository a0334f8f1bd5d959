/*
 * Holds a set of bookmarks together with the embedded resources they use, keyed by resource hash,
 * and moves them to and from a zip archive. Bookmarks are stored as Bookmarks/<id>.xml and
 * resources as EmbeddedResources/<hash>.zip. Loading reads the resources first, so the
 * serialization context can already resolve them while the bookmarks are parsed. Filter narrows
 * the set and rebuilds the resource map from the kept bookmarks, and MergeInto hands both to a
 * BookmarkCache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using log4net;

using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Application.AnalyticItems
{
	[DoNotUseOutsideAssembly]
	internal sealed class PersistedBookmarks
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(PersistedBookmarks));
		private readonly List<Bookmark> bookmarks;
		private readonly Dictionary<string, ImmutableEmbeddedResource> embeddedResources;

		/// <summary>
		/// Dictionary.Add throws ArgumentException on a duplicate hash, whereas loading from a zip
		/// lets a later entry overwrite an earlier one.
		/// </summary>
		public PersistedBookmarks(IEnumerable<Bookmark> bookmarks, IEnumerable<ImmutableEmbeddedResource> embeddedResources)
		{
			this.bookmarks = new List<Bookmark>(bookmarks);
			this.embeddedResources = new Dictionary<string, ImmutableEmbeddedResource>();
			foreach (var resource in embeddedResources)
			{
				this.embeddedResources.Add(resource.Hash, resource);
			}
		}

		/// <summary>
		/// Shares the given list and dictionary instances rather than copying them.
		/// </summary>
		private PersistedBookmarks(List<Bookmark> bookmarks, Dictionary<string, ImmutableEmbeddedResource> embeddedResources)
		{
			this.bookmarks = bookmarks;
			this.embeddedResources = embeddedResources;
		}

		private PersistedBookmarks(ZipReader zipReader)
		{
			this.embeddedResources = new Dictionary<string, ImmutableEmbeddedResource>();

			List<string> zipEntries = new List<string>(zipReader.GetEntries());
			// Resource entries are matched on prefix and suffix ignoring case.
			foreach (string entryName in zipEntries.FindAll(s => s.StartsWith("EmbeddedResources/", StringComparison.OrdinalIgnoreCase) && s.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)))
			{
				using (Stream entryStream = zipReader.Stream4Entry(entryName))
				using (var memoryStream = new HybridStream("hpb"))
				{
					// CopyTo leaves the position at the end, so the rewind is needed before Read
					// can parse from the start.
					entryStream.CopyTo(memoryStream);
					memoryStream.Seek(0, SeekOrigin.Begin);
					ImmutableEmbeddedResource resource = ImmutableEmbeddedResource.Read(memoryStream);
					this.embeddedResources[resource.Hash] = resource;
				}
			}

			AnalyticItemSerializationContext serializationContext = new AnalyticItemSerializationContext(null, this.embeddedResources);

			bookmarks = new List<Bookmark>();
			foreach (string entryName in zipEntries.FindAll(s => s.StartsWithOrdinal("Bookmarks/") && s.EndsWithOrdinal(".xml")))
			{
				using (Stream entryStream = zipReader.Stream4Entry(entryName))
				{
					// Only SerializationException is skipped with a warning; any other exception
					// escapes and aborts the whole load.
					try
					{
						Bookmark bookmark = Bookmark.ReadFromXml(entryStream, serializationContext, null);
						bookmarks.Add(bookmark);
					}
					catch (System.Runtime.Serialization.SerializationException e)
					{
						Logger.Warn("Could not deserialize bookmark, ignoring.", e);
					}
				}
			}
		}

		public static PersistedBookmarks LoadFromZip(ZipReader reader) {
			return new PersistedBookmarks(reader);
		}

		/// <summary>
		/// When the predicate keeps every bookmark, the result shares this list and map, including
		/// resources that no bookmark references. Otherwise the map holds only the resources
		/// reported by the kept bookmarks, deduplicated by hash; keeping 2 of 3 bookmarks gives the
		/// union of those two bookmarks' resources.
		/// </summary>
		public PersistedBookmarks Filter(Func<Bookmark, bool> predicate)
		{
			List<Bookmark> bookmarks = this.bookmarks.Where(predicate).ToList();
			if (bookmarks.Count == this.bookmarks.Count)
				return new PersistedBookmarks(this.bookmarks, this.embeddedResources);
			Dictionary<string, ImmutableEmbeddedResource> resources = new Dictionary<string, ImmutableEmbeddedResource>();
			foreach (var bookmark in bookmarks)
			{
				foreach (ImmutableEmbeddedResource resource in bookmark.GetEmbeddedResources())
				{
					resources[resource.Hash] = resource;
				}
			}
			return new PersistedBookmarks(bookmarks, resources);
		}

		public void MergeInto(BookmarkCache cache, bool fireEvent, bool saveToLibrary)
		{
			cache.AddBookmarks(this.bookmarks, this.embeddedResources.Values, fireEvent, saveToLibrary);
		}

		/// <summary>
		/// Entry names come from each bookmark's Id and each resource's Hash, mirroring the
		/// patterns that loading looks for.
		/// </summary>
		public void WriteToZip(ZipWriter zipWriter, CxxSession session)
		{
			foreach (Bookmark bookmark in this.bookmarks)
			{
				using (Stream entryStream = zipWriter.Stream4Entry("Bookmarks/" + bookmark.Id.ToString() + ".xml"))
				{
					bookmark.SaveXml(entryStream, session);
				}
			}
			foreach (ImmutableEmbeddedResource resource in this.embeddedResources.Values)
			{
				using (Stream entryStream = zipWriter.Stream4Entry("EmbeddedResources/" + resource.Hash + ".zip"))
				{
					resource.Save(entryStream);
				}
			}
		}
	}
}
