using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;


namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Container class for a serialized analytic item of any loader
	/// compatible type.
	/// </summary>
	/// <remarks>
	/// This is used by various nodes to store their serialized analytic item.
	/// This class internalizes the serialization of the analytic item, and
	/// creation of the bookmark.
	///
	/// External classes uses <see cref="Elteno.Dxp.Framework.Analytics"/> nodes which
	/// internalize the use of this class, for easier construction of a bookmark serialization.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal sealed class SerializedDocumentNodeAnalyticItem<T> : AnalyticItem where T : DocumentNode
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(SerializedDocumentNodeAnalyticItem<T>));

		private readonly AnalyticContext context;
		private readonly ImmutableEmbeddedResource graph;
		private readonly List<ImmutableEmbeddedResource> attachments = new List<ImmutableEmbeddedResource>();
		private readonly PersistenceVersionAttribute compatibilityVersion;

		/// <summary>
		/// Set a bookmark of a specific node.
		/// </summary>
		/// <param name="documentNode">The node to set a bookmark of.</param>
		/// <param name="missingContextTypes">Any context that was not possible to save.</param>
		/// <param name="compatibilityVersion">Compatibility version to use for persisting</param>
		public SerializedDocumentNodeAnalyticItem(T documentNode, Set<Type> missingContextTypes, PersistenceVersionAttribute compatibilityVersion)
		{
			// The serialized graph is written first because the fragment context it yields
			// supplies both the holes for the analytic context and the embedded resources saved as
			// attachments.
			BookmarkManager bookmarkManager = documentNode.Context.GetService<BookmarkManager>();
			this.compatibilityVersion = compatibilityVersion;
			SerializedFragmentContext serializedFragmentContext = null;
			graph = bookmarkManager.Resources.Create(
				stream => serializedFragmentContext = PersistenceManager.SerializeFragmentForPersistence(documentNode, new SubtreePruner(new Node[] { documentNode }), documentNode, stream, compatibilityVersion));
			// serializedFragmentContext is assigned inside the Create callback, so this line
			// relies on Create invoking that callback before returning.
			context = new AnalyticContext(serializedFragmentContext.GetHoles(), missingContextTypes);
			// Attachments are stored in enumeration order; Apply binds them by list position, so
			// this order must match the ids the serializer expects.
			foreach (KeyValuePair<long, EmbeddedResource> keyValuePair in serializedFragmentContext.GetEmbeddedResources())
			{
				attachments.Add(bookmarkManager.Resources.Create(keyValuePair.Value.WriteToStream));
			}
		}

		/// <summary>
		/// Create a bookmark from an xml element.
		/// </summary>
		/// <param name="xmlElement">The XML element to deserialize a bookmark from</param>
		/// <param name="context">The <see cref="AnalyticItemSerializationContext"/>.</param>
		public SerializedDocumentNodeAnalyticItem(XmlElement xmlElement, AnalyticItemSerializationContext context)
		{
			string hashCode = xmlElement.GetAttribute("HashCode");
			this.graph = context.GetResource(hashCode);
			string compatibilityVersionString = xmlElement.GetAttribute("CompatibilityVersion");
			// A missing CompatibilityVersion attribute is read as version 18.0, while a present
			// but malformed value falls back to 0.0.
			if (string.IsNullOrEmpty(compatibilityVersionString))
				{
					this.compatibilityVersion = new PersistenceVersionAttribute(18, 0);
				}
				else
				{
					// The format is "major,minor", as written by WriteToXmlCore; for example
					// "18,0" parses to major 18 and minor 0.
					string[] values = compatibilityVersionString.Split(',');
					int major, minor;
					if (values.Length == 2 && int.TryParse(values[0], out major) && int.TryParse(values[1], out minor))
					{
						this.compatibilityVersion = new PersistenceVersionAttribute(major, minor);
					}
					else
					{
						this.compatibilityVersion = new PersistenceVersionAttribute(0, 0);
					}
				}

			// Without a Context element the context field stays null, and Accept, AddToHash,
			// WriteToXmlCore and CanDeserialize all dereference it.
			XmlElement contextElement = xmlElement.SelectSingleNode("Context") as XmlElement;
			if (contextElement != null)
				this.context = new AnalyticContext(contextElement);

			XmlElement attachmentsElement = xmlElement.SelectSingleNode("Attachments") as XmlElement;
			if (attachmentsElement != null)
			{
				// Attachment order in the XML is kept, since Apply binds each attachment by its
				// position in the list.
				XmlNodeList nodes = attachmentsElement.SelectNodes("Attachment");
				if (nodes != null)
					foreach (XmlNode node in nodes)
					{
						XmlElement element = node as XmlElement;
						if (element != null)
						{
							string innerHashCode = element.GetAttribute("HashCode");
							attachments.Add(context.GetResource(innerHashCode));
						}
					}
			}
		}

		/// <summary>
		/// Gets the compatibility persistence version.
		/// </summary>
		public PersistenceVersionAttribute CompatibilityVersion
		{
			get { return this.compatibilityVersion; }
		}

		/// <summary>
		/// Execute a bookmark using the supplied target.
		/// </summary>
		/// <param name="currentDocumentNode">The node to connect the bookmark to</param>
		/// <param name="updater">Updater</param>
		/// <param name="applyContext">The <see cref="BookmarkApplyContext"/>.</param>
		public bool Apply(T currentDocumentNode, Action<T> updater, BookmarkApplyContext applyContext)
		{
			if (applyContext.BookmarkShouldBeApplied)
			{
				SerializedDocumentNodeAnalyticItem<T> currentAnalytic;
				// When the same node already carries an item with an equal hash, nothing is
				// deserialized again.
				if (applyContext.AnalyticItemCache.TryGetAnalyticItem(currentDocumentNode, out currentAnalytic) && currentAnalytic.Hash == Hash)
				{
					return true; // Bookmark already applied.
				}
			}

			Document currentDocument = currentDocumentNode.Context.GetAncestor<Document>();

			// A context that does not fit the current document still proceeds when AddContent is
			// set.
			if (!CanDeserialize(currentDocument, applyContext) && !applyContext.AddContent)
				return false;

			if (applyContext.BookmarkShouldBeApplied)
			{
				DeserializationContext deserializationContext = new DeserializationContext(context.GetFragmentHoleBinder(currentDocument, applyContext), null)
				{
					State = PersistenceContextState.Fragment
				};

				// Each attachment is bound under its list index, so attachment i resolves to
				// object id i in the persisted graph.
				for (int i = 0; i < attachments.Count; i++)
				{
					ImmutableEmbeddedResource immutableEmbeddedResource = attachments[i];
					EmbeddedResource embeddedResource = new EmbeddedResource(immutableEmbeddedResource.Name, immutableEmbeddedResource.WriteToStream);
					deserializationContext.BindObject(i, embeddedResource);
				}

				T loadedDocumentNode = default(T);
				try
				{
					using (var stream = this.graph.OpenRead())
						loadedDocumentNode = (T)currentDocument.Context.GetService<PersistenceManager>().DeserializePersistedGraph(stream, deserializationContext);
				}
				catch (System.Runtime.Serialization.SerializationException sx)
				{
					Log.Error("Failed to deserialize part of bookmark (" + typeof(T).Name + ").", sx);
					return false;
				}

				// Compatibility is resolved before updater attaches the node, while the configure
				// callbacks run afterwards, once the node is in place.
				var callbacks = loadedDocumentNode.DocumentNodeInternals.PropagateResolveCompatibility(deserializationContext.CompatibilityItemCollection, currentDocument);

				updater(loadedDocumentNode);

				callbacks.InvokeCompatibilityConfigureCallbacks(deserializationContext.CompatibilityItemCollection);

				// Cross references whose target could not be resolved in the current document are
				// told their target was detached.
				loadedDocumentNode.ForEachNodeInSubTree<IUndoableNodeCrossReferenceProperty>(crossReference =>
				{
					if (null == crossReference.Target)
					{
						crossReference.ReactToDetachOfReferencedNode(null);
					}
				});

				// Registering the node here lets a later Apply with the same hash return early.
				applyContext.AnalyticItemCache.RegisterAnalyticItem(loadedDocumentNode, this);
			}

			return true;
		}

		/// <summary>
		/// Accepts an <see cref="AnalyticItemVisitor"/> for visiting this specific type of object.
		/// </summary>
		/// <remarks>
		/// This method is to be overriden by a derived class for visiting itself.
		/// The method is supposed to call <see cref="AnalyticItemVisitor.Visit(AnalyticItem)"/>
		/// with itself as an argument.
		/// </remarks>
		/// <param name="visitor">An <see cref="AnalyticItemVisitor"/> that processes a <see cref="BookmarkReference"/>.</param>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
			this.context.Accept(visitor);
			visitor.Visit(graph);
			foreach (ImmutableEmbeddedResource attachment in attachments)
			{
				visitor.Visit(attachment);
			}
		}

		/// <summary>
		/// Add the analytic items hash value to the hash
		/// </summary>
		/// <param name="hash">The hash to build</param>
		internal override void AddToHash(HashValueBuilder hash)
		{
			this.context.AddToHash(hash);
			// The graph hash goes first, followed by the attachment hashes in order, so reordering
			// attachments changes the resulting hash.
			List<string> allHashesInOrder = new List<string>();
			allHashesInOrder.Add(this.graph.Hash);
			foreach (ImmutableEmbeddedResource resource in this.attachments)
			{
				allHashesInOrder.Add(resource.Hash);
			}
			hash.AddStrings(allHashesInOrder);
		}

		/// <summary>
		/// Write the analytic item into an xml element
		/// </summary>
		/// <param name="writer">The xmlWriter to write the analytic item to.</param>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("SerializedGraph");
			writer.WriteAttributeString("HashCode", this.graph.Hash);
			writer.WriteAttributeString("CompatibilityVersion", CompatibilityVersion.MajorVersion.ToString() + "," + CompatibilityVersion.MinorVersion.ToString());
			this.context.WriteToXml(writer, "Context");

			// The Attachments element is omitted when the list is empty, and the reading
			// constructor then leaves the list empty.
			if (attachments.Count > 0)
			{
				writer.WriteStartElement("Attachments");
				foreach (ImmutableEmbeddedResource attachment in this.attachments)
				{
					writer.WriteStartElement("Attachment");
					writer.WriteAttributeString("HashCode", attachment.Hash);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		private bool CanDeserialize(Document document, BookmarkApplyContext applyContext)
		{
			return (context.IsValid(document, applyContext));
		}
	}
}
