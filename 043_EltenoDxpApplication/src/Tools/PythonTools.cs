/*
 * Tools-menu command for Python. It is enabled only when the Python script executor reports a
 * local interpreter path that exists on disk. When run, it gathers the interpreter path, wheel
 * packages, repository index URL and proxy settings into a PythonToolsPromptModel and hands it to
 * PromptService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Application.Tools
{
	internal sealed class PythonTools : Tool<AnalysisApplication>
	{
		/// <summary>
		/// Tools that relates to Python.
		/// </summary>
		internal PythonTools() : base(null)
		{ }

		/// <summary>
		/// Gets the menu text for the python tools command.
		/// </summary>
		internal override string MenuText
			=> Data.Properties.Resources.PythonTools_MenuText;

		/// <summary>
		/// Gets the placement in the Tools menu.
		/// </summary>
		internal override ushort MenuPriority
			=> 250;

		/// <summary>
		/// Check if python exist.
		/// </summary>
		protected override bool IsEnabledCore(AnalysisApplication context)
		{
			// The cast throws if the registered executor is not a PythonScriptExecutor.
			var pythonExecutor = (PythonScriptExecutor)context.GetService<FunctionExecutorRegistry>()[DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor];
			var pythonFilename = pythonExecutor.GetLocalPythonInterpreterFilename(context);
			// An empty or null path disables the command without touching the file system.
			return !String.IsNullOrEmpty(pythonFilename) && File.Exists(pythonFilename);
		}

		/// <summary>
		/// Called when the tools is executed.
		/// </summary>
		protected override void ExecuteCore(AnalysisApplication context)
		{
			var pythonExecutor = (PythonScriptExecutor)context.GetService<FunctionExecutorRegistry>()[DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor];

			var pythonFilename = pythonExecutor.GetLocalPythonInterpreterFilename(context);
			var wheelPackages = pythonExecutor.PythonWheelPackages;
			// If the preference manager or preference is missing, both URLs stay null.
			var dataFunctionPref = context.GetService<PreferenceManager>()
				?.GetPreference<DataFunctionPreferences>();
			var pythonIndexUrl = dataFunctionPref?.PythonRepositoryIndexUrl;
			var proxyUrl = dataFunctionPref?.PythonToolsProxyUrl;
			// Proxy autodetection defaults to true when no preferences are available.
			var proxyAutodetect = dataFunctionPref?.PythonToolsProxyAutodetect ?? true;

			var promptModel = new PythonToolsPromptModel(pythonFilename, wheelPackages, pythonIndexUrl, proxyUrl, proxyAutodetect);

			var promptService = context.GetService<PromptService>();
			// Nothing is read back from the model after the prompt returns.
			promptService.Prompt(promptModel);
		}

		/// <summary>
		/// Settable data carrier passed to the prompt, holding the values gathered in ExecuteCore.
		/// </summary>
		internal sealed class PythonToolsPromptModel
		{
			/// <summary>
			/// Prompt model for python tools
			/// </summary>
			public PythonToolsPromptModel(string pythonExecutable, IList<string> wheelPackages, string pythonIndexUrl, string proxyUrl, bool proxyAutodetect)
			{
				this.PythonExecutable = pythonExecutable;
				this.WheelPackages = wheelPackages;
				this.PythonIndexUrl = pythonIndexUrl;
				this.ProxyUrl = proxyUrl;
				this.ProxyAutodetect = proxyAutodetect;
			}

			public string PythonExecutable { get; set; }
			public IList<string> WheelPackages { get; set; }
			public string PythonIndexUrl { get; set; }
			public string ProxyUrl { get; set; }
			public bool ProxyAutodetect { get; set; }
		}
	}
}
