using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Main.Tests
{
	internal static partial class ClientChild
	{
		/// <summary>
		/// File &gt; Export &gt; PowerPoint (compatible), shown when the server's preference
		/// EnableCompatibilityPptExport is on, on the active page, the bar chart page of the chart
		/// PDF: the export tool the forms register, run just behind its licence check as the
		/// tool handler runs it (under progress, outside a transaction), its settings prompt given a
		/// target file, so that it writes the .pptx itself instead of driving the office program.
		/// This tool draws the page with the legacy renderer; the other PowerPoint tool renders
		/// through the browser stand-in, whose picture is blank (see README).
		/// </summary>
		private static void ExportPowerPoint(AnalysisApplication application, string folder)
		{
			Job("export pptx", () =>
			{
				PptExportToolCompatibility tool = application.GetService<ToolRegistry>().Lookup<PptExportToolCompatibility>();
				MethodInfo execute = typeof(PptExportToolCompatibility).GetMethod("ExecuteCore", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(Document), typeof(ExportResult) }, null);
				string pptx = Path.Combine(folder, "chart.pptx");
				try
				{
					application.GetService<ProgressService>().ExecuteWithProgress(tool.ProgressTitle, tool.ProgressDescription, () =>
					{
						using (var result = new ExportResult())
						{
							foreach (object prompt in (IEnumerable<object>)execute.Invoke(tool, new object[] { application.Document, result }))
							{
								if (prompt is PptExportSettings settings)
									settings.TargetFileName = pptx;
							}
						}
					});
				}
				catch (TargetInvocationException e) when (e.InnerException != null)
				{
					// The progress service wraps what the export threw.
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
				return new FileInfo(pptx).Length + " bytes";
			});
		}
	}
}
