/*
 * Writes the application's current document and an exception to a file the user picks. It shows an
 * information message and stops when no document is loaded. It stops without a message when the
 * save dialog is not confirmed. Otherwise it reports whether the write succeeded or failed in a
 * message box owned by the given form.
 */
using System;
using System.IO;

using Elteno.Dxp.Application;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.CrashDump
{
    [DoNotUseOutsideAssembly]
    internal class CrashDumpCreator
    {
        public static void CreateDump(System.Windows.Forms.Form owner, AnalysisApplication application, Exception exception)
        {
            Document document = application.Document;
            if (document == null)
            {
                MessageBoxUtilities.ShowLocalizedInformation(owner, Resources.CrashDumpNoDocumentLoaded);
                return;
            }

            string filename;
            using (var saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                saveFileDialog.AddExtension = true;
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                saveFileDialog.Filter = Resources.CrashDumpDialogFileFilter;
                // With AddExtension set, a name typed without an extension gets .dxpdump appended.
                saveFileDialog.DefaultExt = "dxpdump";
                if (saveFileDialog.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK)
                    return;
                filename = saveFileDialog.FileName;
            }

            try
            {
                // FileMode.Create truncates an existing file, and FileShare.None keeps other
                // openers out until the stream is disposed.
                using (Stream stream = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                    CrashDumpWriter.WriteCrashDump(document, exception, ProductConstants.SourceVersion + " - " + ProductConstants.SourceRevision, stream);
            }
            catch (Exception)
            {
                // Any exception from opening or writing is reported with this one message and is
                // not rethrown.
                MessageBoxUtilities.ShowLocalizedInformation(owner, Resources.CrashDumpFailedToCreateCrashDump);
                return;
            }

            MessageBoxUtilities.ShowLocalizedInformation(owner, Resources.CrashDumpSucceededToCreateCrashDump);
        }
    }
}
