/*
 * Runs share, export and general tools, either inside a progress operation that shows each object
 * the tool yields as a prompt, or directly on the calling thread. A Cancel answer ends the run
 * with ProgressCanceledException, except for export tools that allow document modification. Each
 * overload returns true or throws.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application
{
	[DoNotUseOutsideAssembly]
	internal sealed class FormsToolHandler : IToolHandler
	{
		public FormsToolHandler(IServiceProvider serviceProvider)
		{
			Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);
			this.serviceProvider = serviceProvider;
		}

		/// <summary>
		/// Requires a loaded document; the tool runs inside a transient light-theme transaction,
		/// and when prompting is not allowed the yielded objects are still enumerated but none is
		/// shown.
		/// </summary>
		public bool TryExecute(IShareTool shareTool, object toolContext)
		{
			AnalysisApplication analysisApplication = this.serviceProvider.GetService<AnalysisApplication>();
			if (analysisApplication.Document == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to execute a share tool without a loaded document.", Array.Empty<object>());
			}
			Tool tool = (Tool)shareTool;
			this.ExecuteWithProgress(tool, delegate(PromptService promptService)
			{
				using (analysisApplication.Document.BeginTransientTransactionUsingLightTheme())
				{
					foreach (object obj in shareTool.InternalExecute(toolContext, new ShareToolExecutionContext()))
					{
						if (promptService.IsPromptingAllowed && promptService.Prompt(obj) == PromptResult.Cancel)
						{
							throw new ProgressCanceledException();
						}
					}
				}
			});
			return true;
		}

		public bool TryExecute<T>(IExportTool tool, T toolContext) where T : DocumentNode
		{
			Tool t = (Tool)tool;
			// Without progress support, each yielded object is shown as a modal form owned by the
			// main form, and objects with no registered view are skipped.
			if (t.SupportsProgress)
			{
				this.ExecuteWithProgress(t, delegate(PromptService promptService)
				{
					using (ExportResult exportResult = new ExportResult())
					{
						foreach (object obj in tool.ExecuteInsideTransaction(toolContext, exportResult))
						{
							if (promptService.IsPromptingAllowed && promptService.Prompt(obj) == PromptResult.Cancel && !tool.AllowsDocumentModification)
							{
								throw new ProgressCanceledException();
							}
						}
					}
				});
			}
			else
			{
				ViewRegistry service = this.serviceProvider.GetService<ViewRegistry>();
				using (ExportResult exportResult2 = new ExportResult())
				{
					foreach (object obj in tool.ExecuteInsideTransaction(toolContext, exportResult2))
					{
						using (Form form = service.CreatePromptView(obj, obj.GetType()))
						{
							if (form != null && form.ShowDialog(MainForm.Current) == DialogResult.Cancel && !tool.AllowsDocumentModification)
							{
								throw new ProgressCanceledException();
							}
						}
					}
				}
			}
			return true;
		}

		public bool TryExecute(Tool tool, object toolContext)
		{
			// A tool without prompting is enumerated to the end with nothing shown.
			// CanceledException and TargetInvocationException pass through unchanged; any other
			// exception is wrapped by ExceptionHelper.TargetInvocation.
			if (tool.SupportsPrompting)
			{
				this.ExecuteWithProgress(tool, delegate(PromptService promptService)
				{
					foreach (object obj in tool.InternalExecute(toolContext))
					{
						if (promptService.IsPromptingAllowed && promptService.Prompt(obj) == PromptResult.Cancel)
						{
							throw new ProgressCanceledException();
						}
					}
				});
				return true;
			}
			try
			{
				foreach (object obj in tool.InternalExecute(toolContext))
				{
				}
			}
			catch (CanceledException)
			{
				throw;
			}
			catch (TargetInvocationException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw ExceptionHelper.TargetInvocation(e);
			}
			return true;
		}

		/// <summary>
		/// Resolves the progress and prompt services from the provider and runs the operation under
		/// the tool's progress title and description.
		/// </summary>
		private void ExecuteWithProgress(Tool tool, Action<PromptService> operation)
		{
			ProgressService service = this.serviceProvider.GetService<ProgressService>();
			PromptService promptService = this.serviceProvider.GetService<PromptService>();
			service.ExecuteWithProgress(tool.ProgressTitle, tool.ProgressDescription, delegate()
			{
				operation(promptService);
			});
		}

		private readonly IServiceProvider serviceProvider;
	}
}
