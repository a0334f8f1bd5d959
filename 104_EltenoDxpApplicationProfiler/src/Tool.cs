/*
 * Starts the profiler either interactively or unattended. ExecuteCore builds one
 * ApplicationProfilerModel on first use, keeps it in a field, and opens a modal dialog over that
 * same model on each call. AutomatedStart checks the license, builds a fresh model, applies a
 * configuration loaded from a path and runs it without any dialog. LoggingTraceListener sends
 * trace text to standard error and turns Fail into an exception.
 */
using System;
using System.Diagnostics;

using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.ApplicationProfiler
{
    /// <summary>
    /// Represents the Application Profiler tool.
    /// </summary>
    internal class ApplicationProfilerTool : Tool<AnalysisApplication>
    {
        /// <summary>
        /// Created on the first ExecuteCore call and reused afterwards, so every dialog this tool
        /// opens shares one model.
        /// </summary>
        ApplicationProfilerModel model;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationProfilerTool" /> class.
        /// </summary>
        public ApplicationProfilerTool() : base(Framework.Licenses.Diagnostics.Functions.ApplicationProfiler, MenuCategory.Default)
        { }

        internal override string MenuText
        {
            get
            {
                return Properties.Resources.MenuEntryName;
            }
        }

        /// <summary>
        /// Steps run in order: argument check, license check, model creation, configuration load
        /// and apply, run. A disabled license throws InvalidOperationException before any model
        /// exists; configPath is not validated here.
        /// </summary>
        internal static void AutomatedStart(AnalysisApplication application, string configPath) 
        {
            Robustness.ValidateArgumentNotNull("application", application);

            if (!application.GetService<LicenseManager>().IsEnabled(Framework.Licenses.Diagnostics.Functions.ApplicationProfiler))
            {
                throw new InvalidOperationException(Localization.Format("The required license {0} is missing.", Framework.Licenses.Diagnostics.Functions.ApplicationProfiler));
            }

            // A new model per call, independent of the interactive model field.
            var tempModel = new ApplicationProfilerModel(application);
            tempModel.ApplyConfiguration(ApplicationProfilerModel.Configuration.Load(configPath));
            tempModel.Run();
        }

        protected override void ExecuteCore(AnalysisApplication context)
        {
            if (model == null)
            {
                model = new ApplicationProfilerModel(context);
            }            

            // The dialog is disposed once ShowDialog returns; the model outlives it for the next
            // call.
            using (ApplicationProfilerDialog form = new ApplicationProfilerDialog(model))
            {
                form.ShowDialog();
            }
        }
    }

    internal class LoggingTraceListener : TraceListener
    {
        public override void Fail(string message, string detailMessage)
        {
            // Throwing ApplicationException makes a failed assertion stop the current work instead
            // of carrying on.
            throw new ApplicationException("////// Fail: " + message + ": " + detailMessage);
        }

        public override void Fail(string message)
        {
            throw new ApplicationException("////// Fail: " + message);
        }

        public override void Write(string message)
        {
            // Write behaves like WriteLine: each call emits a whole line prefixed with "/// ".
            Console.Error.WriteLine("/// " + message);
        }

        public override void WriteLine(string message)
        {
            Console.Error.WriteLine("/// " + message);
        }
    }
}
