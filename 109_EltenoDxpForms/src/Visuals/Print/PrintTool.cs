using System;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Print
{
	/// <summary>
	/// A tool that exports the current page.
	/// </summary>
	internal sealed class PrintTool : Tool<Document>
	{
		private readonly SfImage menuImage;
		private readonly string menuText;
		private readonly string menuToolTipText;

		/// <summary>
		/// Initializes a new instance of <see cref="PrintTool"/>.
		/// </summary>
		/// <param name="menuText">Text to be shown in menu.</param>
		/// <param name="menuToolTipText">Tooltip for menu item.</param>
		/// <param name="menuImage">Menu icon to use for printing.</param>
		public PrintTool(string menuText, string menuToolTipText, SfImage menuImage)
			: base(Elteno.Dxp.Framework.Licenses.LicensedFeatures.Print, MenuCategory.Print)
		{
			this.menuImage = menuImage;
			this.menuToolTipText = menuToolTipText;
			this.menuText = menuText;
		}

		/// <summary>
		/// Gets your tool's menu's image icon.
		/// </summary>
		internal override SfImage MenuImage
		{
			get { return this.menuImage; }
		}

		/// <summary>
		/// Gets your tool's menu's label. It may use "&amp;" to signify shortcut keys.
		/// </summary>
		internal override string MenuText
		{
			get { return this.menuText; }
		}

		/// <summary>
		/// Gets a tool tip to be added to the tool menu item.
		/// </summary>
		internal override string MenuTooltipText
		{
			get { return this.menuToolTipText; }
		}
		/// <summary>
		/// Gets the shortcut key for your tool.
		/// </summary>
		internal override int ShortcutKey
		{
			get { return (int)Keys.Control | (int)Keys.P; }
		}

		/// <summary>
		/// Creates a PrintDocument suitable for printing/previewing.
		/// </summary>
		/// <param name="settings">PrintSettings to use for the document.</param>
		/// <returns>A PrintDocument for the current print client.</returns>
		public static PrintDocument CreatePrintDocument(PrintSettings settings)
		{
			AnalysisApplication application = AnalysisServices.GetService<AnalysisApplication>();
			// Throws when there is no application service or no open document, so callers get an
			// InvalidOperation exception rather than a null document.
			if (application != null && application.Document != null)
				return new ExportPrintDocument(settings, application.Document);

			throw ExceptionHelper.InvalidOperation("No document available.");
		}

		/// <summary>
		/// Test if any of the filters on the page is modified (has somet rows filtered out).
		/// </summary>
		/// <param name="page">The page to check.</param>
		/// <returns>True if there are any filters modified, otherwise false.</returns>
		public static bool FiltersModified(Page page)
		{
			if (page == null)
			{
				return false;
			}
			FilterPanel filterPanel = page.FilterPanel;
			if (filterPanel != null && filterPanel.FilteringSchemeReference != null)
			{
				foreach (FilterCollection filterCollection in filterPanel.FilteringSchemeReference)
				{
					// Returns true at the first filter collection whose filtered rows are not
					// full. A null page, no filter panel or no filtering scheme all give false.
					if (filterCollection.FilteredRows.IsFull == false)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Run the tool functionality.
		/// </summary>
		/// <param name="document">the document.</param>
		protected override void ExecuteCore(Document document)
		{
			ApplicationPreferences appPref = document.Context.GetService<PreferenceManager>().GetPreference<ApplicationPreferences>();

			// When printing is turned off in the preferences, this tool (and its Ctrl+P shortcut)
			// hands the document to the PDF export tool instead of showing the print dialog.
			if (appPref.EnablePrint == false)
			{
				// The export tool is found by its full type name with an ordinal comparison. If
				// that type is renamed or not registered, the lookup yields null and the method
				// throws below.
				var provider = document.Context.GetService<ToolRegistry>().AllTools.FirstOrDefault(tool => "Elteno.Dxp.Web.Export.Tools.PdfExportDocumentTool".Equals(tool.GetType().FullName, StringComparison.Ordinal)) as Elteno.Dxp.Application.Tools.IExportTool;
				if (provider == null)
				{
					throw ExceptionHelper.InvalidOperation("Could not find PDF Export Tool");
				} 
				document.Context.GetService<Elteno.Dxp.Application.Tools.IToolHandler>().TryExecute<Document>(provider, document);
			}
			else
			{
				// The Windows Forms graphics backend and the light theme apply only inside these
				// scopes. Both are undone on exit, including the early return after a cancelled
				// prompt.
				using (GraphicsFactory.UseImplementation(GraphicsBackend.SystemDrawing))
				using (document.BeginTransientTransactionUsingLightTheme())
				{
					PromptService ps = document.Context.GetService<PromptService>();
					PrintSettings settings = new PrintSettings();

					string print = appPref.PageFooterForExports;
					// An empty footer preference leaves the footer settings at their defaults.
					if (print.Length > 0)
					{
						settings.IncludePageFooter = true;
						settings.PageFooter = print;
					}

					//Show the print preview dialog and wait for user action
					if (ps.IsPromptingAllowed == false || ps.Prompt(settings) != PromptResult.Ok)
					{
						return;
					}

					using (PrintDocument printDocument = new ExportPrintDocument(settings, document)) // create an object that encapsulates the printing logic
					{
						try
						{
							printDocument.Print();
						}
						catch (Win32Exception)
						{
							//if some printer error is thrown do not do anything, if we are in
							//cxx the message box shows up on the web server and the client will
							//not get any reply and only wait
						}
						catch (ExternalException)
						{
							//might be thrown when printing fails, ignore
						}
					}
				}
			}
		}
	}
}
