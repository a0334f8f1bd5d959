using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// DataFunctionDefinitionFileReader class
	/// </summary>
	[DoNotUseOutsideAssembly]
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	internal sealed class DataFunctionDefinitionFileReader : IDocumentFileReader
	{
		/// <summary>
		/// Shared static array; callers receive this same instance, so changing its contents would
		/// affect every caller.
		/// </summary>
		private static readonly SupportedFileExtension[] supported = new SupportedFileExtension[] { new SupportedFileExtension(Resources.FileTypeDescription_ScriptDefinitionFile, new string[] { "sfd" }) };

		#region IDocumentFileReader Members

		/// <summary>
		/// Not supported.
		/// </summary>
		/// <param name="fileHandle"></param>
		public IDocumentFile Open(IFileHandle fileHandle)
		{
			// This reader only recognises and licenses the file type; opening through it always
			// throws.
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Gets how well the file matches the data function definition file format.
		/// </summary>
		/// <param name="fileHandle"></param>
		/// <returns>90 if the file name ends with ".sfd", otherwise 0.</returns>
		public int GetFileFormatMatch(IFileHandle fileHandle)
		{
			// Matching is by extension only, ignoring case, so "Model.SFD" scores 90 and the file
			// contents are never inspected.
			if (fileHandle.FileName.EndsWith(".sfd", System.StringComparison.OrdinalIgnoreCase))
			{
				return 90;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Returns an array containing the supported file extension for Elteno data function definition files.
		/// </summary>
		/// <returns>Array with the "sfd" extension.</returns>
		public SupportedFileExtension[] SupportedFileExtensions()
		{
			return supported;
		}

		/// <summary>
		/// Document type.
		/// </summary>
		public DocumentTypes DocumentType
		{
			get { return DocumentTypes.Other; }
		}

		/// <summary>
		/// Gets the licensed state.
		/// </summary>
		/// <param name="licenseManager"></param>
		/// <returns>
		/// True if ExecuteDataFunctions licensed.
		/// </returns>
		public bool IsLicensed(LicenseManager licenseManager)
		{
			// Without the ExecuteDataFunctions feature the reader reports itself as unlicensed.
			return licenseManager.IsEnabled(LicensedFeatures.ExecuteDataFunctions);
		}

		/// <summary>
		/// Check wether or not this Document File Reader should be available in WebClient.
		/// </summary>
		/// <returns>False</returns>
		public bool IsAvailableInWebClient()
		{
			// Never offered in the web client.
			return false;
		}

		#endregion
	}
}
