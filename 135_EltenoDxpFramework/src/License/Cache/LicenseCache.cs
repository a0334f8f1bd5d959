using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using log4net;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.License.Cache
{
	[Serializable]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlTypeAttribute(AnonymousType = true)]
	[XmlRootAttribute(Namespace = "http://www.elteno.com/schemas/LicenseCache1.0.xsd", IsNullable = false)]
	[EltenoInternal]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class LicenseCache
	{
		#region Fields

		private License[] licenseField;

		private string schemaVersionField;

		private string signatureField;

		private string usernameField;

		private string serverField;

		private static Version latestVersion = new Version(latestStringVersion);
		private const string latestStringVersion = "1.0";
		[DoNotUseOutsideAssembly]
		internal static readonly string SchemaAssemblyPath = typeof(LicenseCache).FullName + ".xsd";

		private static readonly ILog log = LogManager.GetLogger(typeof(LicenseCache));
		#endregion
		#region Properties

		[XmlElementAttribute("License")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public License[] License
		{
			get
			{
				return this.licenseField;
			}
			set
			{
				this.licenseField = value;
			}
		}

		[XmlAttributeAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string SchemaVersion
		{
			get
			{
				return this.schemaVersionField;
			}
			set
			{
				this.schemaVersionField = value;
			}
		}

		[XmlAttributeAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string Signature
		{
			get
			{
				return this.signatureField;
			}
			set
			{
				this.signatureField = value;
			}
		}

		[XmlAttributeAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string Username
		{
			get
			{
				return this.usernameField;
			}
			set
			{
				this.usernameField = value;
			}
		}

		[XmlAttributeAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string Server
		{
			get
			{
				return this.serverField;
			}
			set
			{
				this.serverField = value;
			}
		}

		#endregion

		internal LicenseCache()
		{
		}

		/// <summary>
		/// Gets a <c>Version</c> representing the latest Xml schema version.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static Version LatestVersion => latestVersion;

		internal static LicenseCache Read(TextReader configReader)
		{
			Robustness.ValidateArgumentNotNull("configReader", configReader);
			try
			{
				return XmlHelper.ValidateAndDeserialize<LicenseCache>(configReader, SchemaAssemblyPath);
			}
			catch (XmlSchemaException ex)
			{
				throw new ArgumentException(Localization.Format("The LicenseCache file is not valid against the LicenseCache Xml schema."), ex);
			}
			catch (FileNotFoundException ex)
			{
				throw new ArgumentException(Localization.Format("The LicenseCache file is not valid against the LicenseCache Xml schema."), ex);
			}
		}

		internal static LicenseCache Read(string fileName)
		{
			Robustness.ValidateArgumentNotNull("fileName", fileName);
			LicenseCache cache = null;
			DoMutexOperation(() =>
			{
				using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					cache = LicenseCache.Read(stream);
				}
			});
			return cache;
		}

		[DoNotUseOutsideAssembly]
		internal bool HasValidSignature()
		{
			return Cryptography.VerifySignature(GenerateDataToSign(), Signature, Cryptography.ApplicationType.SingleUser);
		}

		[DoNotUseOutsideAssembly]
		internal void Write(string fileName)
		{
			EnsureSchemaVersionSet();
			// Update the Signature property so it has the correct value in the XML file.
			Signature = GenerateLicenseSignature();

			DoMutexOperation(() =>
			{
				XmlHelper.Serialize(fileName, this);
			});
		}

		/// <summary>
		/// Creates a signature for the cache data in the current signature property. To be persisted to disk, the cache must
		/// be written with one of the Write methods.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void CreateSignature()
		{
			// Update the Signature property so it has the correct value in the XML file.
			Signature = GenerateLicenseSignature();
		}

		private static LicenseCache Read(Stream configStream)
		{
			Robustness.ValidateArgumentNotNull("configStream", configStream);
			try
			{
				return XmlHelper.ValidateAndDeserialize<LicenseCache>(configStream, SchemaAssemblyPath);
			}
			catch (XmlSchemaException ex)
			{
				throw new ArgumentException(Localization.Format("The LicenseCache file is not valid against the LicenseCache Xml schema."), ex);
			}
			catch (FileNotFoundException ex)
			{
				throw new ArgumentException(Localization.Format("The LicenseCache file is not valid against the LicenseCache Xml schema."), ex);
			}
		}

		private void Write (Stream stream)
		{
			EnsureSchemaVersionSet();
			// Update the Signature property so it has the correct value in the XML file.
			Signature = GenerateLicenseSignature();
			XmlHelper.Serialize(stream, this);
		}

		private void EnsureSchemaVersionSet()
		{
			if (string.IsNullOrEmpty(SchemaVersion))
			{
				SchemaVersion = latestStringVersion;
			}
		}

		private string GenerateLicenseSignature()
		{
			return Cryptography.GetSignature(GenerateDataToSign(), Cryptography.ApplicationType.SingleUser);
		}

		private string GenerateDataToSign()
		{
			string dataToSign = string.Empty;
			if (License != null)
			{
				foreach (var license in License)
				{
					dataToSign += license.Id;
					if (license.HiddenFunctions != null)
					{
						foreach (var function in license.HiddenFunctions)
						{
							dataToSign += function.Id;
						}
					}
				}
			}
			return dataToSign;
		}

		private static void DoMutexOperation(InternalIOUtilities.MutexOperationExecuter executor)
		{
			InternalIOUtilities.DoMutexOperation($"{nameof(Elteno)}.{nameof(Dxp)}.{nameof(Framework)}.{nameof(License)}.{nameof(Cache)}.{nameof(LicenseCache)}", executor);
		}
	}

	[Serializable]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	[XmlTypeAttribute(Namespace = "http://www.elteno.com/schemas/LicenseCache1.0.xsd")]
	[EltenoInternal]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class License
	{
		#region Fields

		private Function[] hiddenFunctionsField;
		private string idField;

		#endregion

		#region Properties

		[XmlArrayItemAttribute("HiddenFunction", IsNullable = false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Function[] HiddenFunctions
		{
			get
			{
				return this.hiddenFunctionsField;
			}
			set
			{
				this.hiddenFunctionsField = value;
			}
		}

		[XmlAttributeAttribute]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string Id
		{
			get
			{
				return this.idField;
			}
			set
			{
				this.idField = value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gets the key of the license.
		/// </summary>
		/// <returns>The license ID.</returns>
		public override string ToString()
		{
			return Id;
		}

		#endregion
	}
}
