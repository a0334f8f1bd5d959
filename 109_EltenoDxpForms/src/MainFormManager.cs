using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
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
		private RichAnalysisApplication application;
		private ApplicationContext messageLoopContext;

		private MainFormManager()
		{
		}

		/// <summary>
		/// The one manager of the process.
		/// </summary>
		public static MainFormManager Singleton { get; } = new MainFormManager();

		/// <summary>
		/// Raised on the UI thread when the last main window has closed and the message loop of
		/// <see cref="Run"/> is ending.
		/// </summary>
		public event EventHandler ThreadExiting;

		/// <summary>
		/// Binds the process's manager to the application and returns it; <see cref="Singleton"/>
		/// returns the same manager.
		/// </summary>
		public static MainFormManager CreateSingleton(RichAnalysisApplication application)
		{
			Robustness.ValidateArgumentNotNull("application", application);
			Singleton.application = application;
			return Singleton;
		}

		/// <summary>
		/// Creates the first main window of the application on its current analysis view, builds
		/// its application web view and shows it.
		/// </summary>
		public static MainForm CreateInitialMainForm(RichAnalysisApplication application, AnalysisServiceRegistry analysisServices, ServiceFactory serviceFactory, AddInManager addInManager)
		{
			Robustness.ValidateArgumentNotNull("application", application);
			// At start no view exists yet: an unattached one is added (no document is open).
			AnalysisView analysisView = AnalysisView.Current ?? application.AnalysisViews.FirstOrDefault() ?? application.AddAnalysisView(null);
			// The window's services (menus, web views) are those of its analysis view, so the view
			// is in use while its services are created and the window is built.
			using (AnalysisView.BeginUse(analysisView))
			{
				if (analysisView.ServiceRegistry == null)
				{
					analysisView.CreateServiceRegistry(analysisServices, serviceFactory, addInManager);
				}
				MainForm mainForm = new MainForm(null, application, analysisView);
				mainForm.BuildApplicationWebView();
				mainForm.Show();
				return mainForm;
			}
		}

		/// <summary>
		/// Runs the message loop of the UI thread until the last main window has closed.
		/// </summary>
		public void Run()
		{
			if (mainForms.Count == 0)
			{
				return;
			}

			messageLoopContext = new ApplicationContext();
			System.Windows.Forms.Application.Run(messageLoopContext);
			messageLoopContext = null;
		}

		/// <summary>
		/// Closes all main windows, which ends the message loop of <see cref="Run"/>.
		/// </summary>
		public void Exit()
		{
			ForEach(mainForm => mainForm.Close());
		}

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
			if (mainForms.Count == 0 && messageLoopContext != null)
			{
				ThreadExiting?.Invoke(this, EventArgs.Empty);
				messageLoopContext.ExitThread();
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
