/*
 * Holds the PDF export options for an automation task and turns them into export settings when the
 * task runs. The constructor seeds every field from a newly created PdfExportSettings2. ReadXml
 * and WriteXml persist the fields as elements in the task's namespace; the graphics-mode
 * dictionary is stored as two parallel lists, keys and values paired by index. GetSettings
 * rebuilds a PdfExportSettings2 from the fields, and UpdateState copies one back into them.
 * ExecuteCore validates the output path, forces the file name through the pdf extension helper,
 * and hands the settings to the loaded document's Export method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.Pdf;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using System.Drawing;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
    /// <summary>
    ///  Task for exporting the visuals of the current analysis to PDF.
    /// </summary>
    [EltenoInternal]
    [XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks")]
    public sealed class ExportPdf : TaskBase, IXmlSerializable
    {
        /// <summary>
        /// Fields here are persisted only through ReadXml and WriteXml below, and each one has a
        /// matching element.
        /// </summary>
        [NonSerialized]
        private string fileName;

        [NonSerialized]
        private ExportScope scope;

        [NonSerialized]
        private string pageFooter;

        [NonSerialized]
        private bool includeVisualizationTitles;

        [NonSerialized]
        private bool includeVisualizationDescriptions;

        [NonSerialized]
        private bool includeFilterSettings;

        [NonSerialized]
        private bool includePageTitles;

        [NonSerialized]
        private bool includeAnnotations;

        [NonSerialized]
        private bool includeNonVisibleContent;

        [NonSerialized]
        private bool includePageFooter;

        [NonSerialized]
        private PaperSize paperSize;

        [NonSerialized]
        private PageOrientation pageOrientation;

        /// <summary>
        /// Bookmark ids are written as repeated guid elements inside a Bookmarks container.
        /// </summary>
        [NonSerialized]
        private List<Guid> bookmarks;

        [NonSerialized]
        private bool includePageHeader;

        [NonSerialized]
        private decimal resolutionMultiplier;

        /// <summary>
        /// Parallel to graphicsModeValues: the key at index i pairs with the mode at the same
        /// index, so both lists must be filled and reordered together.
        /// </summary>
        [NonSerialized]
        private List<Guid> graphicsModeKeys;

        [NonSerialized]
        private List<GraphicsMode> graphicsModeValues;

        /// <summary>
        /// Header and footer may be null; a null section writes no XML and is left unchanged on
        /// read.
        /// </summary>
        [NonSerialized]
        private PdfHeaderFooter header;

        [NonSerialized]
        private PdfHeaderFooter footer;

        [NonSerialized]
        private Margins margins;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportPdf"/> class.
        /// </summary>
        public ExportPdf()
            : base(Resources.ExportToPDF, Resources.ExportTheAnalysisToPDF)
        {
            // Seeding from a fresh settings object means a task whose XML has none of the elements
            // exports with the same defaults as an untouched settings object.
            var settings = new PdfExportSettings2();
            this.scope = settings.ExportScope;
            this.includeFilterSettings = settings.IncludeFilterSettings;
            this.includeNonVisibleContent = settings.IncludeNonVisibleContent;
            this.includePageTitles = settings.IncludePageTitle;
            this.includeVisualizationDescriptions = settings.IncludeDescription;
            this.includeVisualizationTitles = settings.IncludeVisualizationTitle;
            this.includeAnnotations = settings.IncludeAnnotations;
            this.includePageFooter = settings.UseFooter;
            this.pageOrientation = settings.PageOrientation;
            this.paperSize = settings.PaperSize;
            this.resolutionMultiplier = settings.ResolutionMultiplier;
            this.fileName = settings.PdfFileName;
            this.includePageHeader = settings.UseHeader;
            // Copied into a new list so later edits to the task's bookmarks do not change the
            // settings object's list.
            this.bookmarks = new List<Guid>(settings.BookmarkSettings);
            this.header = settings.Header;
            this.footer = settings.Footer;
            this.margins = settings.Margins;

            // The plain footer text is derived from the footer's middle section, and stays empty
            // when the footer or its middle section is null.
            this.pageFooter = string.Empty;
            if (settings.Footer != null)
            {
                if (settings.Footer.Middle != null)
                {
                    this.pageFooter = settings.Footer.Middle.Text;
                }
            }

            // The dictionary is flattened into two lists in enumeration order, so entry n lands at
            // index n in both lists.
            this.graphicsModeKeys = new List<Guid>();
            this.graphicsModeValues = new List<GraphicsMode>();
            foreach (var kvp in settings.GraphicsModes)
            {
                this.graphicsModeKeys.Add(kvp.Key);
                this.graphicsModeValues.Add(kvp.Value);
            }
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Returning null is the standard IXmlSerializable answer when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Binds the "as" and "pdf" prefixes used in the element paths below to the shared
            // automation namespace and this task's namespace.
            var r = new TaskXmlReader(
                reader,
                new KeyValuePair<string, string>[]
                    {
                        new KeyValuePair<string, string>("as", "urn:tibco:elteno.dxp.automation"),
                        new KeyValuePair<string, string>("pdf", DefaultNamespace)
                    });
            // Each read passes the current field value as the fallback for that element.
            this.fileName = r.ReadStringValue("pdf:FileName", this.fileName);
            // Title lives in the shared automation namespace, matching the namespace WriteXml uses
            // for it.
            this.Title = r.ReadStringValue("as:Title", this.Title);
            this.scope = r.ReadEnum<ExportScope>("pdf:Scope", this.scope);
            this.includeVisualizationTitles = r.ReadBool("pdf:IncludeVisualizationTitles", this.includeVisualizationTitles);
            this.includeAnnotations = r.ReadBool("pdf:IncludeAnnotations", this.includeAnnotations);
            this.includeVisualizationDescriptions = r.ReadBool("pdf:IncludeVisualizationDescriptions", this.includeVisualizationDescriptions);
            this.includeFilterSettings = r.ReadBool("pdf:IncludeFilterSettings", this.includeFilterSettings);
            this.includePageTitles = r.ReadBool("pdf:IncludePageTitles", this.includePageTitles);
            this.includeNonVisibleContent = r.ReadBool("pdf:IncludeNonVisibleContent", this.includeNonVisibleContent);
            this.includePageFooter = r.ReadBool("pdf:IncludePageFooter", this.includePageFooter);
            this.pageFooter = r.ReadStringValue("pdf:PageFooter", this.pageFooter);
            this.paperSize = r.ReadEnum<PaperSize>("pdf:PaperSize", this.paperSize);
            this.pageOrientation = r.ReadEnum<PageOrientation>("pdf:PageOrientation", this.pageOrientation);
            // Bookmark ids are parsed with XmlConvert.ToGuid, the inverse of the
            // XmlConvert.ToString used when writing.
            this.bookmarks = r.ReadList("pdf:Bookmarks", XmlConvert.ToGuid, this.bookmarks);
            this.includePageHeader = r.ReadBool("pdf:IncludePageHeader", this.includePageHeader);
            this.resolutionMultiplier = r.ReadDecimal("pdf:ResolutionMultiplier", this.resolutionMultiplier);
            this.graphicsModeKeys = r.ReadList(
                "pdf:GraphicsModeKeys",
                XmlConvert.ToGuid,
                this.graphicsModeKeys);
            this.graphicsModeValues = r.ReadList(
                "pdf:GraphicsModeValues",
                s => (GraphicsMode)Enum.Parse(typeof(GraphicsMode), s),
                this.graphicsModeValues);
            // Header and footer are each rebuilt only when their container element is present.
            this.header = ReadPdfHeaderFooter("pdf:", "Header", r, this.header);
            this.footer = ReadPdfHeaderFooter("pdf:", "Footer", r, this.footer);

            // Each margin side falls back to its current value, so a definition holding only
            // MarginLeft changes just the left margin.
            this.margins = new Margins
                               {
                                   Left = r.ReadInt32("pdf:MarginLeft", this.margins.Left),
                                   Top = r.ReadInt32("pdf:MarginTop", this.margins.Top),
                                   Right = r.ReadInt32("pdf:MarginRight", this.margins.Right),
                                   Bottom = r.ReadInt32("pdf:MarginBottom", this.margins.Bottom)
                               };
        }

        /// <summary>
        /// Elements are written flat under the task element, and ReadXml finds them by name rather
        /// than by position.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("FileName", DefaultNamespace, XmlStringConvert.Encode(this.fileName));
            writer.WriteElementString("Title", "urn:tibco:elteno.dxp.automation", XmlStringConvert.Encode(this.Title));

            // Settings
            writer.WriteElementString("Scope", DefaultNamespace, this.scope.ToString());

            // General
            writer.WriteElementString(
                "IncludeVisualizationTitles",
                DefaultNamespace,
                XmlConvert.ToString(this.includeVisualizationTitles));
            writer.WriteElementString(
                "IncludeAnnotations",
                DefaultNamespace,
                XmlConvert.ToString(this.includeAnnotations));
            writer.WriteElementString(
                "IncludeVisualizationDescriptions",
                DefaultNamespace,
                XmlConvert.ToString(this.includeVisualizationDescriptions));
            writer.WriteElementString("IncludeFilterSettings", DefaultNamespace, XmlConvert.ToString(this.includeFilterSettings));
            writer.WriteElementString("IncludePageTitles", DefaultNamespace, XmlConvert.ToString(this.includePageTitles));
            writer.WriteElementString(
                "IncludeNonVisibleContent",
                DefaultNamespace,
                XmlConvert.ToString(this.includeNonVisibleContent));
            writer.WriteElementString("IncludePageFooter", DefaultNamespace, XmlConvert.ToString(this.includePageFooter));
            writer.WriteElementString("PageFooter", DefaultNamespace, XmlStringConvert.Encode(this.pageFooter));
            writer.WriteElementString("PaperSize", DefaultNamespace, this.paperSize.ToString());
            writer.WriteElementString("PageOrientation", DefaultNamespace, this.pageOrientation.ToString());

            // An empty bookmark list still writes an empty Bookmarks element.
            writer.WriteStartElement("Bookmarks", DefaultNamespace);
            foreach (Guid id in this.bookmarks)
            {
                writer.WriteElementString("guid", DefaultNamespace, XmlConvert.ToString(id));
            }

            writer.WriteEndElement();
            writer.WriteElementString("IncludePageHeader", DefaultNamespace, XmlConvert.ToString(this.includePageHeader));
            writer.WriteElementString("ResolutionMultiplier", DefaultNamespace, XmlConvert.ToString(this.resolutionMultiplier));
            writer.WriteElementString("MarginLeft", DefaultNamespace, XmlConvert.ToString(this.margins.Left));
            writer.WriteElementString("MarginTop", DefaultNamespace, XmlConvert.ToString(this.margins.Top));
            writer.WriteElementString("MarginRight", DefaultNamespace, XmlConvert.ToString(this.margins.Right));
            writer.WriteElementString("MarginBottom", DefaultNamespace, XmlConvert.ToString(this.margins.Bottom));

            // Keys and values are written in the same order so the pairing by index survives a
            // round trip.
            writer.WriteStartElement("GraphicsModeKeys", DefaultNamespace);
            foreach (Guid id in this.graphicsModeKeys)
            {
                writer.WriteElementString("guid", DefaultNamespace, XmlConvert.ToString(id));
            }

            writer.WriteEndElement();
            writer.WriteStartElement("GraphicsModeValues", DefaultNamespace);
            foreach (GraphicsMode mode in this.graphicsModeValues)
            {
                writer.WriteElementString("value", DefaultNamespace, mode.ToString());
            }

            writer.WriteEndElement();
            // Null sections are skipped inside WriteHeaderFooterXml, so the element is absent and
            // ReadXml keeps whatever section is already set.
            WriteHeaderFooterXml("Header", writer, this.header);
            WriteHeaderFooterXml("Footer", writer, this.footer);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Element paths are built from the prefix and container name; "pdf:" with "Header" gives
        /// paths such as "pdf:Header/pdf:Font/pdf:FontFamily". When the container is absent, the
        /// original instance is returned unchanged. Otherwise a new instance is filled, with each
        /// missing sub-element falling back to the original's value.
        /// </summary>
        private static PdfHeaderFooter ReadPdfHeaderFooter(string prefix, string containerName, TaskXmlReader pdfReader, PdfHeaderFooter original)
        {
            if (!pdfReader.HasElement(Localization.FormatInvariant("{0}{1}", prefix, containerName))) return original;

            PdfHeaderFooter decoded = new PdfHeaderFooter();
            // With no original, the new instance serves as its own fallback, so missing
            // sub-elements keep the PdfHeaderFooter defaults.
            original = original ?? decoded;
            decoded.SerializableFont.FontFamily = pdfReader.ReadStringValue(Localization.FormatInvariant("{0}{1}/{0}Font/{0}FontFamily", prefix, containerName), original.SerializableFont.FontFamily);
            decoded.SerializableFont.GraphicsUnit = pdfReader.ReadEnum(Localization.FormatInvariant("{0}{1}/{0}Font/{0}GraphicsUnit", prefix, containerName), original.SerializableFont.GraphicsUnit);

            // The size is read as a double and narrowed to the font's float size.
            decoded.SerializableFont.Size = (float)pdfReader.ReadDouble(Localization.FormatInvariant("{0}{1}/{0}Font/{0}Size", prefix, containerName), original.SerializableFont.Size);
            decoded.SerializableFont.Style = pdfReader.ReadEnum(Localization.FormatInvariant("{0}{1}/{0}Font/{0}Style", prefix, containerName), original.SerializableFont.Style);
            // The colour round-trips as a signed ARGB integer; opaque black, for example, is
            // stored as -16777216.
            decoded.FontColor = Color.FromArgb(pdfReader.ReadInt32(Localization.FormatInvariant("{0}{1}/{0}FontColor", prefix, containerName), original.FontColor.ToArgb()));
            decoded.Left.Text = pdfReader.ReadStringValue(Localization.FormatInvariant("{0}{1}/{0}Left/{0}Text", prefix, containerName), original.Left.Text);
            decoded.Left.SectionType = pdfReader.ReadEnum(Localization.FormatInvariant("{0}{1}/{0}Left/{0}SectionType", prefix, containerName), original.Left.SectionType);
            decoded.Middle.Text = pdfReader.ReadStringValue(Localization.FormatInvariant("{0}{1}/{0}Middle/{0}Text", prefix, containerName), original.Middle.Text);
            decoded.Middle.SectionType = pdfReader.ReadEnum(Localization.FormatInvariant("{0}{1}/{0}Middle/{0}SectionType", prefix, containerName), original.Middle.SectionType);
            decoded.Right.Text = pdfReader.ReadStringValue(Localization.FormatInvariant("{0}{1}/{0}Right/{0}Text", prefix, containerName), original.Right.Text);
            decoded.Right.SectionType = pdfReader.ReadEnum(Localization.FormatInvariant("{0}{1}/{0}Right/{0}SectionType", prefix, containerName), original.Right.SectionType);
            decoded.Height = pdfReader.ReadInt32(Localization.FormatInvariant("{0}{1}/{0}Height", prefix, containerName), original.Height);

            return decoded;
        }

        /// <summary>
        /// Writes exactly the element paths that ReadPdfHeaderFooter reads, with font details and
        /// each of the three sections nested in their own elements.
        /// </summary>
        private static void WriteHeaderFooterXml(string containerElementName, XmlWriter writer, PdfHeaderFooter section)
        {
            if (section == null) return;
            writer.WriteStartElement(containerElementName, DefaultNamespace);
            writer.WriteStartElement("Font", DefaultNamespace);
            writer.WriteElementString("FontFamily", DefaultNamespace, XmlStringConvert.Encode(section.SerializableFont.FontFamily));
            writer.WriteElementString("GraphicsUnit", DefaultNamespace, section.SerializableFont.GraphicsUnit.ToString());
            writer.WriteElementString("Size", DefaultNamespace, XmlConvert.ToString(section.SerializableFont.Size));
            writer.WriteElementString("Style", DefaultNamespace, section.SerializableFont.Style.ToString());
            writer.WriteEndElement();
            writer.WriteElementString("FontColor", DefaultNamespace, XmlConvert.ToString(section.FontColor.ToArgb()));
            writer.WriteStartElement("Left", DefaultNamespace);
            writer.WriteElementString("Text", DefaultNamespace, XmlStringConvert.Encode(section.Left.Text));
            writer.WriteElementString("SectionType", DefaultNamespace, section.Left.SectionType.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement("Middle", DefaultNamespace);
            writer.WriteElementString("Text", DefaultNamespace, XmlStringConvert.Encode(section.Middle.Text));
            writer.WriteElementString("SectionType", DefaultNamespace, section.Middle.SectionType.ToString());
            writer.WriteEndElement();
            writer.WriteStartElement("Right", DefaultNamespace);
            writer.WriteElementString("Text", DefaultNamespace, XmlStringConvert.Encode(section.Right.Text));
            writer.WriteElementString("SectionType", DefaultNamespace, section.Right.SectionType.ToString());
            writer.WriteEndElement();
            writer.WriteElementString("Height", DefaultNamespace, XmlConvert.ToString(section.Height));
            writer.WriteEndElement();
        }
        #endregion

        #region pdf generation
        /// <summary>
        /// UseEntirePage is always true for task exports. When no footer object is stored, one is
        /// built only if the footer is enabled and pageFooter is non-null. With pageFooter "Draft",
        /// for example, that footer carries "Draft" in its middle section.
        /// </summary>
        internal PdfExportSettings2 GetSettings()
        {
            var settings = new PdfExportSettings2
            {
                PdfFileName = this.fileName,
                UseEntirePage = true,
                IncludeFilterSettings = this.includeFilterSettings,
                IncludeNonVisibleContent = this.includeNonVisibleContent,
                IncludePageTitle = this.includePageTitles,
                IncludeDescription = this.includeVisualizationDescriptions,
                IncludeVisualizationTitle = this.includeVisualizationTitles,
                IncludeAnnotations = this.includeAnnotations,
                ExportScope = this.scope,
                PaperSize = this.paperSize,
                PageOrientation = this.pageOrientation,
                Margins = this.margins,
                ResolutionMultiplier = this.resolutionMultiplier,
                UseHeader = this.includePageHeader,
                UseFooter = this.includePageFooter,
                Header = this.header,
                Footer = this.footer ?? (this.includePageFooter && this.pageFooter != null ? new PdfHeaderFooter {Middle = new HeaderFooterSection(this.pageFooter)} : null),
            };
            // The settings object's own default bookmarks are cleared, so only the task's
            // bookmarks are exported.
            settings.BookmarkSettings.Clear();
            settings.BookmarkSettings.AddRange(this.bookmarks);
            settings.GraphicsModes.Clear();
            // The key count drives the loop, so the values list must hold at least as many entries
            // as the keys list.
            for (int i = 0; i < this.graphicsModeKeys.Count; i++)
            {
                settings.GraphicsModes.Add(this.graphicsModeKeys[i], this.graphicsModeValues[i]);
            }

            return settings;
        }

        /// <summary>
        /// Copies a settings object back into the fields, the reverse of GetSettings: graphics
        /// modes are flattened into the parallel lists, and the footer text is derived just as in
        /// the constructor.
        /// </summary>
        internal void UpdateState(PdfExportSettings2 model)
        {
            this.scope = model.ExportScope;
            this.includeFilterSettings = model.IncludeFilterSettings;
            this.includeNonVisibleContent = model.IncludeNonVisibleContent;
            this.includePageTitles = model.IncludePageTitle;
            this.includeVisualizationDescriptions = model.IncludeDescription;
            this.includeVisualizationTitles = model.IncludeVisualizationTitle;
            this.includeAnnotations = model.IncludeAnnotations;
            this.includePageFooter = model.UseFooter;
            this.pageOrientation = model.PageOrientation;
            this.paperSize = model.PaperSize;
            this.margins = model.Margins;
            this.fileName = model.PdfFileName;
            this.bookmarks = model.BookmarkSettings;
            this.includePageHeader = model.UseHeader;
            this.resolutionMultiplier = model.ResolutionMultiplier;
            this.bookmarks = new List<Guid>(model.BookmarkSettings);

            // An empty string, not null, is stored when there is no middle footer text, which
            // keeps the footer-building branch in GetSettings available.
            this.pageFooter = string.Empty;
            if (model.Footer != null)
            {
                if (model.Footer.Middle != null)
                {
                    this.pageFooter = model.Footer.Middle.Text;
                }
            }

            this.graphicsModeKeys = new List<Guid>();
            this.graphicsModeValues = new List<GraphicsMode>();
            foreach (var kvp in model.GraphicsModes)
            {
                this.graphicsModeKeys.Add(kvp.Key);
                this.graphicsModeValues.Add(kvp.Value);
            }

            this.header = model.Header;
            this.footer = model.Footer;
        }

        /// <summary>
        /// Executes the task with the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>If the task succeeded or not.</returns>
        protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
        {
            // Without a loaded analysis there is nothing to export, so the task fails before
            // touching the file system.
            Document analysisDocument = context.Application.Document;
            if (analysisDocument == null)
            {
                return new TaskExecutionStatus(false, Resources.NoAnalysisLoaded);
            }

            // Only the expanded copy is used from here on; the stored fileName keeps its tags for
            // later runs.
            string expandedFileName = context.ExpandTags(this.fileName);

            string parentDirectory;
            string fileNamePart;
            string failureMessage;
            // When the path cannot be split or checked, the helper's failure message is returned
            // to the caller unchanged.
            if (!Common.TrySplitOutputPathIntoDirectoryAndFileWithCheck(expandedFileName, out parentDirectory, out fileNamePart, out failureMessage, true, true, true))
            {
                return new TaskExecutionStatus(false, failureMessage);
            }

            // The file part goes through the extension helper with "pdf" before it is rejoined to
            // the directory, so every later step uses the adjusted name.
            fileNamePart = Common.AppendExtensionIfNotCorrectOrEmpty(fileNamePart, "pdf");

            expandedFileName = Path.Combine(parentDirectory, fileNamePart);

            // Write access is checked against the final combined path, which is the exact path
            // passed to the exporter.
            if (!Common.TryValidateCanWriteToFile(expandedFileName, out failureMessage))
            {
                return new TaskExecutionStatus(false, failureMessage);
            }

            // Modify settings to include paths
            var settings = this.GetSettings();
            // Only the file name is overridden, so the task's stored settings keep the unexpanded
            // name with its tags.
            settings.PdfFileName = expandedFileName;

            // Export
            LogManager.GetLogger(typeof(ExportPdf)).DebugFormat("Export PDF '{0}'.", expandedFileName);
            // Exceptions thrown by the export are not caught here; success is returned only after
            // Export returns.
            analysisDocument.Export(settings);

            return new TaskExecutionStatus(true);
        }
        #endregion
    }
}
