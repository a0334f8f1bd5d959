/*
 * Writes the raw bytes of a certificate to a .cer file through the document's tool handler. The
 * two public entry points collect the bytes, either from a mod card or from an external action
 * found by its trust hash string. Each returns without doing anything when the document, tool
 * handler, required service, item or bytes are missing. Both then call Execute, which creates a
 * tool holding the name and bytes and runs it with IToolHandler.TryExecute. ExecuteCore is an
 * iterator. It writes either to a result part the framework supplies, or to a file chosen through
 * a yielded save-as prompt, and yields an error prompt when the file cannot be opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mime;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal sealed class CertificateExportTool : ExportTool<Document>
    {
        /// <summary>
        /// Base name without extension; ExecuteCore appends ".cer" and replaces invalid characters.
        /// </summary>
        private readonly string fileName;

        private readonly byte[] certData;

        /// <summary>
        /// The constructor is private, so instances are made only by Execute; the base receives
        /// LicensedFeatures.Exportability.
        /// </summary>
        private CertificateExportTool(string fileName, byte[] certData) 
            : base(LicensedFeatures.Exportability)
        {
            this.certData = certData;
            this.fileName = fileName;
        }

        public static void ExportModCertificate(Document document, IModCardData mod)
        {
            if(document == null) { return; }
            var toolHandler = document.GetService<IToolHandler>();
            var certBytes = mod?.GetCertificateBytes();

            if (toolHandler == null || mod == null || certBytes == null) { return; }

            // Example: metadata Name "Foo" and Version "1.2" give "Foo-v1.2", which ExecuteCore
            // turns into "Foo-v1.2.cer".
            Execute(document, toolHandler, $"{mod.GetMetadata().Name}-v{mod.GetMetadata().Version}", certBytes);
        }

        public static void ExportExternalActionCertificate(Document document, string hash)
        {
            if(document == null) { return; }
            var toolHandler = document.GetService<IToolHandler>();
            var signatureTrustService = document.GetService<SignatureTrustService>();
            // Actions without a signed external action compare as null, which is not true, so they
            // are skipped; the first action whose hash matches ordinally is used.
            var externalAction = document.ExternalActions.FirstOrDefault(a => a.ManagedSignedExternalAction.SignedExternalAction?.TrustHash.HashString.EqualsOrdinal(hash) == true);

            if (toolHandler == null || signatureTrustService == null || externalAction == null) { return; }
            // The external action's Name becomes the file name, so two actions with the same name
            // produce the same suggested file.
            var certBytes = externalAction.ManagedSignedExternalAction.SignedExternalAction?.SignatureInfo.GetCertificateBytes(signatureTrustService);

            if (certBytes == null) { return; }
            Execute(document, toolHandler, externalAction.Name, certBytes);
        }

        private static bool Execute(Document document, IToolHandler toolHandler, string fileName, byte[] certBytes)
        {
            var tool = new CertificateExportTool(fileName, certBytes);
            try
            {
                // Both public callers ignore this return value.
                return toolHandler.TryExecute(tool, document);
            }
            catch (ProgressCanceledException)
            {
                // Only cancellation is turned into false; every other exception propagates to the
                // caller.
                return false;
            }
        }

        protected override IEnumerable<object> ExecuteCore(Document document, ExportResult result)
        {
            Stream outputStream = null;
            var fileName = this.fileName + ".cer";
            // Example: "a/b" becomes "a_b.cer", because '/' is in the invalid set.
            foreach (var toBeReplaced in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(toBeReplaced, '_');
            }

            if (result.CanFrameworkHandleResult)
            {
                // A limit of 100 is passed to the sanitizer, and only the file-name part is then
                // used for the part URI and name.
                fileName = InternalIOUtilities.SanitizeFileName(fileName, 100);
                var s = Path.GetFileName(fileName)!;
                var resultPart = new ExportResultPart(ExportResult.CreateUriFromPath(s), new ContentType("application/pkix-cert"), s);
                result.AddPart(resultPart);
                outputStream = resultPart.GetStream();
            }
            else
            {
                var savePromptModel = new SaveAsDialogPromptModel();
                Exception? fileException = null;
                savePromptModel.FileName = fileName;
                savePromptModel.Filter = Resources.CertificateExportToolFilter;
                // Execution pauses here, and FileName is read back after resuming, so any path the
                // consumer sets on the model is the one opened.
                yield return savePromptModel;

                try
                {
                    // FileMode.Create replaces an existing file at that path.
                    outputStream = File.Open(savePromptModel.FileName, FileMode.Create, FileAccess.ReadWrite);
                }
                catch (IOException ex)
                {
                    fileException = ex;
                }
                catch (UnauthorizedAccessException ex)
                {
                    fileException = ex;
                }

                // Only IOException and UnauthorizedAccessException reach this point; any other
                // exception from File.Open propagates.
                if (fileException != null)
                {
                    yield return new ErrorDialogPromptModel(
                        WebControlResources.CouldNotSaveFile,
                        ExceptionHelper.GetUserMessage(fileException),
                        fileException,
                        ErrorDialogPromptModel.Severity.Error);
                    yield break;
                }
            }

            // The using disposes the stream in both branches once the bytes are written, including
            // the result part's stream.
            using (outputStream)
            {
                outputStream!.Write(certData, 0, certData.Length);
            }
        }
    }
}
