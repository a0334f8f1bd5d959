/*
 * Builds a dialog view that reports how an action verification turned out: either an error message
 * with an optional list of issues, or grids that describe an information-flow diff. InitializeCore
 * turns the stored verification result into Settings, serializes it through JsonBundle to JSON,
 * and appends a script call that hands the view Id and that JSON to the client-side initializer.
 * Settings.Create and ErrorSettings.Create each test error kinds in a fixed order, and the first
 * match decides the message. The client can only ask the view to close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web
{
    internal sealed class DataLeakWebView : ReviewTrustWebView
    {
        /// <summary>
        /// Set once by the constructor and read only when the initialization script is built, so
        /// the dialog shows the result that was passed in at construction.
        /// </summary>
        private readonly ActionVerificationResult verificationResult;

        public DataLeakWebView(AnalysisApplication analysisApplication, ActionVerificationResult verificationResult)
            : base(analysisApplication)
        {
            this.verificationResult = verificationResult;
        }

        /// <summary>
        /// Sizes are width by height: 720 by 600 preferred and 460 by 400 minimum.
        /// </summary>
        public override Size PreferredDialogSize
        {
            get { return new Size(720, 600); }
        }

        public override Size MinimumDialogSize
        {
            get { return new Size(460, 400); }
        }

        public override string TitleText
        {
            get
            {
                return "@@Data leak!!!";
            }
        }

        protected override void InitializeCore(StringBuilder scriptBuilder)
        {
            var settings = Settings.Create(verificationResult);
            var settingsJson = settings.ToBundle().ToJson();
            // The Id is wrapped in single quotes as a JavaScript string, while the settings JSON
            // is inserted raw as an object literal, giving a call of the form initialize('id',
            // {...}).
            scriptBuilder.AppendFormat("Elteno.Actions.DataLeak.initialize('{0}', {1});", Id, settingsJson);
        }

        protected override void InvokeModifyCore(string method, string args)
        {
            // Only "Close" is acted on; any other method name and its args are ignored.
            if (method == "Close")
            {
                Close();
                return;
            }
        }

        /// <summary>
        /// Holds a header message, an optional issue header and an optional list of issue lines for
        /// the client's error display.
        /// </summary>
        internal class ErrorSettings
        {
            private readonly string error;
            private readonly string issueHeader;
            private readonly List<string> issues;

            public ErrorSettings(string error, string issueHeader, List<string> issues)
            {
                this.error = error;
                this.issueHeader = issueHeader;
                this.issues = issues;
            }

            public static ErrorSettings Create(InformationFlowVerificationError error)
            {
                IList<PreprocessorException> preprocessorExceptions;

                // Checks run in this order: preprocessor exceptions, then consistency, then
                // unsupported column origins, and the first one found wins. Each preprocessor
                // exception becomes one issue line, using its user message or else its plain
                // message.
                if (error.TryGetPreproccessorExceptions(out preprocessorExceptions))
                {
                    var issues = preprocessorExceptions.Select(ExceptionHelper.GetUserMessageOrMessage).ToList();
                    return new ErrorSettings(WebControlResources.InformationFlowVerification_PreprocessorFailed, Elteno.Dxp.Application.Properties.Resources.ExternalAction_InformationFlowVerification_IssueHeader, issues);
                }

                ConsistencyError consistencyError;

                if (error.TryGetConsistencyError(out consistencyError))
                {
                    // A consistency error produces only a header; ToBundle turns the null issues
                    // into an empty array.
                    return new ErrorSettings(WebControlResources.ExternalAction_Inconsistent, null, null);
                }

                HashSet<string> expressions;

                if (error.TryGetUnsupportedColumnOriginErrors(out expressions))
                {
                    return new ErrorSettings(Elteno.Dxp.Application.Properties.Resources.InformationFlowVerificationIssues, Elteno.Dxp.Application.Properties.Resources.ExternalAction_InformationFlowVerification_IssueHeader, expressions.ToList());
                }

                // Thrown when the error carries none of the three kinds checked above.
                throw new InvalidOperationException("Unexpected missing error");
            }

            public JsonBundle ToBundle()
            {
                return new JsonBundle
                           {
                               { "Header", error },
                               { "IssueHeader", issueHeader },
                               { "Issues", issues?.ToArray() ?? Array.Empty<string>() } };
            }
        }

        /// <summary>
        /// Each instance from Create holds exactly one of error or grids, and the other is null.
        /// </summary>
        internal class Settings
        {
            private readonly ErrorSettings error;
            private readonly List<InformationFlowDiff.GridSettings> grids;

            private Settings(ErrorSettings error, List<InformationFlowDiff.GridSettings> grids)
            {
                this.error = error;
                this.grids = grids;
            }

            public static Settings Create(ActionVerificationResult verificationResult)
            {
                InformationFlowDiff informationFlowDiff;
                ActionVerificationError error;

                // When no diff is available, the error's parts are tested in a fixed order:
                // serialization issues, consistency, removed selection, information-flow
                // verification. The first non-null one decides the message.
                if (!verificationResult.TryGetInformationFlowDiff(out informationFlowDiff, out error))
                {
                    var serializationIssue = error.SerializationIssues;

                    if (serializationIssue != null)
                    {
                        return new Settings(new ErrorSettings(WebControlResources.ExternalAction_SerializationIssue, WebControlResources.ExternalAction_SerializationIssueHeader, serializationIssue.ToList()), null);
                    }

                    if (error.ConsistencyVerificationError != null)
                    {
                        return new Settings(new ErrorSettings(WebControlResources.ExternalAction_Inconsistent, null, null), null);
                    }

                    if (error.RemovedSelectionError != null)
                    {
                        return new Settings(new ErrorSettings(Elteno.Dxp.Application.Properties.Resources.ExternalAction_SelectionRemoved, null, null), null);
                    }

                    var informationFlowVerificationError = error.InformationFlowVerificationError;

                    if (informationFlowVerificationError != null)
                    {
                        return new Settings(ErrorSettings.Create(informationFlowVerificationError), null);
                    }

                    // Reached when the verification error has none of the four parts set.
                    throw new InvalidOperationException("Missing error");
                }

                // On success only grids are set, so the client receives no "Error" key.
                var grids = informationFlowDiff.CreateGridSettings();

                return new Settings(null, grids);
            }

            public JsonBundle ToBundle()
            {
                var bundle = new JsonBundle();

                // Each key is added only when its field is set, so the bundle has either "Error"
                // or "Grids" but not both.
                if (error != null)
                {
                    bundle.Add("Error", error.ToBundle());
                }

                if (grids != null)
                {
                    var serializedGrids = grids.Select(grid => grid.ToBundle());
                    bundle.Add("Grids", serializedGrids.ToArray());
                }

                return bundle;
            }
        }
    }
}
