/*
 * Wraps a PromptDefinition so that .NET ISerializable serialization can carry it as a single XML
 * string stored under the "Xml" key. GetObjectData writes that string, and the private
 * deserialization constructor parses it back and selects the PromptDefinition element to rebuild
 * the definition.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling.Prompting
{
	/// <summary>
	/// A serializable prompt definition.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[Serializable]
	[Immutable]
	[PersistenceCompatibilityTypeAdded(21, 0)]
	[PersistenceVersion(21, 0)]
	sealed class SerializablePromptDefinition : ISerializable
	{
		private readonly PromptDefinition promptDefinition = null!;

		public SerializablePromptDefinition(XmlElement element)
		{
			promptDefinition = new PromptDefinition(element);
		}

		/// <summary>
		/// Keeps the given instance as is rather than rebuilding it from XML.
		/// </summary>
		internal SerializablePromptDefinition(PromptDefinition adapterPromptDefinition)
		{
			promptDefinition = adapterPromptDefinition;
		}

		#region Serialization code

		private SerializablePromptDefinition(SerializationInfo info, StreamingContext context)
		{
			// Must read the same "Xml" key that GetObjectData writes, or GetString throws when the
			// value is missing.
			promptDefinition = new PromptDefinition(XmlSerializableObject.ReadXmlFromString(info.GetString("Xml")).SelectRequiredElement("PromptDefinition"));
		}

		public PromptDefinition PromptDefinition
		{
			get { return promptDefinition; }
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Xml", XmlSerializableObject.WriteToXmlString(promptDefinition));
		}

		#endregion
	}
}
