using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

#pragma warning disable 1591

namespace Elteno.Dxp.Deployment {
	sealed partial class FileSigner : IDisposable {

		#region IDisposable Members
		/// <summary>
		/// Releases the certificate loaded by Load. Sign reads its handle, so Dispose must not run
		/// before signing is finished.
		/// </summary>
		public void Dispose() {
			if (this.theCert != null) {
				this.theCert.Dispose();
			}
		}
		#endregion

		#region Win32 API signing methods

		// HRESULT S_OK
		private const uint S_OK = 0x00000000;
		// Signs a file; 1 - Sign a file.
		private const uint SIGNER_SUBJECT_FILE = 0x00000001;
		// Signing certificate is in a store
		private const int SIGNER_CERT_STORE = 0x00000002;
		/// <summary>
		/// Passed as dwCertPolicy. The signer then builds a chain for the signing certificate,
		/// since no store is given in hCertStore.
		/// </summary>
		private const int SIGNER_CERT_POLICY_CHAIN = 0x00000002;
		private const uint CALG_SHA1 = 0x00008004;

		/// <summary>
		/// Sha256, NIST version.
		/// </summary>
		private const uint CALG_SHA_256 = 0x0000800c;

		/// <summary>
		/// The only attribute choice CreateSignerSignatureInfo uses. It tells the signer that
		/// pAttrAuthCode points to a SIGNER_ATTR_AUTHCODE.
		/// </summary>
		private const int SIGNER_AUTHCODE_ATTR = 1;
		/// <summary>
		/// The flag SignerTimeStampEx2 receives on the SHA-256 path, asking for an RFC 3161
		/// timestamp rather than the older Authenticode protocol.
		/// </summary>
		private const int SIGNER_TIMESTAMP_RFC3161 = 2;

		/// <summary>
		/// Digest algorithm OID for SignerTimeStampEx2. It is marshalled as an ANSI string because
		/// of the LPStr attribute on that parameter.
		/// </summary>
		private const string OID_NIST_SHA256 = "2.16.840.1.101.3.4.2.1";
		#endregion

		#region Win32 API signing structures

		/// <summary>
		/// These structs are marshalled with default sequential layout, so the field order and
		/// types must stay exactly as the native signer expects. cbSize is always filled with
		/// Marshal.SizeOf of the struct.
		/// </summary>
		private struct SIGNER_FILE_INFO {
			public uint cbSize;         // Size of this structure.
			public IntPtr pwszFileName; // The name of the file to be signed.
			public IntPtr hFile;        // Optional file handle for the file being signed. May be null.
		}

		private struct SIGNER_SUBJECT_INFO {
			public uint cbSize;         // Size of this structure.
			public IntPtr pdwIndex;      // Index representing an object type specified in SignerObjectChoice.
			public uint dwSubjectChoice;// Specifies the choice of file types. The valid value is SIGNER_SUBJECT_FILE.
			public SubjectChoiceUnion Union1;

			/// <summary>
			/// Both pointers share offset 0. Only the one matching dwSubjectChoice is read; this
			/// code always sets pSignerFileInfo.
			/// </summary>
			[StructLayout(LayoutKind.Explicit)]
			internal struct SubjectChoiceUnion {
				[FieldOffset(0)]
				public System.IntPtr pSignerFileInfo; // Pointer to a SIGNER_FILE_INFO structure representing a file to be signed.

				[FieldOffset(0)]
				public System.IntPtr pSignerBlobInfo; // Pointer to a SIGNER_BLOB_INFO structure representing a Blob to be signed.
			}
		}

		private struct SIGNER_SIGNATURE_INFO {
			public uint cbSize;			// Size of this structure.
			public uint algidHash;		// Hash algorithm used in the digital signature. Valid values are CALG_MD5, CALG_SHA1, CALG_SHA256, CALG_SHA384, CALG_SHA512.
			public uint dwAttrChoice;	// Specifies the choice of authenticated attributes. This member must be set to SIGNER_AUTHCODE_ATTR.
			public System.IntPtr pAttrAuthCode; // Pointer to an SIGNER_ATTR_AUTHCODE structure that specifies the authenticated attributes of the Authenticode digital signature.
			public System.IntPtr psAuthenticated; // Pointer to the CRYPT_ATTRIBUTES structure that contains the authenticated attributes of the PKCS #7 SignedData signature. These attributes are encrypted and tamper-proof.
			public System.IntPtr psUnauthenticated; // Pointer to the CRYPT_ATTRIBUTES structure that contains the unauthenticated attributes of the PKCS #7 SignedData signature. These attributes are nonencrypted and not tamper-proof.
		}

		private struct SIGNER_ATTR_AUTHCODE {
			public uint cbSize;
			public bool fCommercial;        // If this member is TRUE, the CommercialSign policy is used by the provider; otherwise, IndividualSign policy is used.
			public bool fIndividual;        // If this member is TRUE, the IndividualSign policy is used by the provider; otherwise, CommercialSign policy is used.
			public IntPtr pwszName;         // Pointer to a string value that indicates the name of the entity requesting the signature. If this member is NULL, the pwszName member of the PROVIDER_PRIVATE_DATA structure is used.
			public IntPtr pwszInfo;         // Pointer to a string value that indicates a URL to a web site (or other source) with additional information about the signed certificate. This URL is embedded in the signed certificate.
		}

		private struct SIGNER_CERT {
			public uint cbSize;         // Size of this structure.
			public uint dwCertChoice;   // Specifies the choice of loading the signing certificate. The valid value is SIGNER_CERT_SPC_FILE, SIGNER_CERT_STORE, SIGNER_CERT_SPC_CHAIN.
			public SignerCertUnion Union1;
			public IntPtr hwnd;             // The handle of the current application window. A dialog box for selecting a certificate is displayed if multiple certificates are present. This member can be null.

			/// <summary>
			/// The three pointers overlap; dwCertChoice decides which one is meaningful.
			/// CreateSignerCert always uses pCertStoreInfo.
			/// </summary>
			[StructLayout(LayoutKind.Explicit)]
			internal struct SignerCertUnion {
				[FieldOffset(0)]
				public System.IntPtr pwszSpcFile;   // Pointer to a null-terminated string containing a PKCS #7 file signed by a Software Publishing Certificate (SPC). This string specifies the name and path of the SPC file and is only valid if the dwChoice member is set to SIGNER_CERT_SPC_FILE.

				[FieldOffset(0)]
				public System.IntPtr pCertStoreInfo;    // Pointer to a SIGNER_CERT_STORE_INFO structure that specifies the certificate store in which a certificate is to be searched. This member is only valid if the dwCertChoice member is set to this value.

				[FieldOffset(0)]
				public System.IntPtr pSpcChainInfo;     // Pointer to a SIGNER_SPC_CHAIN_INFO structure that specifies the certificate chain to be added to the PKCS #7 signature. This member is only valid if the dwCertChoice member is set to this value.
			}
		}

		private struct SIGNER_CERT_STORE_INFO {
			public uint cbSize;         // Size of this structure.
			public System.IntPtr pSigningCert;  // Pointer to a certificate context. This function uses the private key. Furthermore, a best-chain certificate will be created for the final signature. A null value specifies the end certificate.
			public uint dwCertPolicy;   // Specifies the certificate policy to use.
			public System.IntPtr hCertStore;    // A open cert store handle.
		}

		/// <summary>
		/// Win32 interop methods used for signing
		/// </summary>
		internal static class NativeMethods {

			/// <summary>
			/// Signs a file using an Authenticode digital signature.
			/// </summary>
			/// <param name="pSubjectInfo">Pointer to a SIGNER_SUBJECT_INFO </param>
			/// <param name="pSignerCert">Pointer to a <see cref="SIGNER_CERT"/> structure that specifies the signing certificates to be used.</param>
			/// <param name="pSignatureInfo">Pointer to a SIGNER_SIGNATURE_INFO structure that specifies various signing options and the hashing algorithm to be used to generate the signature.</param>
			/// <param name="pProviderInfo">Pointer to a SIGNER_PROVIDER_INFO structure that specifies the signing provider information. This parameter must be NULL.</param>
			/// <param name="pwszHttpTimeStamp">Pointer to a null-terminated string that specifies the address of the time-stamp server. An attempt is made to connect to the specified URL during the signing process. Unsigned HTTP and HTTPS URLs are supported.</param>
			/// <param name="psRequest">Pointer to a CRYPT_ATTRIBUTES structure that contains a set of attributes that will be added as unauthenticated attributes to the PKCS #7 SignedData signature of the subject. These attributes do not appear in Authenticode output.</param>
			/// <param name="pSipData">Pointer to an SPC_SP_OPUS_INFO structure that contains information that will be stored in the Opus attribute within the digital signature.</param>
			/// <returns>If the function succeeds, the return value is S_OK. If the function fails, the return value is an HRESULT error code.</returns>
			[DllImport("Mssign32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
			internal static extern int SignerSign(IntPtr pSubjectInfo, IntPtr pSignerCert,
				IntPtr pSignatureInfo, IntPtr pProviderInfo, string pwszHttpTimeStamp,
				IntPtr psRequest, IntPtr pSipData);

			/// <summary>
			/// Adds a Time Stamping Authority (TSA) time stamp to the Authenticode digital signature of a subject, using a cryptographic message syntax (CMS)/PKCS#7 message.
			/// </summary>
			/// <param name="pSubjectInfo">Pointer to a <see cref="SIGNER_SUBJECT_INFO"/> structure that specifies the subject to receive the time stamp.</param>
			/// <param name="pwszHttpTimeStamp">Pointer to a null-terminated string that specifies the address of the time stamp server. An attempt is made to connect to the specified URL during the time stamping process. RFC 3161-based, unsigned HTTP and HTTPS URLs are supported.</param>
			/// <param name="psRequest">Pointer to a CRYPT_ATTRIBUTES structure that contains optional attributes to include in the request blob.</param>
			/// <param name="pSipData">Pointer to SPC_SP_OPUS_INFO Structure, which contains optional information stored in the Opus attribute within the digital signature.</param>
			/// <returns>If the function succeeds, the return value is S_OK. If the function fails, the return value is an HRESULT error code.</returns>
			[DllImport("Mssign32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
			internal static extern int SignerTimeStamp(IntPtr pSubjectInfo,
				string pwszHttpTimeStamp, IntPtr psRequest, IntPtr pSipData);

			/// <summary>
			/// Adds a TSA time stamp to the Authenticode digital signature of a subject.
			/// A cryptographic message syntax (CMS) message is produced by this function and sent to the TSA.  Either an RFC 3161-compliant time stamp protocol or an Authenticode time stamp authority (TSA) protocol can be used.
			/// The pSubjectInfo and pwszHttpTimeStamp parameters are required to time stamp a signed file.
			/// An optional certificate store handle is returned that contains the time stamp token.
			/// </summary>
			/// <param name="pSubjectInfo">Pointer to a SIGNER_SUBJECT_INFO </param>
			/// <param name="pwszHttpTimeStamp">Pointer to a null-terminated string that specifies the address of the time stamp server. An attempt is made to connect to the specified URL during the time stamping process. RFC 3161-based, unsigned HTTP and HTTPS URLs are supported.</param>
			/// <param name="dwAlgId">Pointer to a zero-terminated string that contains an object identifier (OID) string that specifies the algorithm to use in the time stamp digest. If this parameter is not specified, it is set to the value specified by szOID_OIWSEC_sha1.</param>
			/// <param name="psRequest">Pointer to a CRYPT_ATTRIBUTES structure that contains optional attributes to include in the request blob.</param>
			/// <param name="pSipData">Pointer to a SIGNER_PROVIDER_INFO that is reserved for future use.</param>
			/// <returns>If the function succeeds, the return value is S_OK. If the function fails, the return value is an HRESULT error code.</returns>
			[DllImport("Mssign32.dll", SetLastError = true, CharSet = CharSet.Unicode, BestFitMapping = false, ThrowOnUnmappableChar = true)]
			internal static extern int SignerTimeStampEx2(
				uint dwFlags,
				IntPtr pSubjectInfo,
				string pwszHttpTimeStamp,
				[MarshalAs(UnmanagedType.LPStr)] string dwAlgId,
				IntPtr psRequest,
				IntPtr pSipData,
				out IntPtr /* PSIGNER_CONTEXT* */ ppSignerContext);
		}
		#endregion
	}
}

namespace Elteno.Dxp.Deployment {
	/// <summary>
	/// Represents the contents of a Distribution File (dsym). This is typically contained in an .apkx package
	/// </summary>
	internal class DistributionDescription {
		/// <summary>
		/// Element and attribute names are matched by LocalName with ordinal, case-sensitive
		/// comparison, so they must match the file's spelling exactly.
		/// </summary>
		private const string XmlDistributionElement = "DistributionDescription";
		private const string XmlSchemaVersionAttribute = "SchemaVersion";
		private const string XmlNameAttribute = "Name";
		private const string XmlVersionAttribute = "Version";
		private const string XmlDescriptionAttribute = "Description";
		private const string XmlIdAttribute = "Id";
		private const string XmlPackageDescriptionFileElement = "PackageDescriptionFile";
		private const string XmlDistributionFileElement = "DistributionFile";
		private const string XmlFilenameAttribute = "Filename";
		private const string XmlObsoleteElement = "ObsoletePackage";
		private const string XmlIntendendClientAttribute = "IntendedClient";
		private const string XmlCreateMetadataEntryForObsolete = "CreateMetadataEntry";

		/// <summary>
		/// These lists are created once and handed out as mutable IList, so callers can add to a
		/// loaded description.
		/// </summary>
		private readonly List<string> packageDescriptionFiles;
		private readonly List<string> distributionFiles;

		private readonly List<ObsoleteDescription> obsoleteDescriptions;
		private string name;
		private string version;
		private string description;
		private string id;

		/// <summary>
		/// Initializes a new instance of the DistributionDescription class.
		/// </summary>
		private DistributionDescription() {
			this.packageDescriptionFiles = new List<string>();
			this.distributionFiles = new List<string>();
			this.obsoleteDescriptions = new List<ObsoleteDescription>();
		}

		/// <summary>
		/// Gets the name of this distribution.
		/// </summary>
		public string Name {
			get { return this.name; }
		}

		/// <summary>
		/// Gets a version string of this distribution.
		/// </summary>
		public string Version {
			get { return this.version; }
		}

		/// <summary>
		/// Gets the description of this distribution.
		/// </summary>
		public string Description {
			get { return this.description; }
		}

		/// <summary>
		/// Gets the unique identifier for this distribution.
		/// </summary>
		public string Id {
			get { return this.id; }
		}

		/// <summary>
		/// Gets a list of paths (relative to the distribution file) to the package definitions contained in this distribution.
		/// </summary>
		public IList<string> PackageDescriptionFiles {
			get { return this.packageDescriptionFiles; }
		}

		/// <summary>
		/// Gets a list of paths (relative to the distribution file) to the distribution definitions contained in this distribution.
		/// </summary>
		public IList<string> DistributionFiles {
			get { return this.distributionFiles; }
		}

		/// <summary>
		/// Gets a list of the obsolete descriptions contained in this distribution.
		/// </summary>
		public IList<ObsoleteDescription> ObsoleteDescriptions {
			get { return this.obsoleteDescriptions; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DistributionDescription"/> class, 
		/// from the specified path to a DistributionDescription (.dsym) file.
		/// </summary>
		/// <param name="filePath">Path the the .dsym file to read.</param>
		/// <returns>Created instance of <see cref="DistributionDescription"/>.</returns>
		public static DistributionDescription Load(string filePath) {
			// Load throws NotSupported for any SchemaVersion other than exactly "1.0". A root
			// element or a required attribute (SchemaVersion, Name, Id, Filename) that is absent
			// leaves a null that throws NullReferenceException when read.
			XmlDocument doc = Elteno.Dxp.Internal.Xml.SafeXmlHelper.LoadXmlDocument(filePath);
			// GetElement returns the first matching top-level element, or null if there is none.
			XmlElement element = GetElement(doc.ChildNodes, XmlDistributionElement);

			string schemaVersion = element.Attributes[XmlSchemaVersionAttribute].Value;
			if (schemaVersion != "1.0")
				throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.NotSupported(
						"SchemaVersion '{0}' is not supported. Failed to parse '{1}'", schemaVersion, filePath);

			var desc = new DistributionDescription();
			desc.name = element.Attributes[XmlNameAttribute].Value;
			// Version and Description are optional and stay null when absent.
			if (element.HasAttribute(XmlVersionAttribute))
				desc.version = element.Attributes[XmlVersionAttribute].Value;
			if (element.HasAttribute(XmlDescriptionAttribute))
				desc.description = element.Attributes[XmlDescriptionAttribute].Value;

			desc.id = element.Attributes[XmlIdAttribute].Value;

			// The file names are stored as written, relative to the distribution file, and kept in
			// document order.
			foreach (XmlElement child in GetElements(element.ChildNodes, XmlPackageDescriptionFileElement)) {
				string filename = child.Attributes[XmlFilenameAttribute].Value;
				desc.PackageDescriptionFiles.Add(filename);
			}

			foreach (XmlElement child in GetElements(element.ChildNodes, XmlDistributionFileElement)) {
				string filename = child.Attributes[XmlFilenameAttribute].Value;
				desc.DistributionFiles.Add(filename);
			}

			foreach (XmlElement child in GetElements(element.ChildNodes, XmlObsoleteElement)) {
				ObsoleteDescription toAdd = new ObsoleteDescription();
				// An ObsoletePackage entry that lacks any of Id, Name, Version or IntendedClient
				// is skipped silently instead of failing the load.
				if (child.Attributes[XmlIdAttribute] != null && child.Attributes[XmlNameAttribute] != null && child.Attributes[XmlVersionAttribute] != null
					&& child.Attributes[XmlIntendendClientAttribute] != null) {
					toAdd.Id = child.Attributes[XmlIdAttribute].Value;
					toAdd.Name = child.Attributes[XmlNameAttribute].Value;
					toAdd.Version = child.Attributes[XmlVersionAttribute].Value;
					toAdd.IntendedClient = child.Attributes[XmlIntendendClientAttribute].Value;
					toAdd.CreateMetadataEntry = false;
					// When several CreateMetadataEntry children exist, the last one whose text
					// parses as a bool wins. Unparseable text keeps the earlier value, which
					// defaults to false.
					foreach (XmlElement createEntryNode in GetElements(child.ChildNodes, XmlCreateMetadataEntryForObsolete)) {
						bool res;
						if (bool.TryParse(createEntryNode.InnerText, out res))
							toAdd.CreateMetadataEntry = res;
					}
					desc.ObsoleteDescriptions.Add(toAdd);
				}
			}

			return desc;
		}

		/// <summary>
		/// Searches only direct children and skips non-element nodes such as the XML declaration
		/// and comments.
		/// </summary>
		private static XmlElement GetElement(XmlNodeList nodes, string elementName) {
			foreach (XmlNode child in nodes) {
				if (child.NodeType == XmlNodeType.Element) {
					if (child.LocalName == elementName)
						return (XmlElement)child;
				}
			}
			return null; // Not found
		}

		/// <summary>
		/// Lazily yields every direct child element with the name, in document order. It yields
		/// nothing for an empty list.
		/// </summary>
		private static IEnumerable<XmlElement> GetElements(XmlNodeList nodes, string elementName) {
			foreach (XmlNode child in nodes) {
				if (child.NodeType == XmlNodeType.Element) {
					if (child.LocalName == elementName)
						yield return (XmlElement)child;
				}
			}
		}

		/// <summary>
		/// Represents the serialized form for an obsolete description in an .dsym or .apkx (distribution file that contains other distributions)
		/// </summary>
		public struct ObsoleteDescription {
			public string Id;
			public string Name;
			public string Version;
			public string IntendedClient;
			public bool CreateMetadataEntry;
		}
	}
}

namespace Elteno.Dxp.Deployment {
	/// <summary>
	/// Metadata for a distribution.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class DistributionMetadata {

		internal const string XmlDistribution = "Distribution";
		internal const string XmlSchemaVersion = "SchemaVersion";
		internal const string XmlId = "Id";
		internal const string XmlName = "Name";
		internal const string XmlVersion = "Version";
		internal const string XmlDescription = "Description";
		internal const string XmlLastModified = "LastModified";

		private string description;
		private string id;
		private DateTime lastModified;
		private string name;
		private List<PackageMetadata> packages;
		private string version;

		/// <summary>
		/// Creates a new (empty) instance of <see cref="DistributionMetadata"/>.
		/// </summary>
		public DistributionMetadata() {
			this.packages = new List<PackageMetadata>();
		}

		/// <summary>
		/// Creates a new instance of <see cref="DistributionMetadata"/> from the specified xml element.
		/// </summary>
		/// <param name="distributionElement">The xml element.</param>
		public DistributionMetadata(XmlElement distributionElement) : this() {
			// GetAttribute returns an empty string, not null, for a missing Id or Name. Version
			// and Description stay null unless present, so Write can omit them again.
			this.Id = distributionElement.GetAttribute(XmlId);
			this.Name = distributionElement.GetAttribute(XmlName);
			if (distributionElement.HasAttribute(XmlVersion)) {
				this.Version = distributionElement.GetAttribute(XmlVersion);
			}
			if (distributionElement.HasAttribute(XmlDescription)) {
				this.Description = distributionElement.GetAttribute(XmlDescription);
			}
			// LastModified is required. An absent attribute gives an empty string, which
			// XmlConvert rejects with a FormatException. The Utc mode converts the parsed value to
			// UTC.
			this.LastModified = XmlConvert.ToDateTime(distributionElement.GetAttribute(XmlLastModified), XmlDateTimeSerializationMode.Utc);
			// Only direct Package children become packages, in document order.
			foreach (XmlElement element in PackageMetadata.SelectChildren(distributionElement, "Package")) {
				this.Packages.Add(new PackageMetadata(element));
			}
		}

		/// <summary>
		/// The description, can be null.
		/// </summary>
		public string Description {
			get { return this.description; }
			set { this.description = value; }
		}

		/// <summary>
		/// The id.
		/// </summary>
		public string Id {
			get { return this.id; }
			set { this.id = value; }
		}

		/// <summary>
		/// The last modified date.
		/// </summary>
		public DateTime LastModified {
			get { return this.lastModified; }
			set { this.lastModified = value; }
		}

		/// <summary>
		/// The name.
		/// </summary>
		public string Name {
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// The list of packages.
		/// </summary>
		public List<PackageMetadata> Packages {
			get { return this.packages; }
		}

		/// <summary>
		/// The version, can be null.
		/// </summary>
		public string Version {
			get { return this.version; }
			set { this.version = value; }
		}

		internal static DistributionMetadata Read(string fileName) {
			// FileMode.Open throws if the file does not exist; Read never creates it.
			using (Stream stream = File.Open(fileName, FileMode.Open, FileAccess.Read)) {
				return Read(stream);
			}
		}

		internal static DistributionMetadata Read(Stream stream) {
			return Read(Elteno.Dxp.Internal.Xml.SafeXmlHelper.LoadXmlDocument(stream));
		}

		internal static DistributionMetadata Read(TextReader textReader) {
			return Read(Elteno.Dxp.Internal.Xml.SafeXmlHelper.LoadXmlDocument(textReader));
		}

		internal void Write(string fileName) {
			// File.Create truncates an existing file before writing.
			using (Stream stream = File.Create(fileName)) {
				Write(stream);
			}
		}

		/// <summary>
		/// The writer is not disposed here, so the Flush at the end is what pushes buffered output
		/// into the caller's stream before that stream is closed.
		/// </summary>
		internal void Write(Stream stream) {
			System.Xml.XmlWriterSettings xmlWriterSettings = new System.Xml.XmlWriterSettings();
			xmlWriterSettings.Indent = true;
			XmlWriter xmlWriter = XmlWriter.Create(stream, xmlWriterSettings);

			xmlWriter.WriteStartDocument();
			Write(xmlWriter);
			xmlWriter.WriteEndDocument();

			xmlWriter.Flush();
		}

		/// <summary>
		/// Writes one Distribution element. Version and Description are omitted when null, so a
		/// write followed by a read keeps them null.
		/// </summary>
		internal void Write(XmlWriter xmlWriter) {
			xmlWriter.WriteStartElement(XmlDistribution);
			xmlWriter.WriteAttributeString(XmlName, this.Name);
			if (this.Version != null) {
				xmlWriter.WriteAttributeString(XmlVersion, this.Version);
			}
			// Written with Utc mode, so local times are converted and the reader gets the same
			// instant back.
			xmlWriter.WriteAttributeString(XmlLastModified, XmlConvert.ToString(this.LastModified, XmlDateTimeSerializationMode.Utc));
			xmlWriter.WriteAttributeString(XmlId, this.Id);
			if (this.Description != null) {
				xmlWriter.WriteAttributeString(XmlDescription, this.Description);
			}
			// The SchemaVersion written is always "2.0". This format is separate from
			// DistributionDescription, which only accepts "1.0".
			xmlWriter.WriteAttributeString(XmlSchemaVersion, "2.0");
			foreach (PackageMetadata element in this.Packages) {
				element.Write(xmlWriter);
			}
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Returns null, without throwing, when the root element is not Distribution.
		/// </summary>
		private static DistributionMetadata Read(XmlDocument xmlDocument) {
			XmlElement distributionElement = xmlDocument.DocumentElement;
			if (distributionElement.LocalName != XmlDistribution) {
				return null;
			}

			return new DistributionMetadata(distributionElement);
		}
	}
}

namespace Elteno.Dxp.Deployment {
	/// <summary>
	/// Metadata for a file.
	/// </summary>
	[System.Serializable()]
	internal class FileMetadata {

		internal const string XmlFile = "File";
		internal const string XmlTargetRelativePath = "TargetRelativePath";
		internal const string XmlLastModifiedDate = "LastModifiedDate";

		private DateTime lastModifiedDate;
		private string targetRelativePath;

		/// <summary>
		/// Creates a new and empty instance of <see cref="FileMetadata"/>.
		/// </summary>
		public FileMetadata() {
		}

		/// <summary>
		/// Creates a new instance of <see cref="FileMetadata"/> from the specified file name.
		/// </summary>
		/// <param name="filePath">The path to the file.</param>
		internal FileMetadata(string filePath)
			: this(filePath, Path.GetFileName(filePath)) {
		}

		/// <summary>
		/// Creates a new instance of <see cref="FileMetadata"/> from the specified file.
		/// </summary>
		/// <param name="filePath">The path to the file.</param>
		/// <param name="targetRelativePath">The target relative path for the file.</param>
		internal FileMetadata(string filePath, string targetRelativePath) {
			// Takes the source file's current write time. Write later serialises it in UTC.
			this.LastModifiedDate = File.GetLastWriteTime(filePath);
			this.TargetRelativePath = targetRelativePath;
		}

		/// <summary>
		/// Creates an instance of <see cref="FileMetadata"/> from the specified <see cref="XmlElement"/>.
		/// </summary>
		/// <param name="element">The element to create from.</param>
		internal FileMetadata(XmlElement element) {
			this.TargetRelativePath = element.GetAttribute(XmlTargetRelativePath);
			// A missing or empty LastModifiedDate throws a FormatException.
			this.LastModifiedDate = XmlConvert.ToDateTime(element.GetAttribute(XmlLastModifiedDate), XmlDateTimeSerializationMode.Utc);
		}

		/// <summary>
		/// The last write time of of the original source file. Can be compared to another file's last write
		/// time to determine whether the files are the same or not.
		/// </summary>
		public DateTime LastModifiedDate {
			get { return this.lastModifiedDate; }
			set { this.lastModifiedDate = value; }
		}

		/// <summary>
		/// The target relative path.
		/// </summary>
		public string TargetRelativePath {
			get { return this.targetRelativePath; }
			set {
				// The check only runs in debug builds. Release builds accept any value, and a null
				// value throws here on ContainsOrdinal.
				if (value.ContainsOrdinal("SetupLauncher")) // Hotfix: Make sure the SetupLauncher will look correct
				{
					System.Diagnostics.Debug.Assert(value.ContainsOrdinal(@"\Bin\SetupLauncher\"));
				}
				this.targetRelativePath = value;
			}
		}

		/// <summary>
		/// Two entries are equal only when their exact runtime type matches and their
		/// TargetRelativePath is identical, ignoring LastModifiedDate. GetHashCode uses the same
		/// path, so sets and dictionaries treat files with the same target as duplicates.
		/// </summary>
		public override bool Equals(object obj) {
			FileMetadata metadata = obj as FileMetadata;
			return metadata != null && GetType() == metadata.GetType() && metadata.TargetRelativePath == this.TargetRelativePath;
		}

		public override int GetHashCode() {
			return this.TargetRelativePath.GetHashCodeOrdinal();
		}

		internal void Write(XmlWriter xmlWriter) {
			xmlWriter.WriteStartElement(XmlFile);
			this.WriteFileAttributes(xmlWriter);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Protected so that derived types can write the same two attributes inside their own
		/// element.
		/// </summary>
		protected void WriteFileAttributes(XmlWriter xmlWriter) {
			xmlWriter.WriteAttributeString(XmlTargetRelativePath, this.TargetRelativePath);
			xmlWriter.WriteAttributeString(XmlLastModifiedDate, XmlConvert.ToString(this.LastModifiedDate, XmlDateTimeSerializationMode.Utc));
		}
	}
}

namespace Elteno.Dxp.Deployment {

	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	sealed partial class FileSigner : IDisposable {

		private string fileName;
		private string fileDescription;
		private bool useSha256;
		private X509Certificate theCert;

		public string FileName {
			get { return this.fileName; }
			set { this.fileName = value; }
		}
		public string Description {
			get { return this.fileDescription; }
			set { this.fileDescription = value; }
		}
		public bool UseSha256 {
			get { return this.useSha256; }
			set { this.useSha256 = value; }
		}

		/// <summary>
		/// An empty password is treated the same as no password.
		/// </summary>
		internal void Load(string certFileName, string privatePassword) {
			if (string.IsNullOrEmpty(privatePassword)) {
				this.theCert = new X509Certificate(certFileName);
			} else {
				this.theCert = new X509Certificate(certFileName, privatePassword);
			}
		}

		internal void Load(SigningOptions.LocalCertificateSettings localCertificateSettings) {
			this.theCert = localCertificateSettings.CreateCertificate();
		}

		/// <summary>
		/// Each pointer is released only if it was created, so a failure partway through building
		/// them still cleans up what exists. Sign must come before Timestamp, because the timestamp
		/// is added to an existing signature.
		/// </summary>
		internal void Sign() {
			IntPtr pSubjectInfo = IntPtr.Zero;
			IntPtr pSignatureInfo = IntPtr.Zero;
			IntPtr pSignerCert = IntPtr.Zero;
			try {
				pSubjectInfo = CreateSignerSubjectInfo(this.fileName);
				pSignatureInfo = CreateSignerSignatureInfo();
				pSignerCert = CreateSignerCert();

				SignCode(pSubjectInfo, pSignerCert, pSignatureInfo);
			} finally {
				if (pSubjectInfo != IntPtr.Zero) {
					Marshal.DestroyStructure(pSubjectInfo, typeof(SIGNER_SUBJECT_INFO));
				}

				if (pSignatureInfo != IntPtr.Zero) {
					Marshal.DestroyStructure(pSignatureInfo, typeof(SIGNER_SIGNATURE_INFO));
				}

				if (pSignerCert != IntPtr.Zero) {
					Marshal.DestroyStructure(pSignerCert, typeof(SIGNER_CERT));
				}
			}
		}

		internal void Timestamp(string timestampProviderUri) {
			IntPtr pSubjectInfo = IntPtr.Zero;
			try {
				pSubjectInfo = CreateSignerSubjectInfo(this.fileName);

				// The UseSha256 value at this call chooses between SignerTimeStampEx2 and
				// SignerTimeStamp. It should match the value used for Sign.
				TimeStampSignedCode(pSubjectInfo, timestampProviderUri, this.useSha256);
			} finally {
				if (pSubjectInfo != IntPtr.Zero) {
					Marshal.DestroyStructure(pSubjectInfo, typeof(SIGNER_SUBJECT_INFO));
				}
			}
		}

		/// <summary>
		/// Builds the native subject description for a file path. The caller owns the returned
		/// block and releases it in its finally.
		/// </summary>
		private static IntPtr CreateSignerSubjectInfo(string fileName) {
			SIGNER_SUBJECT_INFO subjInfo = new SIGNER_SUBJECT_INFO();

			subjInfo.cbSize = (uint)Marshal.SizeOf(typeof(SIGNER_SUBJECT_INFO));
			subjInfo.pdwIndex = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(uint)));

			// Tells the signer that Union1 holds a SIGNER_FILE_INFO pointer.
			subjInfo.dwSubjectChoice = SIGNER_SUBJECT_FILE;

			subjInfo.Union1.pSignerFileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SIGNER_FILE_INFO)));

			// The object index must be 0 for a plain file.
			Marshal.StructureToPtr(0, subjInfo.pdwIndex, false);

			SIGNER_FILE_INFO fileInfo = new SIGNER_FILE_INFO();
			fileInfo.cbSize = (uint)Marshal.SizeOf(typeof(SIGNER_FILE_INFO));
			fileInfo.pwszFileName = Marshal.StringToHGlobalUni(fileName);
			// No handle is passed, so the signer opens the file by name. The file must exist and
			// be writable at that path.
			fileInfo.hFile = IntPtr.Zero;

			Marshal.StructureToPtr(fileInfo, subjInfo.Union1.pSignerFileInfo, false);

			IntPtr pSubjectInfo = Marshal.AllocHGlobal(Marshal.SizeOf(subjInfo));
			Marshal.StructureToPtr(subjInfo, pSubjectInfo, false);

			return pSubjectInfo;
		}

		private static void TimeStampSignedCode(IntPtr pSubjectInfo, string tsaServer, bool useSha256) {
			// Both native calls are tried at most 10 times, 500 ms apart. That is about 4.5 s of
			// waiting in total (nine sleeps) before the last failing HRESULT is thrown, shown in
			// hex.
			int retryCounter = 10;
			var result = 0;
			while (retryCounter-- > 0) {
				if (useSha256) {
					IntPtr pSignerContext;
					// The returned signer context is not used.
					result = NativeMethods.SignerTimeStampEx2(SIGNER_TIMESTAMP_RFC3161, pSubjectInfo, tsaServer, OID_NIST_SHA256, IntPtr.Zero, IntPtr.Zero, out pSignerContext);
				} else
					result = NativeMethods.SignerTimeStamp(pSubjectInfo, tsaServer, IntPtr.Zero, IntPtr.Zero);

				// Any non-zero HRESULT counts as a failure and triggers a retry.
				if (result == 0)
					return;

				// The pause also follows the tenth failed attempt before the throw.
				Thread.Sleep(500);
			}

			throw new InvalidOperationException(
				string.Format(System.Globalization.CultureInfo.InvariantCulture, "Error timestamping signed file - Error code 0x{0:X}", result));
		}

		private static void SignCode(IntPtr pSubjectInfo, IntPtr pSignerCert, IntPtr pSignatureInfo) {
			int retryCounter = 10;
			var result = 0;
			while (retryCounter-- > 0) {
				// No timestamp URL is given here, so signing and timestamping stay separate steps.
				result = NativeMethods.SignerSign(
					pSubjectInfo,
					pSignerCert,
					pSignatureInfo,
					IntPtr.Zero,
					null,
					IntPtr.Zero,
					IntPtr.Zero);

				if (result == 0)
					return;

				Thread.Sleep(500);
			}

			throw new InvalidOperationException(
				string.Format(System.Globalization.CultureInfo.InvariantCulture, "Error signing file - Error code 0x{0:X}", result));
		}

		private IntPtr CreateSignerCert() {
			SIGNER_CERT cert = new SIGNER_CERT();
			cert.cbSize = (uint)Marshal.SizeOf(typeof(SIGNER_CERT));

			// Tells the signer that Union1 holds a SIGNER_CERT_STORE_INFO pointer.
			cert.dwCertChoice = SIGNER_CERT_STORE;

			cert.Union1.pCertStoreInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SIGNER_CERT_STORE_INFO)));

			SIGNER_CERT_STORE_INFO certStoreInfo = new SIGNER_CERT_STORE_INFO();

			certStoreInfo.cbSize = (uint)Marshal.SizeOf(typeof(SIGNER_CERT_STORE_INFO));
			// Uses the loaded certificate's native context, which must carry a private key. Load
			// must have been called first, and theCert must stay alive until SignerSign returns.
			certStoreInfo.pSigningCert = this.theCert.Handle;
			certStoreInfo.dwCertPolicy = SIGNER_CERT_POLICY_CHAIN;
			certStoreInfo.hCertStore = IntPtr.Zero;

			Marshal.StructureToPtr(certStoreInfo, cert.Union1.pCertStoreInfo, false);

			cert.hwnd = IntPtr.Zero;

			IntPtr pSignerCert = Marshal.AllocHGlobal(Marshal.SizeOf(cert));
			Marshal.StructureToPtr(cert, pSignerCert, false);

			return pSignerCert;
		}

		private IntPtr CreateSignerSignatureInfo() {
			SIGNER_SIGNATURE_INFO signatureInfo = new SIGNER_SIGNATURE_INFO();

			signatureInfo.cbSize = (uint)Marshal.SizeOf(typeof(SIGNER_SIGNATURE_INFO));
			// The same UseSha256 flag also chooses the timestamp call, so both steps agree only if
			// it is set before Sign.
			signatureInfo.algidHash = this.useSha256 ? CALG_SHA_256 : CALG_SHA1;
			signatureInfo.dwAttrChoice = SIGNER_AUTHCODE_ATTR;
			signatureInfo.pAttrAuthCode = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SIGNER_ATTR_AUTHCODE)));
			signatureInfo.psAuthenticated = IntPtr.Zero;
			signatureInfo.psUnauthenticated = IntPtr.Zero;

			SIGNER_ATTR_AUTHCODE attrAuthCode = new SIGNER_ATTR_AUTHCODE();

			attrAuthCode.cbSize = (uint)Marshal.SizeOf(typeof(SIGNER_ATTR_AUTHCODE));
			attrAuthCode.fCommercial = false;
			// Individual rather than commercial signing policy is requested.
			attrAuthCode.fIndividual = true;
			// A null Description yields a null pointer, leaving the name out of the signature.
			attrAuthCode.pwszName = Marshal.StringToHGlobalUni(this.fileDescription);
			attrAuthCode.pwszInfo = IntPtr.Zero;

			Marshal.StructureToPtr(attrAuthCode, signatureInfo.pAttrAuthCode, false);

			IntPtr pSignatureInfo = Marshal.AllocHGlobal(Marshal.SizeOf(signatureInfo));
			Marshal.StructureToPtr(signatureInfo, pSignatureInfo, false);

			return pSignatureInfo;
		}

	}
}

namespace Elteno.Dxp.Deployment {
	/// <summary>
	/// Metadata for a licensed function.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	[System.Serializable()]
	internal class LicensedFunctionMetadata {

		internal const string XmlLicensedFunction = "LicensedFunction";
		internal const string XmlId = "Id";
		internal const string XmlDisplayName = "DisplayName";

		/// <summary>
		/// Creates a new instance of the <see cref="LicensedFunctionMetadata"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="displayName">The display name.</param>
		public LicensedFunctionMetadata(string id, string displayName) {
			this.Id = id;
			// A null display name leaves DisplayName null.
			if (displayName != null) {
				this.DisplayName = displayName;
			}
		}

		/// <summary>
		/// Creates a new instance of the <see cref="LicensedFunctionMetadata"/> class from the specified xml element.
		/// </summary>
		/// <param name="element">The xml element.</param>
		internal LicensedFunctionMetadata(XmlElement element) {
			this.Id = element.GetAttribute(XmlId);
			if (element.HasAttribute(XmlDisplayName)) {
				this.DisplayName = element.GetAttribute(XmlDisplayName);
			}
		}

		/// <summary>
		/// The id.
		/// </summary>
		public string Id {
			get;
			set;
		}

		/// <summary>
		/// The display name.
		/// </summary>
		public string DisplayName {
			get;
			set;
		}

		internal void Write(XmlWriter xmlWriter) {

			xmlWriter.WriteStartElement(XmlLicensedFunction);
			xmlWriter.WriteAttributeString(XmlId, this.Id);

			// An empty or null display name is omitted, so reading it back gives null rather than
			// an empty string.
			if (!string.IsNullOrEmpty(this.DisplayName)) {
				xmlWriter.WriteAttributeString(XmlDisplayName, this.DisplayName);
			}

			xmlWriter.WriteEndElement();
		}
	}

	/// <summary>
	/// Metadata for a license.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	[System.Serializable()]
	internal class LicenseMetadata {

		internal const string XmlLicense = "License";
		internal const string XmlId = "Id";
		internal const string XmlDisplayName = "DisplayName";
		internal const string XmlAssemblyQualifiedName = "AssemblyQualifiedName";

		/// <summary>
		/// Gets the license metadata for a specific licensed function as a collection.
		/// </summary>

		public List<LicensedFunctionMetadata> LicensedFunctions { get; } = new List<LicensedFunctionMetadata>();

		/// <summary>
		/// Creates a new instance of the <see cref="LicenseMetadata"/> class.
		/// </summary>
		public LicenseMetadata() {

		}

		/// <summary>
		/// Creates a new instance of the <see cref="LicenseMetadata"/> class from the specified xml element.
		/// </summary>
		/// <param name="element">The xml element.</param>
		internal LicenseMetadata(XmlElement element) {
			this.Id = element.GetAttribute(XmlId);
			this.AssemblyQualifiedName = element.GetAttribute(XmlAssemblyQualifiedName);
			if (element.HasAttribute(XmlDisplayName)) {
				this.DisplayName = element.GetAttribute(XmlDisplayName);
			}
			// Only direct LicensedFunction children are read, in document order.
			foreach (XmlElement child in PackageMetadata.SelectChildren(element, "LicensedFunction")) {
				this.LicensedFunctions.Add(new LicensedFunctionMetadata(child));
			}

		}

		internal LicenseMetadata(Type t) {
			// The type needs a public parameterless constructor. Its Id and Name properties are
			// read from this instance.
			object instance = t.Assembly.CreateInstance(t.FullName);

			// If a nested Functions type exists, its public static fields list the licensed
			// functions; otherwise the fields are taken from the type itself.
			Type cls = t.GetNestedType("Functions");
			if (cls == null) {
				cls = t;
			}
			this.AssemblyQualifiedName = StripAssemblyVersion(t.AssemblyQualifiedName);

			PropertyInfo p = t.GetProperty(XmlId);
			this.Id = (string)p.GetValue(instance, null);
			p = t.GetProperty("Name");
			this.DisplayName = (string)p.GetValue(instance, null);

			foreach (FieldInfo sub in cls.GetFields(BindingFlags.Static | BindingFlags.Public)) {
				var val = sub.GetValue(instance);
				// Only fields whose runtime type is LicensedFunction from an assembly with the
				// same identity as this one, ignoring the version, are listed. Other public static
				// fields are skipped.
				if (IsLicensedFunctionType(val.GetType())) {
					var id = (string)val.GetType().GetProperty(XmlId).GetValue(val, null);
					var name = (string)val.GetType().GetProperty("Name").GetValue(val, null);
					var functionLicense = new LicensedFunctionMetadata(id, name);
					this.LicensedFunctions.Add(functionLicense);
				}
			}
		}

		private static bool IsLicensedFunctionType(Type t) {
			return t.FullName == "Elteno.Dxp.Framework.License.LicensedFunction"
				&& string.Equals(StripAssemblyVersion(t.Assembly.GetName().ToString()), StripAssemblyVersion(Assembly.GetExecutingAssembly().GetName().ToString()), StringComparison.Ordinal);
		}

		private static string StripAssemblyVersion(string qualifiedName) {
			// The greedy groups keep the text before the version part and the last two
			// comma-separated parts, dropping the part in between.
			string p = @"(.*, .*), .*(, .*, .*)";
			Match m = Regex.Match(qualifiedName, p);
			return m.Groups[1].Value + m.Groups[2].Value;
		}

		/// <summary>
		/// The assembly qualified name.
		/// </summary>
		public string AssemblyQualifiedName {
			get;
			set;
		}

		/// <summary>
		/// The id.
		/// </summary>
		public string Id {
			get;
			set;
		}

		/// <summary>
		/// The display name.
		/// </summary>
		public string DisplayName {
			get;
			set;
		}

		/// <summary>
		/// Attributes are written in the order Id, DisplayName, then AssemblyQualifiedName,
		/// followed by one child element per licensed function.
		/// </summary>
		internal void Write(XmlWriter xmlWriter) {

			xmlWriter.WriteStartElement(XmlLicense);
			xmlWriter.WriteAttributeString(XmlId, this.Id);

			if (!string.IsNullOrEmpty(this.DisplayName)) {
				xmlWriter.WriteAttributeString(XmlDisplayName, this.DisplayName);
			}
			xmlWriter.WriteAttributeString(XmlAssemblyQualifiedName, this.AssemblyQualifiedName);

			foreach (LicensedFunctionMetadata licensedFunction in this.LicensedFunctions) {
				licensedFunction.Write(xmlWriter);
			}

			xmlWriter.WriteEndElement();
		}
	}
}
