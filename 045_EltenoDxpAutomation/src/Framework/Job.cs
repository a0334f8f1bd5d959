using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Automation.Extension;

namespace Elteno.Dxp.Automation.Framework
{
	/// <summary>
	/// Represents a job.
	/// </summary>
	[XmlRoot(Namespace = DefaultNamespace)]
	[ApiVersion("1.0")]
	public sealed class Job
	{
		/// <summary>
		/// This namespace is used for the Job root, for UnknownTask elements and for the "as"
		/// prefix, so changing it breaks existing job files.
		/// </summary>
		internal const string DefaultNamespace = @"urn:tibco:elteno.dxp.automation";

		private readonly Collection<Elteno.Dxp.Automation.Extension.Task> tasks = new Collection<Elteno.Dxp.Automation.Extension.Task>();

		/// <summary>
		/// Constructs a new instance of Job.
		/// </summary>
		[ApiVersion("1.0")]
		public Job()
		{}

		/// <summary>
		/// Gets a collection of tasks in the job.
		/// </summary>
		public Collection<Elteno.Dxp.Automation.Extension.Task> Tasks
		{
			[ApiVersion("1.0")]
			get { return this.tasks; }
		}

		/// <summary>
		/// Deserializes a job from a steam.
		/// </summary>
		/// <param name="stream">The stream to deserialize from.</param>
		/// <param name="serviceProvider">Service provider for getting services.</param>
		/// <exception cref="ArgumentNullException"><paramref name="stream"/> is null.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="serviceProvider"/> is null.</exception>
		internal static Job Deserialize(Stream stream, IServiceProvider serviceProvider)
		{
			Robustness.ValidateArgumentNotNull("stream", stream);
			Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);

			return Deserialize(SafeXmlHelper.LoadXmlDocument(stream), serviceProvider);
		}

		/// <summary>
		/// De-serializes from a file.
		/// </summary>
		/// <param name="filePath">The file containing a serialized job.</param>
		/// <param name="serviceProvider">Service provider for getting services.</param>
		/// <exception cref="ArgumentException">The <paramref name="filePath"/> is null or empty string.</exception>
		/// <exception cref="ArgumentNullException">The <paramref name="serviceProvider"/> is null.</exception>
		internal static Job Deserialize(string filePath, IServiceProvider serviceProvider)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("filePath", filePath);
			Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);

			return Deserialize(SafeXmlHelper.LoadXmlDocument(filePath), serviceProvider);
		}

		/// <summary>
		/// De-serializes from a XML string.
		/// </summary>
		/// <param name="xmlBody">The XML string containing a serialized job.</param>
		/// <param name="serviceProvider">Service provider for getting services.</param>
		/// <exception cref="ArgumentException">The <paramref name="xmlBody"/> is null or empty string.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="serviceProvider"/> is null.</exception>
		internal static Job DeserializeXml(string xmlBody, IServiceProvider serviceProvider)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("xmlBody", xmlBody);
			Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);

			return Deserialize(SafeXmlHelper.LoadXmlDocument(new StringReader(xmlBody)), serviceProvider);
		}

		private static Job Deserialize(XmlDocument doc, IServiceProvider serviceProvider)
		{
			Robustness.ValidateArgumentNotNull("doc", doc);
			Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);

			TaskRegistry taskRegistry = serviceProvider.GetService<TaskRegistry>();
			// The overrides must list every registered task type. Otherwise XmlSerializer cannot
			// map task elements.
			XmlAttributeOverrides ao = CreateAttributeOverridesForJob(taskRegistry.Tasks);

			// Preprocessing rewrites unrecognised task elements before deserializing, so the
			// serializer never sees an element it cannot map.
			PreProcessXmlDocument(doc, ao, taskRegistry.Tasks);

			if (doc.DocumentElement == null)
			{
				throw new XmlException("The document element is null. The job file was probably empty.");
			}

			// Write the document to a string and create a new reader for deserialization.
			XmlReader reader = SafeXmlHelper.CreateReader(new StringReader(doc.OuterXml), null);
			XmlSerializer serializer = new XmlSerializer(typeof(Job), ao);
			return (Job)serializer.Deserialize(reader);
		}

		private static void PreProcessXmlDocument(XmlDocument doc, XmlAttributeOverrides attributeOverrides, IList<Elteno.Dxp.Automation.Extension.Task> tasks)
		{
			Robustness.ValidateArgumentNotNull("doc", doc);
			Robustness.ValidateArgumentNotNull("attributeOverrides", attributeOverrides);
			Robustness.ValidateArgumentNotNull("tasks", tasks);

			var nsMgr = new XmlNamespaceManager(doc.NameTable);
			string asPrefix = GetOrCreateAsPrefix(nsMgr);
			XmlNodeList tasknodes = doc.SelectNodes(
				Localization.FormatInvariant("/{0}:Job/{0}:Tasks/*", asPrefix), nsMgr);
			XmlAttributes xa = attributeOverrides[typeof(Job), "Tasks"];

			List<XmlElement> unknownTaskNodes = new List<XmlElement>();
			// A task element is known only if both its namespace and its name match an array item
			// exactly, with case counted.
			if (xa != null && tasknodes != null)
			{
				XmlArrayItemAttributes allowedItems = xa.XmlArrayItems;
				foreach (XmlElement n in tasknodes)
				{
					string ns = n.NamespaceURI;
					string name = n.LocalName;
					bool unknown = true;
					foreach (XmlArrayItemAttribute item in allowedItems)
					{
						if (String.Equals(ns, item.Namespace, StringComparison.Ordinal) &&
							String.Equals(name, item.ElementName, StringComparison.Ordinal))
						{
							unknown = false;
							break;
						}
					}
					if (unknown)
					{
						unknownTaskNodes.Add(n);
					}
				}
			}

			// Replacements are done after the scan so the node list is not changed while it is
			// being walked.
			foreach (XmlElement u in unknownTaskNodes)
			{
				if (!ReplaceWithKnownTask(u, tasks))
				{
					ReplaceWithUnknownTask(u);
				}
			}
		}

		/// <summary>
		/// This method tries to map a serialized task to a known task by attempting to match alternative
		/// serialization names.
		/// </summary>
		/// <param name="unknownOp">The serialized task to replace.</param>
		/// <param name="tasks">The list of known tasks</param>
		/// <returns>True if a match was found, false otherwise.</returns>
		private static bool ReplaceWithKnownTask(XmlElement unknownOp, IList<Elteno.Dxp.Automation.Extension.Task> tasks)
		{
			Robustness.ValidateArgumentNotNull("unknownOp", unknownOp);
			Robustness.ValidateArgumentNotNull("tasks", tasks);

			foreach (Elteno.Dxp.Automation.Extension.Task task in tasks)
			{
				foreach (string alternativeName in task.AlternativeSerializationNames())
				{
					// Alternative names are compared without case on the local name, so a
					// prefixed element matches a bare alternative too.
					if (String.Equals(unknownOp.LocalName, alternativeName, StringComparison.OrdinalIgnoreCase))
					{
						string appropriateNamespace, appropriateName;
						GetNameAndNameSpace(task.GetType(), out appropriateName, out appropriateNamespace);

						// Make sure namespaces are the same.
						if (String.Equals(unknownOp.NamespaceURI, appropriateNamespace, StringComparison.OrdinalIgnoreCase))
						{
							// Rename the node and copy all attributes to the new node
							XmlElement replacementOp = unknownOp.OwnerDocument.CreateElement(appropriateName, appropriateNamespace);
							// Attributes whose names start with "xml", such as namespace
							// declarations, are not copied.
							CopyAttributes(unknownOp, replacementOp);
							foreach (XmlNode child in unknownOp.ChildNodes)
							{
								// Clone child since we need it child to be freely movable
								XmlNode childClone = child.CloneNode(true);
								// The title and description of renamed tasks are replaced with the
								// current task's text. Other children are kept as they are.
								if (childClone.LocalName == "Title")
								{
									childClone.InnerText = task.Title;
								}
								else if (childClone.LocalName == "Description")
								{
									childClone.InnerText = task.Description;
								}
								replacementOp.AppendChild(childClone);
							}

							// Only the first matching task is used. With several alternative-name
							// matches, registry order decides.
							unknownOp.ParentNode.ReplaceChild(replacementOp, unknownOp);
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Replaces the element with a serialized task, which does not exist in
		/// a well-known and registered task, with an unknown task.
		/// </summary>
		/// <param name="unknownOp">The custom task node to replace.</param>
		private static void ReplaceWithUnknownTask(XmlElement unknownOp)
		{
			Robustness.ValidateArgumentNotNull("unknownOp", unknownOp);

			// The original name and namespace are stored as the first children, so Serialize can
			// restore the element when the job is written out.
			XmlElement unknownTask = unknownOp.OwnerDocument.CreateElement("UnknownTask", DefaultNamespace);
			AddSubNodeToNode(unknownTask, "OriginalElementName", unknownOp.Name);
			AddSubNodeToNode(unknownTask, "OriginalNamespace", unknownOp.NamespaceURI);
			CopyAttributes(unknownOp, unknownTask);
			foreach (XmlNode child in unknownOp.ChildNodes)
			{
				XmlNode childClone = child.CloneNode(true);
				unknownTask.AppendChild(childClone);
			}

			unknownOp.ParentNode.ReplaceChild(unknownTask, unknownOp);
		}

		private static void CopyAttributes(XmlElement source, XmlElement target)
		{
			Robustness.ValidateArgumentNotNull("source", source);
			Robustness.ValidateArgumentNotNull("target", target);

			foreach (XmlAttribute attr in source.Attributes)
			{
				// "xml"-prefixed attributes are dropped. The comparison uses the current culture,
				// not ordinal.
				if (!attr.Name.StartsWith("xml", StringComparison.CurrentCulture))
				{
					XmlAttribute attrClone = (XmlAttribute) attr.CloneNode(false);
					target.Attributes.Append(attrClone);
				}
			}
		}

		private static XmlElement AddSubNodeToNode(XmlNode node, string elementName, string value)
		{
			Robustness.ValidateArgumentNotNull("node", node);
			// The child element takes the namespace of its parent, so lookups must use that same
			// namespace.
			XmlElement element = node.OwnerDocument.CreateElement(elementName, node.NamespaceURI);
			if (value != null) { element.InnerText = value; }
			node.AppendChild(element);
			return element;
		}

		private static string GetOrCreateAsPrefix(XmlNamespaceManager mgr)
		{
			Robustness.ValidateArgumentNotNull("mgr", mgr);

			string asPrefix = mgr.LookupNamespace(DefaultNamespace);

			// The manager starts empty, so the lookup finds no prefix and "as" is added. If "as"
			// is bound, the prefix becomes "as1", then "as2" and so on.
			if (string.IsNullOrEmpty(asPrefix))
			{
				asPrefix = "as";
				int counter = 1;
				while (mgr.HasNamespace(asPrefix))
				{
					asPrefix = "as" + counter.ToString(CultureInfo.InvariantCulture);
					counter++;
				}
				mgr.AddNamespace(asPrefix, DefaultNamespace);
			}

			return asPrefix;
		}

		internal static void Serialize(Job job, XmlWriter xmlWriter, IServiceProvider serviceProvider)
		{
			Robustness.ValidateArgumentNotNull("job", job);
			Robustness.ValidateArgumentNotNull("xmlWriter", xmlWriter);
			Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);

			var taskRegistry = serviceProvider.GetService<TaskRegistry>();
			if (taskRegistry == null)
			{
				throw new InvalidOperationException("The TaskRegistry object was not loaded in the know services.");
			}

			// Tell the serializer how to create the items in the Tasks array.

			XmlAttributeOverrides xao = CreateAttributeOverridesForJob(taskRegistry.Tasks);

			XmlSerializer serializer = new XmlSerializer(typeof(Job), xao);
			XmlSerializerNamespaces nss = new XmlSerializerNamespaces();
			nss.Add("as", DefaultNamespace);

			// The job is written to a buffer first so UnknownTask elements can be rewritten before
			// anything reaches the caller's writer.
			using (ChunkedMemoryStream s = new ChunkedMemoryStream())
			{
				var writerSettings = new XmlWriterSettings();
				if (xmlWriter.Settings != null)
				{
					// Only the encoding is taken from the caller; output is always indented.
					writerSettings.Encoding = xmlWriter.Settings.Encoding;
				}
				writerSettings.Indent = true;
				using (XmlWriter internalWriter = XmlWriter.Create(s, writerSettings))
				{
					serializer.Serialize(internalWriter, job, nss);
				}
		
				s.Seek(0, SeekOrigin.Begin);
				var xmlDocument = SafeXmlHelper.LoadXmlDocument(s);
				ReplaceUnknownTaskNodes(xmlDocument);
				xmlDocument.WriteTo(xmlWriter);
			}
		}

		/// <summary>
		/// This method replaces the UnknownTasks in the serialized document with their
		/// original custom task.
		/// </summary>
		/// <param name="doc">The document to replace unknown tasks in.</param>
		private static void ReplaceUnknownTaskNodes(XmlDocument doc)
		{
			Robustness.ValidateArgumentNotNull("doc", doc);

			XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
			string asPrefix = GetOrCreateAsPrefix(nsMgr);

			XmlNodeList tasknodes = doc.SelectNodes(Localization.FormatInvariant("/{0}:Job/{0}:Tasks/*", asPrefix), nsMgr);
			if (tasknodes == null)
			{
				return;
			}

			foreach (XmlNode n in tasknodes.Cast<XmlNode>().ToList())
			{
				var op = n as XmlElement;
				// Only UnknownTask elements are rewritten. Known tasks are written unchanged.
				if (op == null || n.LocalName != "UnknownTask")
				{
					continue;
				}

				// This relies on the nsMgr prefix being "as", which holds because the manager is
				// new.
				XmlNode originalOpNameNode = n.SelectSingleNode("as:OriginalElementName", nsMgr);
				Robustness.Validate(originalOpNameNode != null, "OriginalElementName is null");
				XmlNode originalNamespaceNode = n.SelectSingleNode("as:OriginalNamespace", nsMgr);
				Robustness.Validate(originalNamespaceNode != null, "OriginalNamespace is null");

				// This recreates the element under its original name and namespace, which gives a
				// round trip that does not lose tasks the registry does not know.
				XmlElement newOp = n.OwnerDocument.CreateElement(originalOpNameNode.InnerText, originalNamespaceNode.InnerText);

				foreach (XmlNode child in n.ChildNodes)
				{
					if (child != originalOpNameNode && child != originalNamespaceNode)
					{
						XmlNode childClone = child.CloneNode(true);
						newOp.AppendChild(childClone);
					}
				}

				CopyAttributes(op, newOp);
				n.ParentNode.ReplaceChild(newOp, n);
			}
		}

		/// <summary>
		/// Creates attribute overrides for a list of tasks.
		/// </summary>
		/// <param name="tasks">The list of tasks.</param>
		/// <returns>An <see cref="XmlAttributeOverrides"/> instance describing the overrides.</returns>
		private static XmlAttributeOverrides CreateAttributeOverridesForJob(IList<Elteno.Dxp.Automation.Extension.Task> tasks)
		{
			Robustness.ValidateArgumentNotNull("tasks", tasks);

			// Tell the serializer how to create the items in the Tasks array.
			XmlAttributes xa = new XmlAttributes();
			// UnknownTask is always allowed, even when no tasks are registered.
			xa.XmlArrayItems.Add(CreateArrayItemAttribute(typeof(UnknownTask)));
			foreach (var task in tasks)
			{
				xa.XmlArrayItems.Add(CreateArrayItemAttribute(task.GetType()));
			}

			XmlAttributeOverrides xao = new XmlAttributeOverrides();
			xao.Add(typeof(Job), "Tasks", xa);

			return xao;
		}

		private static XmlArrayItemAttribute CreateArrayItemAttribute(Type taskType)
		{
			string name, nameSpace;
			GetNameAndNameSpace(taskType, out name, out nameSpace);

			return new XmlArrayItemAttribute(taskType)
			{
				Namespace = nameSpace,
				ElementName = name
			};
		}

		private static void GetNameAndNameSpace(Type taskType, out string name, out string nameSpace)
		{
			name = string.Empty;
			nameSpace = string.Empty;

			// Find qualified name for task.
			object[] attribs = taskType.GetCustomAttributes(typeof(XmlRootAttribute), false);
			// Only the XmlRoot attribute declared on the type itself counts, not an inherited one.
			// Without it, the namespace stays empty.
			if (attribs.Length > 0)
			{
				var xmlRootOp = (XmlRootAttribute)attribs[0];
				nameSpace = xmlRootOp.Namespace;
				name = xmlRootOp.ElementName;
			}

			if (string.IsNullOrEmpty(name))
			{
				// Example: a type named ExportTask with no ElementName is written as the element
				// "ExportTask".
				name = taskType.Name;
			}
		}
	}
}
