using System;
using System.IO;
using System.Xml;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.DataFunctions
{
    internal sealed class PinnedFunctionDefinition
    {
        /// <summary>
        /// Identifier and display name are copied from the definition, so they always agree with
        /// it.
        /// </summary>
        private PinnedFunctionDefinition(DataFunctionDefinition functionDefinition, string libraryPath, DateTime modifiedDate)
        {
            FunctionDefinition = functionDefinition;
            LibraryIdentifier = functionDefinition.LibraryIdentifier;
            LibraryPath = libraryPath;
            DisplayName = functionDefinition.DisplayName;
            ModifiedDate = modifiedDate;
        }

        /// <summary>
        /// FunctionDefinition stays null here, which is what IsStandIn tests.
        /// </summary>
        private PinnedFunctionDefinition(Guid libraryId, string libraryPath, string displayName, DateTime modifiedDate)
        {
            LibraryIdentifier = libraryId;
            LibraryPath = libraryPath;
            DisplayName = displayName;
            ModifiedDate = modifiedDate;
        }

        public Guid LibraryIdentifier { get; }

        public string LibraryPath { get; }

        public DateTime ModifiedDate { get; }

        public string DisplayName { get; }

        public DataFunctionDefinition FunctionDefinition { get; }

        public bool IsStandIn
        {
            get
            {
                return FunctionDefinition == null;
            }
        }

        public PinnedFunctionDefinition WithAdditionalApprovalForCurrentUser()
        {
            Robustness.Validate(FunctionDefinition != null, "Expected a function definition");
            return new PinnedFunctionDefinition(FunctionDefinition.CreateWithAdditionalApprovalForCurrentUser(), LibraryPath, ModifiedDate);
        }

        public PinnedFunctionDefinition WithRevokedApprovalForCurrentUser()
        {
            Robustness.Validate(FunctionDefinition != null, "Expected a function definition");
            return new PinnedFunctionDefinition(FunctionDefinition.CreateWithRevokedApprovalForCurrentUser(), LibraryPath, ModifiedDate);
        }

        public static PinnedFunctionDefinition Create(DataFunctionDefinition functionDefinition, string libraryPath, DateTime modifiedDate)
        {
            return new PinnedFunctionDefinition(functionDefinition, libraryPath, modifiedDate);
        }

        public static PinnedFunctionDefinition CreateStandIn(Guid libraryId, string libraryPath, string displayName, DateTime modifiedDate)
        {
            return new PinnedFunctionDefinition(libraryId, libraryPath, displayName, modifiedDate);
        }

        /// <summary>
        /// Format version written into the metadata entry. TryRead accepts only an exact match, so
        /// data written with any other value reads as false.
        /// </summary>
        private static int CurrentVersion
        {
            get
            {
                return 1;
            }
        }

        public static bool TryRead(ZipReader reader, out PinnedFunctionDefinition functionDefinition)
        {
            // The order of these is important.  Before version 10, DALDATRO dfds had to be serialized *after* everything else
            // from here.  From version 10, they *must* be serialized *before*.
            DateTime modifiedDate;
            string libraryPath;
            using (Stream stream = reader.Stream4Entry("metadata"))
            {
                // A missing entry is not an error: the method returns false with a null result, as
                // it does for a version mismatch and a missing "dfd" entry.
                if (stream == null)
                {
                    functionDefinition = null;
                    return false;
                }
                XmlElement metadataRoot = SafeXmlHelper.LoadXmlDocument(stream).SelectRequiredElement("Metadata");
                if (XmlConvert.ToInt32(metadataRoot.ReadElementString("Version", string.Empty)) != CurrentVersion)
                {
                    functionDefinition = null;
                    return false;
                }
                // The date is stored as DateTime ticks, so for example 0 reads back as
                // DateTime.MinValue; the Kind is not stored and comes back as Unspecified.
                modifiedDate = new DateTime(XmlConvert.ToInt64(metadataRoot.ReadElementString("ModifiedDate", string.Empty)));
                libraryPath = metadataRoot.ReadElementString("LibraryPath", string.Empty);
            }
            using (Stream stream = reader.Stream4Entry("dfd"))
            {
                if (stream == null)
                {
                    functionDefinition = null;
                    return false;
                }
                // The definition is read from the "dfd" entry with a new LibraryEntryRedirector on
                // each call.
                var fd = new DataFunctionDefinition(stream, new LibraryEntryRedirector());
                functionDefinition = new PinnedFunctionDefinition(fd, libraryPath, modifiedDate);
                return true;
            }
        }

        public void Write(ZipWriter writer)
        {
            // See comment in TryRead for why this has to be ordered this way.
            using (Stream stream = writer.Stream4Entry("metadata"))
            {
                // Indenting only affects layout; TryRead reads the elements by name.
                var xmlSettings = new XmlWriterSettings();
                xmlSettings.Indent = true;
                using(var xmlWriter = XmlWriter.Create(stream, xmlSettings))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement("Metadata");
                    xmlWriter.WriteElementString("Version", XmlConvert.ToString(CurrentVersion));
                    // Ticks, written as a 64-bit integer, keep the full DateTime precision that
                    // TryRead restores.
                    xmlWriter.WriteElementString("ModifiedDate", XmlConvert.ToString(ModifiedDate.Ticks));
                    xmlWriter.WriteElementString("LibraryPath", XmlStringConvert.Encode(LibraryPath));
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                }
            }
            using (Stream stream = writer.Stream4Entry("dfd"))
            {
                FunctionDefinition.Save(stream);
            }
        }
    }
}
