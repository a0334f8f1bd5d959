/*
 * Holds a package record as plain get/set properties over private backing fields: description,
 * modified date, name, package and series identifiers, an uploaded flag and a version. Each
 * property carries an XmlSerializer attribute with unqualified form, so it maps to a child element
 * without a namespace prefix, and EditorBrowsable(Never) hides it from IntelliSense. No setter
 * validates or converts its value. Disabling warning 1591 silences missing XML-comment warnings
 * for these undocumented public members.
 */
#pragma warning disable 1591

namespace Elteno.Dxp.Deployment
{
	using Elteno.Dxp.Internal;
	
	

    [DoNotUseOutsideAssembly]
	internal class PackageInfo
	{
		
		private string descriptionField;
		
		/// <summary>
		/// Kept as a string, so no date parsing happens here and any text round-trips unchanged.
		/// </summary>
		private string modifiedDateField;
		
		private string nameField;
		
		private string packageIDField;
		
		private string serieIDField;
		
		/// <summary>
		/// Stays false when XmlSerializer finds no Uploaded element, since missing elements keep
		/// their default.
		/// </summary>
		private bool uploadedField;
		
		private string versionField;
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public string Description {
			get {
				return this.descriptionField;
			}
			set {
				this.descriptionField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public string ModifiedDate {
			get {
				return this.modifiedDateField;
			}
			set {
				this.modifiedDateField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public string Name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public string PackageID {
			get {
				return this.packageIDField;
			}
			set {
				this.packageIDField = value;
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public string SerieID {
			get {
				return this.serieIDField;
			}
			set {
				this.serieIDField = value;
			}
		}
		
		/// <summary>
		/// XmlSerializer writes and reads this as an xs:boolean, so its element text is "true" or
		/// "false".
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public bool Uploaded {
			get {
				return this.uploadedField;
			}
			set {
				this.uploadedField = value;
			}
		}
		
		/// <summary>
		/// Version is also a raw string, so nothing here compares or orders versions.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public string Version {
			get {
				return this.versionField;
			}
			set {
				this.versionField = value;
			}
		}
	}
}
