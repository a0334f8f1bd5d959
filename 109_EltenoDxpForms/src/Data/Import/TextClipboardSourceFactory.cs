/*
 * Turns whatever is on the clipboard into an import data source for a requested clipboard format.
 * GetDataFromClipboard reads the clipboard data object and picks one branch by format. The
 * "Elteno.DataFormat.Text" format becomes an STDF source over a UTF-8 stream. "XML Spreadsheet"
 * and "Biff8" become Excel sources, and CSV becomes a text source whose separator follows the
 * current culture. Plain or Unicode text is first tried as a file path or link through
 * TryCreateFromString, then read as STDF or delimited text. Each source built here is marked as
 * clipboard data; SupportsClipboardDataFormat and CanGetDataFromClipboard let callers check a
 * format first.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Forms.Data.Import
{
    /// <summary>
    /// Helper class for getting text based data sources (i.e. coming from the clipboard).
    /// Currently supports STDF format and delimiter separated data, such as
    /// comma separated or tab separated.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal static class TextClipboardSourceFactory
    {
        /// <summary>
        /// Returns whether a certain data format is supported by this class.
        /// Normally these are string on the format "Elteno.DataFormat.Text",
        /// Clipboard.DataFormats.UnicodeText or Clipboard.DataFormats.CommaSeparatedValue.
        /// </summary>
        /// <param name="dataFormat">The data format.</param>
        /// <returns></returns>
        public static bool SupportsClipboardDataFormat(string dataFormat)
        {
            // A null or empty format throws here; after that the match is exact and case-sensitive
            // against six accepted format names.
            Robustness.ValidateArgumentNotNullOrEmptyString("dataFormat", dataFormat);
            return dataFormat == "Elteno.DataFormat.Text"
                || dataFormat == DataFormats.CommaSeparatedValue
				|| dataFormat == DataFormats.UnicodeText
				|| dataFormat == DataFormats.Text
				|| dataFormat == "Biff8"
				|| dataFormat == "XML Spreadsheet";
        }

        /// <summary>
        /// Returns a text based source from the clipboard. If the format cannot be handled or there
        /// is no data available, returns null.
        /// Supports formats covered in <see cref="SupportsClipboardDataFormat"/> only.
        /// </summary>
        /// <param name="dataFormat">The data format.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>A text based source provider.</returns>
        public static object GetDataFromClipboard(string dataFormat, IServiceProvider serviceProvider)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("dataFormat", dataFormat);

            IDataObject dataObject;
            // If no clipboard data object can be obtained, the method returns null rather than
            // throwing.
            if (!ClipboardHelper.TryGetDataObject(out dataObject))
            {
                return null;
            }
			// Each branch needs both the requested format and its presence on the clipboard, so a
			// supported but absent format falls through every branch to the final null.
			if (dataFormat == "Elteno.DataFormat.Text"
				&& dataObject.GetDataPresent("Elteno.DataFormat.Text"))
			{
				HybridStream stream = new HybridStream("htc");
				string text = (string)dataObject.GetData("Elteno.DataFormat.Text");
				StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);
				writer.Write(text);
				// The writer is flushed and left undisposed; disposing it would also close the
				// stream that the STDF source reads.
				writer.Flush();
				// Writing leaves the position at the end, so the stream is rewound for the source
				// to read from the first byte.
				stream.Seek(0, SeekOrigin.Begin);
				StdfFileDataSource importSource = new StdfFileDataSource(stream);
                importSource.IsDataFromClipboard = true;
				return importSource;
			}
			else if ((dataFormat == "XML Spreadsheet" && dataObject.GetDataPresent("XML Spreadsheet"))
				|| (dataFormat == "Biff8" && dataObject.GetDataPresent("Biff8")))
			{
				MemoryStream stream = (MemoryStream)dataObject.GetData(dataFormat);
                // A null clipboard payload becomes an ImportException carrying a user-facing
                // message instead of reaching the Excel source.
                if (stream == null)
                {
                    throw new ImportException("Unable to read Excel data from clipboard.")
                        .SetUserMessage(Resources.Clipboard_UnableToPerformPaste, true);
                }
				Excel2FileDataSource importSource = new Excel2FileDataSource(stream);
                importSource.IsDataFromClipboard = true;
				return importSource;
			}
            else if (dataFormat == DataFormats.CommaSeparatedValue
                && dataObject.GetDataPresent(DataFormats.CommaSeparatedValue))
            {
                MemoryStream stream = (MemoryStream)dataObject.GetData(DataFormats.CommaSeparatedValue);
                TextDataReader reader = new TextDataReader(stream, true);

                // Comma separated data never defaults to tab separated data.
                // We should use the system culture settings instead.
                TextDataReaderSettings readerSettings = reader.Settings;

                // Only if the reader's detected separator differs ordinally from the culture's
                // list separator is it overridden. For example, a detected tab with a "," list
                // separator becomes ",", and the heuristics are re-run over the stream with
                // ResetLevel.ClearAll.
                if (String.Compare(readerSettings.Separator, System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator, StringComparison.Ordinal) != 0)
                {
                    // ReadOnly is cleared before Separator is assigned, and the changed settings
                    // are applied back through SetSettings.
                    readerSettings.ReadOnly = false;
                    readerSettings.Separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
                    reader.SetSettings(readerSettings);

                    reader.ReiterateHeuristics(stream, ResetLevel.ClearAll, true, false);
                }
                TextFileDataSource importSource = new TextFileDataSource(stream, reader);
                importSource.IsDataFromClipboard = true;
                return importSource;
            }
            else if ((dataFormat == DataFormats.UnicodeText
                && dataObject.GetDataPresent(DataFormats.UnicodeText))
                || (dataFormat == DataFormats.Text
                && dataObject.GetDataPresent(DataFormats.Text)))
            {
                string text = ((string)dataObject.GetData(dataFormat));
                // Records whether the text came as UnicodeText; this later decides both whether
                // STDF is allowed and which encoding writes the stream.
                bool isUnicode = dataFormat == DataFormats.UnicodeText;
                object dataSource;
                // A file path or a link found in the text is returned before the text is treated
                // as table data.
                if (TryCreateFromString(text, serviceProvider, out dataSource))
                {
                    return dataSource;
                }
                // The STDF header is checked as a case-sensitive prefix under the invariant
                // culture. STDF text is only accepted from the Unicode format and otherwise throws
                // with a user message.
                if (text.StartsWith(@"\! filetype=Elteno.DataFormat.Text; version=", false, Localization.InvariantCulture))
                {
                    if (!isUnicode)
                    {
                        throw new ImportException("Cannot paste STDF data from a non-unicode source.")
                            .SetUserMessage(Resources.Clipboard_STDFfromNonUnicodeSource, true);
                    }
                    HybridStream stream = new HybridStream("htc");
                    StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);
                    writer.Write(text);
                    writer.Flush();
                    stream.Seek(0, SeekOrigin.Begin);
                    StdfFileDataSource importSource = new StdfFileDataSource(stream);
                    importSource.IsDataFromClipboard = true;
                    return importSource;
                }
                else
                {
                    HybridStream stream = new HybridStream("htc");
                    // The bytes are written in UTF-16 for UnicodeText, or in the ANSI code page of
                    // the current UI culture for Text.
                    StreamWriter writer = isUnicode ? new StreamWriter(stream, Encoding.Unicode) : new StreamWriter(stream, Encoding.GetEncoding(System.Globalization.CultureInfo.CurrentUICulture.TextInfo.ANSICodePage));
                    writer.Write(text);
                    writer.Flush();
                    stream.Seek(0, SeekOrigin.Begin);
                    TextDataReader reader = new TextDataReader(stream, true);
                    TextFileDataSource importSource = new TextFileDataSource(stream, reader);
                    importSource.IsDataFromClipboard = true;
                    return importSource;
                }
            }
            // Reached when the format is unsupported or not present on the clipboard.
            return null;
        }

        /// <summary>
        /// Determines whether the clipboard contain anything for a given data format.
        /// </summary>
        /// <param name="dataFormat">The data format to check (non-null).</param>
        /// <returns><code>true</code> if the clipboard contains contents of the specified format, <code>false</code> otherwise.</returns>
        public static bool CanGetDataFromClipboard(string dataFormat)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("dataFormat", dataFormat);

            IDataObject dataObject;
            if (!ClipboardHelper.TryGetDataObject(out dataObject))
            {
                return false;
            }

            // Unsupported formats give false even if the clipboard holds data under that name.
            return SupportsClipboardDataFormat(dataFormat)
                && dataObject.GetDataPresent(dataFormat);
        }

        private static bool TryCreateFromString(string str, IServiceProvider serviceProvider, out object dataSource)
        {
            // Null, empty or text longer than 4096 characters is never a path or link. A
            // 5000-character pasted table, for example, returns false at once and is then parsed
            // as data.
            if (String.IsNullOrEmpty(str) || str.Length > 4096)
            {
                dataSource = null;
                return false;
            }

            try
            {
                // Existence is tested on the raw text, while the trimmed name is passed to Open. A
                // missing persistence manager or a null document falls through to the link checks.
                if (File.Exists(str))
                {
                    var filename = str.Trim();
                    var persistenceManager = serviceProvider.GetService<UserLevelPersistenceManager>();
                    if (persistenceManager != null)
                    {
                        var document = persistenceManager.Open(filename);
                        if ((document != null))
                        {
                            dataSource = document;
                            return true;
                        }
                    }
                }
            }
            catch(IOException)
            {
                // An IOException ends the attempt with false and skips link parsing; other
                // exception types propagate to the caller.
                dataSource = null;
                return false;
            }

            ConnectivityService connectivityService = serviceProvider.GetService<ConnectivityService>();
            // Links are only considered when a ConnectivityService is registered and reports being
            // online.
            if (connectivityService == null || !connectivityService.IsOnline)
            {
                dataSource = null;
                return false;
            }

            MelbeNoLink link = new MelbeNoLink(str);
            if (!link.IsValid)
            {
                dataSource = null;
                return false;
            }
            // An information link resolves by its id when it has one, otherwise by library path. A
            // link with neither, or a path with no library manager, ends in the final false.
            if (link.Type == MelbeNoLink.LinkType.InformationLink)
            {
                if (link.HasId)
                {
                    dataSource = new InformationLinkDataSource((Guid)link.Id);
                    return true;
                }
                var libraryManager = serviceProvider.GetService<InternalLibraryManager>();
                if (link.HasPath && libraryManager != null)
                {
                    try
                    {
                        // The path is looked up as an information-link library item, and a
                        // LibraryException from that lookup yields false.
                        Guid id = libraryManager.PathToId(link.Path, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.InformationLink));
                        dataSource = new InformationLinkDataSource(id);
                        return true;
                    }
                    catch (LibraryException)
                    {
                        dataSource = null;
                        return false;
                    }
                }
            }
            else if ((link.Type == MelbeNoLink.LinkType.FileLink)
                || (link.Type == MelbeNoLink.LinkType.WebFileLink))
            {
                // File and web file links are returned as the link object itself, not wrapped in
                // another data source.
                dataSource = link;
                return true;
            }
            dataSource = null;
            return false;
        }

    }
}
