/*
 * Reads and writes portfolios. Loading tries XML first, accepting a root element of Lists,
 * Portfolio or List, and falls back to reading one element name per text line when the XML attempt
 * reports a corrupt or unreadable file. Saving writes the portfolio as indented XML, and export
 * writes every name as UTF-8 lines. I/O failures of the kinds listed in IsUnavailableException are
 * wrapped as unreadable or unwriteable list-file exceptions, and each write calls WriteSucceeded
 * only after its stream has been closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using log4net;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Application.Portfolio.Serialization
{
	/// <summary>
	/// Serializes PortfolioList to a file that maps to a ListFolder
	/// </summary>
	internal class PortfolioSerializer
	{
		private readonly XmlReaderSettings documentReaderSettings;
		private readonly XmlWriterSettings documentWriterSettings;

		internal PortfolioSerializer()
		{
			// Comments, processing instructions and whitespace are skipped so ReadXml sees only
			// elements and text. With XmlResolver set to null, DTDs are still parsed but no
			// external resources are fetched, and CloseInput makes disposing the reader close the
			// file stream.
			documentReaderSettings = new XmlReaderSettings
				{
					ConformanceLevel = ConformanceLevel.Document,
					IgnoreComments = true,
					IgnoreProcessingInstructions = true,
					IgnoreWhitespace = true,
					DtdProcessing = DtdProcessing.Parse,
					XmlResolver = null,
					CloseInput = true
				};

			// Output has no XML declaration, uses four-space indentation and entitizes newline
			// characters; CloseOutput lets the writer close the stream as well.
			documentWriterSettings = new XmlWriterSettings
				{
					ConformanceLevel = ConformanceLevel.Document,
					OmitXmlDeclaration = true,
					NewLineHandling = NewLineHandling.Entitize,
					Indent = true,
					IndentChars = "    ",
					NewLineOnAttributes = false,
					CloseOutput = true
				};
		}

		public static string PortfolioElementsClipboardType
		{
			get { return "Elteno.Portfolio.Elements.Formats.Xml"; }
		}

		public static string PortfolioListsClipboardType
		{
			get { return "Elteno.Portfolio.Lists.Formats.Xml"; }
		}

		/// <remarks>
		/// Ensures that all lists are actually of the type PortfolioList, which is referenced below.
		/// </remarks>
		public static PortfolioList ConvertAllPortfolioListsToTruePortfolioLists(PortfolioList portfolioList)
		{
			PortfolioList portfolioListCopy;

			// A subtype instance is replaced by a new PortfolioList built from its annotations,
			// elements, lists and name, while a plain PortfolioList is reused and changed in
			// place.
			if (portfolioList.GetType() != typeof (PortfolioList))
			{
				portfolioListCopy = new PortfolioList
					{
						Annotations = portfolioList.Annotations,
						Elements = portfolioList.Elements,
						Lists = portfolioList.Lists,
						Name = portfolioList.Name
					};
			}
			else
			{
				portfolioListCopy = portfolioList;
			}

			// The children are snapshotted before Clear because the loop refills Lists with
			// converted copies, recursing depth first; a tree with no subtype nodes comes back as
			// the same objects.
			List<PortfolioList> nestedLists = new List<PortfolioList>(portfolioListCopy.Lists);
			portfolioListCopy.Lists.Clear();

			foreach (PortfolioList nestedList in nestedLists)
			{
				PortfolioList nestedListCopy = ConvertAllPortfolioListsToTruePortfolioLists(nestedList);
				portfolioListCopy.Lists.Add(nestedListCopy);
			}

			return portfolioListCopy;
		}

		public static void ExportList(IPortfolioNode portfolioNode, IFileWrapper file)
		{
			try
			{
				// Writes each name from GetNamesRecursively on its own line in UTF-8, and the
				// stream is closed before WriteSucceeded runs.
				using (Stream stream = file.OpenWrite())
				using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
				{
					foreach (string name in portfolioNode.GetNamesRecursively())
					{
						writer.WriteLine(name);
					}
				}

				file.WriteSucceeded();
			}
			catch (Exception exception)
			{
				// Only the failure types listed in IsUnavailableException become
				// UnwriteableListsFileException; any other exception is rethrown unchanged.
				if (IsUnavailableException(exception))
				{
					throw new UnwriteableListsFileException("Portfolio file is unwriteable.", exception);
				}
				throw;
			}
		}

		[SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
			Justification = "Intended behaviour: If loading as Xml failed we try to load as text" )]
		internal static PortfolioRoot GetPortfolioFromFile( IFileWrapper file )
		{
			// Only corrupt or unreadable outcomes of the XML attempt fall through to the text
			// reader, and any other exception escapes. A plain name list fails XML parsing as
			// corrupt and then loads as one element per line, while a file that could not be
			// opened is opened again by the text reader, so its open error comes from there.
			try
			{
				return GetPortfolioFromXml(file);
			}
			catch (CorruptListsFileException)
			{
			}
			catch (UnreadableListsFileException)
			{
			}

			return GetPortfolioFromText(file);
		}

		internal static PortfolioRoot GetPortfolioFromText(IFileWrapper file)
		{
			PortfolioRoot portfolio = null;

			// Reads with Encoding.Default unless a byte order mark names another encoding.
			using (
				StreamReader reader = new StreamReader(file.OpenRead(), Encoding.Default, true))
			{
				PortfolioRoot textPortfolio = new PortfolioRoot
					{
						Name = file.Description
					};
				// Each non-empty line is trimmed and stripped of control characters before it
				// becomes an element; the empty check runs before trimming, so a line of only
				// spaces is not skipped.
				while (!reader.EndOfStream)
				{
					string elementName = reader.ReadLine();
					if (!string.IsNullOrEmpty(elementName))
					{
						elementName = elementName.Trim();
						elementName = RemoveControlChars(elementName);

						// If we have more than 1000 chars, something must be wrong. It will anyway not fit in the UI.
						// There will still be misinterpretations, but most will be caught since this no longer is valid XML.
						if (elementName.Length > 1000)
						{
							throw new CorruptListsFileException("Encountered a line with more than 1000 characters").SetUserMessage(
								Localization.Format(Properties.Resources.CorruptPortfolioMessage, file.Description), true);
						}

						PortfolioElement element = new PortfolioElement
							{
								Name = elementName
							};
						textPortfolio.Elements.Add(element);
					}
				}

				// A file with no usable lines leaves portfolio null and is reported below as
				// corrupt, so an empty file never loads as an empty list.
				if (textPortfolio.Elements.Count > 0)
				{
					portfolio = textPortfolio;
				}
			}
			if (portfolio == null)
				throw new CorruptListsFileException("Could not read the list file").SetUserMessage(
					Localization.Format(Properties.Resources.CorruptPortfolioMessage, file.Description), true);

			return portfolio;
		}

		[SuppressMessage( "Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", 
			Justification = "Multiple files are opened and disposed in different scopes" )]
		internal static PortfolioRoot GetPortfolioFromXml( IFileWrapper file )
		{
			PortfolioSerializer serializer = new PortfolioSerializer();
			return serializer.Load( file );
		}

		/// <summary>
		/// Groups the exception types treated as access or path problems rather than bad content. A
		/// plain IOException is not in the list, so it is rethrown without wrapping.
		/// </summary>
		internal static bool IsUnavailableException( Exception exception )
		{
			return
				exception is UnauthorizedAccessException ||
				exception is ArgumentException ||
				exception is ArgumentNullException ||
				exception is PathTooLongException ||
				exception is DirectoryNotFoundException ||
				exception is FileNotFoundException ||
				exception is NotSupportedException ||
				exception is SecurityException ||
				exception is NotImplementedException;
		}

		internal static string RemoveControlChars(string s)
		{
			StringBuilder sb = new StringBuilder(s);
			// Walks backwards so that each Remove leaves the indexes of earlier characters
			// unchanged; for "a\tb" the tab at index 1 is removed, giving "ab".
			for (int i = s.Length - 1; i >=0; i--)
			{
				if (Char.IsControl(s[i]))
					sb.Remove(i, 1);
			}
			return sb.ToString();
		}

		internal PortfolioRoot Load( IFileWrapper file )
		{
			PortfolioRoot portfolio = new PortfolioRoot();

			try
			{
				using (Timing.BeginBlock("Portfolio.Load"))
				using (Stream stream = file.OpenRead())
				{
					XmlReader reader = SafeXmlHelper.CreateReader(stream, documentReaderSettings);
					try
					{
						reader.MoveToContent();

						// The root element decides the shape: Lists and Portfolio are read
						// straight into the root, while a lone List is read and added as the
						// root's only list.
						switch (reader.Name)
						{
							case "Lists":
								portfolio.ReadXml(reader);
								break;
							case "Portfolio":
								portfolio.ReadXml(reader);
								break;
							case "List":
								PortfolioList list = new PortfolioList();
								list.ReadXml(reader);
								portfolio.Lists.Add(list);
								break;
							default:
								throw new UnreadableListsFileException(
									Localization.FormatInvariant(
										"Unable to read list file (unknown top node type: {0}).", reader.Name ) );
						}
					}
					catch (XmlException exception)
					{
						// XML and argument errors raised while parsing become
						// CorruptListsFileException, which GetPortfolioFromFile treats as a cue to
						// retry as text.
						throw new CorruptListsFileException("Unable to read lists.", exception);
					}
					catch (ArgumentException exception)
					{
						throw new CorruptListsFileException("Unable to read lists.", exception);
					}
				}
			}
			catch (Exception exception)
			{
				// Classes failures from outside the parsing block, such as opening the file; the
				// corrupt and unknown-root exceptions thrown above are not in the list and pass
				// through unchanged.
				if (IsUnavailableException(exception))
				{
					throw new UnreadableListsFileException("Lists file is unreadable.", exception);
				}
				throw;
			}

			return portfolio;
		}

		internal void Save(PortfolioRoot portfolio, IFileWrapper file)
		{
			try
			{
				using (Timing.BeginBlock("Portfolio.Save"))
				{
					using (Stream stream = file.OpenWrite())
					{
						// The writer is flushed rather than disposed, and the using block then
						// closes the stream. WriteStartDocument adds no declaration here because
						// OmitXmlDeclaration is set.
						XmlWriter writer = XmlWriter.Create(stream, documentWriterSettings);

						writer.WriteStartDocument();
						portfolio.WriteXml(writer);
						writer.WriteEndDocument();
						writer.Flush();
					}
				}
				// This is reached only after the stream has closed without error. For
				// StringDataFileWrapper, the Flush above is what captures the written bytes.
				file.WriteSucceeded();
			}
			catch (Exception exception)
			{
				if (IsUnavailableException(exception))
				{
					throw new UnwriteableListsFileException("Could not save Portfolio file.", exception).SetUserMessage(
						Localization.Format(Properties.Resources.UnwriteablePortfolioMessage, file.Description), true);
				}
				throw;
			}
		}
	}
}
