using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;

using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Application.Export.Excel {
	/// <summary>
	/// Extends ExcelExport with a few additional functions which are mainly used to assist in debugging.
	/// </summary>
	internal static class ExcelDebug {

		/// <summary>
		/// Unzips an Excel file to a folder with the same name as the file,
		/// pretty-prints the XML files within and returns the path to that folder.
		/// </summary>
		/// <param name="filePath">Path to the Excel file to be exported to OpenXml file structure.</param>
		/// <returns>Path to the root OpenXml file structure</returns>
		public static string Unzip (string filePath) {
			// Rewrites the file in place with indentation; files that fail to parse are left as
			// they were.
			void PrettyPrint (string xmlFilePath) {
				XmlDocument document;
				try {
					document = SafeXmlHelper.LoadXmlDocument(xmlFilePath);
				} catch (XmlException) {
					// Ignore XML files that are not valid XML.
					return;
				}

				// FileMode.Open does not truncate, so if the indented output were shorter than the
				// file, old bytes would remain at the end.
				using (FileStream stream = File.Open(xmlFilePath, FileMode.Open, FileAccess.Write, FileShare.None))
				using (var writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8)) {
					writer.Formatting = Formatting.Indented;
					document.WriteContentTo(writer);
				}
			}

			try {
				// Output goes next to the file, so book.xlsx unpacks into a sibling folder named
				// book.
				string outputFolderPath = Path.Combine(Robustness.ValidateNotNull(Path.GetDirectoryName(filePath)), Path.GetFileNameWithoutExtension(filePath));
				if (Directory.Exists(outputFolderPath)) {
					// Always update.
					Directory.Delete(outputFolderPath, true);
				}

				// Unzip XLSX into a folder which can also be easily inspected in Visual Studio Code / Notepad++.
				ZipFile.ExtractToDirectory(filePath, outputFolderPath);

				// Pretty-print all XML files.
				foreach (string xmlFilePath in Directory.GetFiles(outputFolderPath, "*.xml", SearchOption.AllDirectories).Concat(Directory.GetFiles(outputFolderPath, "*.rels", SearchOption.AllDirectories))) {
					PrettyPrint(xmlFilePath);
				}

				return outputFolderPath;
			} catch (IOException) {
				// Ignore.
			}

			// Null means an I/O failure while deleting, extracting or rewriting; callers must
			// handle it.
			return null;
		}
	}
}
