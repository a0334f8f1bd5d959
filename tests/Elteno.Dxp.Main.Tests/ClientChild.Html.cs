using System.IO;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Tools;

namespace Elteno.Dxp.Main.Tests
{
	internal static partial class ClientChild
	{
		/// <summary>
		/// File &gt; Export &gt; HTML on the active page: the export tool the forms register, run just
		/// behind its licence check (ExecuteInsideTransaction asks it first) as the tool handler runs
		/// it, its settings prompt answered as the settings dialog answers it.
		/// </summary>
		private static void ExportHtml(AnalysisApplication application, string folder)
		{
			Job("export html", () =>
			{
				Document document = application.Document;
				HtmlExportTool tool = application.GetService<ToolRegistry>().Lookup<HtmlExportTool>();
				MethodInfo execute = typeof(HtmlExportTool).GetMethod("ExecuteCore", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(Document), typeof(ExportResult) }, null);
				string index = Path.Combine(folder, "rows.html");
				using (var result = new ExportResult())
				{
					document.Transactions.ExecuteTransaction(() =>
					{
						foreach (object prompt in (System.Collections.Generic.IEnumerable<object>)execute.Invoke(tool, new object[] { document, result }))
						{
							if (prompt is HtmlExportSettings settings)
							{
								settings.IndexFilePath = index;
								settings.OpenInWebBrowser = false;
							}
						}
					});
				}
				return string.Join(",", Directory.GetFiles(Path.Combine(folder, "rows_Files")).Select(Path.GetFileName).OrderBy(f => f));
			});
		}
	}
}
