using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms
{
	/// <summary>
	/// Keeps the open main windows in the order they were opened, and which of them was
	/// activated last (the current one).
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MainFormManager
	{
		private readonly List<MainForm> mainForms = new List<MainForm>();
		private MainForm currentMainForm;

		private MainFormManager()
		{
		}

		/// <summary>
		/// The one manager of the process.
		/// </summary>
		public static MainFormManager Singleton { get; } = new MainFormManager();

		/// <summary>
		/// Whether a main window is open.
		/// </summary>
		public bool IsRunning => mainForms.Count > 0;

		/// <summary>
		/// The number of open main windows.
		/// </summary>
		public int MainFormCount => mainForms.Count;

		/// <summary>
		/// The main window activated last, or the last one opened when none was activated yet;
		/// null when none is open.
		/// </summary>
		public MainForm CurrentMainForm => currentMainForm ?? (mainForms.Count > 0 ? mainForms[mainForms.Count - 1] : null);

		/// <summary>
		/// Registers a new main window.
		/// </summary>
		public void Add(MainForm mainForm)
		{
			Robustness.ValidateArgumentNotNull("mainForm", mainForm);
			if (!mainForms.Contains(mainForm))
			{
				mainForms.Add(mainForm);
			}
		}

		/// <summary>
		/// Unregisters a closed main window; when it was the current one, the last opened
		/// window left becomes current.
		/// </summary>
		public void Remove(MainForm mainForm)
		{
			mainForms.Remove(mainForm);
			if (ReferenceEquals(currentMainForm, mainForm))
			{
				currentMainForm = null;
			}
		}

		/// <summary>
		/// The 0-based position of the window in opening order, or -1.
		/// </summary>
		public int IndexOf(MainForm mainForm) => mainForms.IndexOf(mainForm);

		/// <summary>
		/// Makes the activated window the current one.
		/// </summary>
		public void OnActivated(MainForm mainForm)
		{
			if (mainForm != null && mainForms.Contains(mainForm))
			{
				currentMainForm = mainForm;
			}
		}

		/// <summary>
		/// Calls the action for every open main window, on a copy of the list so the action may
		/// open or close windows.
		/// </summary>
		public void ForEach(Action<MainForm> callbackAction)
		{
			foreach (MainForm mainForm in mainForms.ToArray())
			{
				callbackAction(mainForm);
			}
		}

		/// <summary>
		/// Opens another main window on the document of the spawning window, showing the given
		/// page (the document's active page when null).
		/// </summary>
		public void OpenNewWindow(MainForm spawningMainForm, Page page)
		{
			Robustness.ValidateArgumentNotNull("spawningMainForm", spawningMainForm);
			AnalysisApplication analysisApplication = spawningMainForm.AnalysisApplication;
			AnalysisView analysisView = analysisApplication.AddAnalysisView(spawningMainForm.AnalysisView.DocumentView);
			if (page != null)
			{
				using (AnalysisView.BeginUse(analysisView))
				{
					analysisApplication.Document.PageManager.ActivePage = page;
				}
			}
			MainForm mainForm = new MainForm(spawningMainForm, analysisApplication, analysisView);
			mainForm.Show();
		}

		/// <summary>
		/// Closes the context menus that are open on any main window.
		/// </summary>
		public static void CloseAllContextMenus()
		{
			Singleton.ForEach(mainForm => CloseContextMenus(mainForm));
		}

		private static void CloseContextMenus(Control control)
		{
			if (control.ContextMenuStrip != null && control.ContextMenuStrip.Visible)
			{
				control.ContextMenuStrip.Close();
			}
			foreach (Control child in control.Controls)
			{
				CloseContextMenus(child);
			}
		}
	}
}
