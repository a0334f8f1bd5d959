using System.Collections.Generic;
using System.IO;
using System.Xml;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.AnalyticItems {
	/// <summary>
	/// When using <see cref="AnalyticContextItemCreator.Create(Elteno.Dxp.Application.Document,System.Xml.XmlElement,BookmarkApplyContext)"/>
	/// pass this class as parameter.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class AnalyticItemSerializationContext {
		private readonly EmbeddedResourceCache resourceCache;
		private readonly IDictionary<string, ImmutableEmbeddedResource> additionalResources;

		/// <summary>
		/// Creates a new <see cref="AnalyticItemSerializationContext"/> instance.
		/// </summary>
		/// <param name="resourceCache">The cache to use for saving resources that are part of the analytic item's state.</param>
		/// <param name="additionalResources">Additional resources to data embedded in the item. This parameter may be <c>null</c>.</param>
		/// <remarks>This constructor should not be used by plug-ins since it changes over time.
		/// The resource cache should point to Document.EmbeddedResourceCache.
		/// </remarks>
		public AnalyticItemSerializationContext(EmbeddedResourceCache resourceCache, IDictionary<string, ImmutableEmbeddedResource> additionalResources) {
			this.resourceCache = resourceCache;
			// Passing null gives an empty lookup, so GetResource can look there without a null
			// check.
			this.additionalResources = additionalResources ?? new Dictionary<string, ImmutableEmbeddedResource>();
		}

		/// <summary>
		/// Indicates if new unique IDs should be generated for the issue that is being deserialized.
		/// A new ID must be generated whenever the issue is read from another source (such as a web site).
		/// </summary>
		public bool GenerateNewId { get; set; }

		public ImmutableEmbeddedResource GetResource(string hash) {
			ImmutableEmbeddedResource resource;
			// Additional resources are checked first and take precedence over the document cache
			// for the same hash.
			if (additionalResources.TryGetValue(hash, out resource)) {
				return resource;
			}
			return resourceCache.Get(hash);
		}
	}
}
