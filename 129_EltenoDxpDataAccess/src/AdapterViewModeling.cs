using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.ComponentModel;


namespace Elteno.Dxp.Data.Access {

	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Xml;

	/// <summary>
	/// Represents adapter-specific settings for specifying which data should be imported.
	///
	/// An instance of this class is typically obtained from calling <see cref="DataAdapter.GetMetadataAsync"/>, or by calling 
	/// <see cref="AdapterDataModeling.Views"/> for a previously saved <see cref="AdapterDataModeling"/>.
	///
	/// </summary>
	///
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class AdapterViewModeling : IXmlSerializableObject {

		/// <summary>
		/// The name of the XML element.
		/// </summary>
		///
		internal const string XmlLocalName = "AdapterViewModeling";

		/// <summary>
		/// These element names make up the saved format; renaming one makes documents saved earlier
		/// read back with default values.
		/// </summary>
		private const string IdXmlName = "Id";
		private const string DisplayNameXmlName = "DisplayName";
		private const string TableNameXmlName = "TableName";
		private const string AllowedImportModesXmlName = "AllowedImportModes";
		private const string PromptDefinitionsXmlElement = "PromptDefinitions";

		private readonly Guid id;
		private readonly string displayName;
		private readonly string tableName;
		private readonly IReadOnlyList<PromptDefinition> promptDefinitions;
		private readonly AllowedImportModes allowedImportModes;
		
		internal AdapterViewModeling(Guid id, string tableName, string displayName, AllowedImportModes allowedImportModes, IReadOnlyList<PromptDefinition> promptDefinitions) {
			this.id = id;
			this.displayName = displayName;
			this.tableName = tableName;
			this.allowedImportModes = allowedImportModes;
			// Null prompt definitions become an empty array, so PromptDefinitions never returns
			// null.
			this.promptDefinitions = promptDefinitions ?? Array.Empty<PromptDefinition>();
		}

		internal AdapterViewModeling(XmlElement element) {
			this.id = element.ReadElementGuid(IdXmlName);
			// A missing display name or table name reads as the empty string, not as null.
			this.displayName = element.ReadElementString(DisplayNameXmlName, string.Empty);
			this.tableName = element.ReadElementString(TableNameXmlName, string.Empty);
			var prompts = element.SelectElements($"{PromptDefinitionsXmlElement}/PromptDefinition").Select(ch => new PromptDefinition(ch));
			// The query is copied into a list so that the prompt definitions are parsed only once.
			this.promptDefinitions = prompts.ToList().AsReadOnly();
			// An absent element falls back to AllowedImportModes.All, so documents without it
			// allow every mode.
			this.allowedImportModes = element.ReadElementEnum(AllowedImportModesXmlName, AllowedImportModes.All);
		}

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		///
		/// <returns>The identifier of the view.</returns>
		///
		public Guid Id {
			get {
				return this.id;
			}
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		///
		/// <returns>The display name of the view.</returns>
		///
		public string DisplayName {
			get {
				return this.displayName;
			}
		}

		/// <summary>
		/// Gets the table name for this view.
		/// </summary>
		///
		public string TableName {
			get {
				return this.tableName;
			}
		}

		/// <summary>
		/// Gets the import modes that are allowed.
		/// </summary>
		///
		public AllowedImportModes AllowedImportModes {
			get {
				return this.allowedImportModes;
			}
		}

		/// <summary>
		/// Gets a list of prompt definitions for this view.
		/// </summary>
		///
		public IReadOnlyList<PromptDefinition> PromptDefinitions {
			get {
				return this.promptDefinitions;
			}
		}
		
		/// <summary>
		/// Serializes the object to XML.
		/// </summary>
		/// 
		/// <param name="writer">The XML writer.</param>
		/// 
		public void WriteToXml(XmlWriter writer) {
			writer.WriteStartElement(XmlLocalName);
			writer.WriteElementGuid(IdXmlName, this.Id);
			writer.WriteElementStringEncoded(DisplayNameXmlName, this.DisplayName);
			writer.WriteElementStringEncoded(TableNameXmlName, this.TableName);
			// Written with the enum name from ToString, which ReadElementEnum parses on the way
			// back in.
			writer.WriteElementString(AllowedImportModesXmlName, this.AllowedImportModes.ToString());
			writer.WriteElement(PromptDefinitionsXmlElement, this.PromptDefinitions);
			writer.WriteEndElement();
		}
	}
}
