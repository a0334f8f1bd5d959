/*
 * Runs a named report from the open analysis and writes its PDF output to a file whose name can
 * contain tags. ExecuteCore checks that a document is open, finds the report by exact name, and
 * turns FileName into a checked output path with a pdf extension. It then streams the export into
 * a newly created file. FileName and ReportName are read and written by ReadXml and WriteXml as
 * child elements in the task's default namespace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using log4net;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using System.Linq;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
    /// <summary>
    /// Executes the specified report and saves the result to a PDF file.
    /// </summary>
    [XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks")]
    [EltenoInternalAttribute]
    public sealed class ExportReportToPdf : TaskBase, IXmlSerializable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ExportReportToPdf));

        /// <summary>
        /// Creates an empty <see cref="ExportReportToPdf"/>.
        /// </summary>
        public ExportReportToPdf()
            : base(Resources.ExportReportToPDF, Resources.ExportReportToPDFTooltip, false)
        {
        }

        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the report name.
        /// </summary>
        public string ReportName { get; set; }

        /// <inheritdoc/>
        public XmlSchema GetSchema()
        {
            // Returns null, as IXmlSerializable implementations do when they supply no schema of
            // their own.
            return null;
        }

        /// <inheritdoc/>
        public void ReadXml(XmlReader reader)
        {
            // The pdf prefix is bound to DefaultNamespace, the same namespace WriteXml writes
            // into, so the elements WriteXml produces are the ones found under the pdf: paths read
            // below.
            var helper = new TaskXmlReader(reader, new[] { new KeyValuePair<string, string>("as", "urn:tibco:elteno.dxp.automation"), new KeyValuePair<string, string>("pdf", DefaultNamespace) });

            FileName = helper.ReadStringValue("pdf:FileName", FileName);
            ReportName = helper.ReadStringValue("pdf:ReportName", ReportName);
        }

        /// <inheritdoc/>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("FileName", DefaultNamespace, XmlStringConvert.Encode(FileName));
            writer.WriteElementString("ReportName", DefaultNamespace, XmlStringConvert.Encode(ReportName));
        }

        /// <inheritdoc/>
        protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
        {
            var doc = context.Application.Document;
            if (doc == null)
            {
                return new TaskExecutionStatus(false, Resources.NoAnalysisLoaded);
            }

            // The match is ordinal and case-sensitive, and the first report with that name wins if
            // several share it; a report named "Sales" is not found by "sales".
            var report = doc.GetReports().FirstOrDefault(r => string.Equals(r.Name, ReportName, StringComparison.Ordinal));
            if (report == null)
            {
                return new TaskExecutionStatus(false, Resources.ReportNotFound.Printf(ReportName));
            }

            bool ok = false;
            Exception failed = null;
            string message = string.Empty;
            try
            {
                var fileName = context.ExpandTags(FileName);

                string dir, file, message1;
                if (!Common.TrySplitOutputPathIntoDirectoryAndFileWithCheck(fileName, out dir, out file, out message1, true, true, true))
                {
                    return new TaskExecutionStatus(false, message1);
                }

                // The extension is settled on the bare file part, then the parts are joined again
                // so the write check and the file open both use the completed path.
                file = Common.AppendExtensionIfNotCorrectOrEmpty(file, "pdf");
                fileName = Path.Combine(dir, file);

                if (!Common.TryValidateCanWriteToFile(fileName, out message1))
                {
                    return new TaskExecutionStatus(false, message1);
                }

                Log.Debug("Export PDF report '" + ReportName + "' to '" + fileName + "'.");
                // FileMode.Create replaces any existing file at that path; the using block closes
                // the stream whether or not the export succeeds.
                using (FileStream s = File.Open(fileName, FileMode.Create, FileAccess.Write))
                {
                    ok = report.ExportToPdf(s, out message);
                }
            }
            catch (IOException ex)
            {
                // Each of the three catch blocks records the exception so that its message
                // replaces the export message, while ok stays false.
                Log.Error("Failed to execute report " + ReportName + " saving to " + FileName + ".", ex);
                failed = ex;
            }
            catch (ArgumentException ex)
            {
                Log.Error("Failed to execute report " + ReportName + " saving to " + FileName + ".", ex);
                failed = ex;
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error("Failed to execute report " + ReportName + " saving to " + FileName + ".", ex);
                failed = ex;
            }

            // Early returns inside the try already carry their own messages; here an exception
            // message takes precedence, otherwise the export's own message is passed through,
            // possibly empty.
            return new TaskExecutionStatus(ok, failed == null ? message : failed.Message);
        }
    }
}
