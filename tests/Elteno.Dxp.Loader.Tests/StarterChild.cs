using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Elteno.Dxp.Loader.Tests
{
	/// <summary>
	/// Run in a child process by the starter-version test: creates the loader's Program as a
	/// starter of the given version would, closes the error dialog it shows (printing its
	/// caption) and lets the loader end the process.
	/// </summary>
	internal static class StarterChild
	{
		/// <summary>The type of the client's main window.</summary>
		internal const string MainFormTypeName = "Elteno.Dxp.Forms.MainForm";

		[STAThread]
		private static int Main(string[] args)
		{
			if (args.Length > 0 && args[0] == "--main-window")
				return StartToMainWindow(args.Skip(1).ToArray());
			if (args.Length > 0 && args[0] == "--save-as")
				return SaveAsChild.Run(args[1], args[2], args.Skip(3).ToArray());

			Timer closer = new Timer { Interval = 500 };
			closer.Tick += delegate
			{
				foreach (Form form in new List<Form>(System.Windows.Forms.Application.OpenForms.Cast()))
				{
					Console.WriteLine("dialog: " + form.Text);
					form.Close();
				}
			};
			closer.Start();

			Type program = typeof(LoginResult).Assembly.GetType("Elteno.Dxp.Loader.Program", true);
			object[] arguments = args.Length == 0
				? new object[] { new string[0], null, false, new List<string>(), null, null }
				: new object[] { new string[0], null, new Version(args[0]), false, new List<string>(), null, null };
			Activator.CreateInstance(program, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, arguments, null);
			Console.WriteLine("accepted");
			return 0;
		}

		/// <summary>
		/// Starts the client as the starter does (the loader's Program with the command line) and,
		/// once its main window is up, prints "main window: " with its title and the types of its
		/// controls, then closes it, which ends the client's message loop and the start.
		/// </summary>
		private static int StartToMainWindow(string[] commandLine)
		{
			// The client's own log (errors and worse) goes to the console, so a failed start says why.
			Type configurator = Type.GetType("log4net.Config.BasicConfigurator, log4net", true);
			configurator.GetMethod("Configure", Type.EmptyTypes).Invoke(null, null);
			bool seen = false;
			var shown = new HashSet<Form>();
			Timer watcher = new Timer { Interval = 500 };
			watcher.Tick += delegate
			{
				foreach (Form form in new List<Form>(System.Windows.Forms.Application.OpenForms.Cast()))
				{
					// The connect prompt is answered where it shows (TrustTheServerWhenAsked).
					if (form.GetType().FullName == "Elteno.Dxp.Loader.ConfirmUnknownServerDialog")
						continue;
					if (form.GetType().FullName != MainFormTypeName && form.Visible && !form.GetType().Name.Contains("Splash") && shown.Add(form))
					{
						// Any other window (an error the start ran into) is reported with its texts
						// and closed, so the start ends instead of waiting for a user.
						Console.WriteLine("dialog: " + form.Text + ": " + string.Join(" | ", Texts(form)));
						Console.Out.Flush();
						form.BeginInvoke((Action)form.Close);
					}
					if (seen || form.GetType().FullName != MainFormTypeName || !form.Visible)
						continue;
					seen = true;
					Console.WriteLine("main window: " + form.Text);
					Console.WriteLine("controls: " + string.Join(", ", form.Controls.Cast<Control>().Select(c => c.GetType().Name)));
					try
					{
						PrintRegistered(form);
					}
					catch (Exception e)
					{
						// What is missing is reported; the main window still closes.
						Console.WriteLine("not registered: " + e.GetBaseException().Message);
					}
					Console.Out.Flush();
					form.Close();
				}
			};
			watcher.Start();
			TrustTheServerWhenAsked();
			TypeIntoTheLoginDialog();

			Type program = typeof(LoginResult).Assembly.GetType("Elteno.Dxp.Loader.Program", true);
			Activator.CreateInstance(program, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
				new object[] { commandLine, null, new Version(2, 7, 0, 0), true, new List<string> { AppDomain.CurrentDomain.BaseDirectory }, null, null }, null);
			watcher.Stop();
			Console.WriteLine("closed");
			Console.Out.Flush();
			return seen ? 0 : 1;
		}

		/// <summary>
		/// The connect prompt shows on the splash's thread while the loader's thread waits for it: a
		/// thread of its own watches for it and, on the dialog's thread, trusts the server the command
		/// line names (the stand-in on 127.0.0.1), once.
		/// </summary>
		internal static void TrustTheServerWhenAsked()
		{
			new System.Threading.Thread(() =>
			{
				while (true)
				{
					System.Threading.Thread.Sleep(300);
					Form confirm = VisibleForm("ConfirmUnknownServerDialog");
					if (confirm == null)
						continue;
					confirm.Invoke((Action)(() =>
					{
						Console.WriteLine("dialog: " + confirm.Text + " -> Yes");
						confirm.DialogResult = DialogResult.Yes;
					}));
					return;
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// The visible form of the type named, or null; read from a thread other than the forms'.
		/// </summary>
		private static Form VisibleForm(string typeName)
		{
			try
			{
				return new List<Form>(System.Windows.Forms.Application.OpenForms.Cast()).FirstOrDefault(f => f.GetType().Name == typeName && f.Visible);
			}
			catch (InvalidOperationException)
			{
				// A form opened or closed while the forms were read: the next look finds it.
				return null;
			}
		}

		/// <summary>
		/// The login dialog shows on the splash's thread while the loader's thread waits for it: a
		/// thread of its own watches for it and, on the dialog's thread, types the stand-in's user
		/// and password and clicks Log in, once.
		/// </summary>
		private static void TypeIntoTheLoginDialog()
		{
			new System.Threading.Thread(() =>
			{
				while (true)
				{
					System.Threading.Thread.Sleep(300);
					Form login = VisibleForm("LoginForm");
					if (login == null)
						continue;
					login.Invoke((Action)(() =>
					{
						Console.WriteLine("dialog: " + login.Text + " -> analyst");
						login.Controls.Find("userNameTextBox", true)[0].Text = "analyst";
						login.Controls.Find("passwordTextBox", true)[0].Text = "s3cret";
						((Button)login.Controls.Find("loginButton", true)[0]).PerformClick();
					}));
					return;
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Prints what the running client (the main window's application) registered from its
		/// modules: the data adapters, how many of them the licence grants, the tools, the
		/// automation tasks and the DALDATRO service; then what a script prints, run through the
		/// client's script service in each IronPython version.
		/// </summary>
		private static void PrintRegistered(Form mainForm)
		{
			const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			object application = mainForm.GetType().GetField("analysisApplication", Members).GetValue(mainForm);
			Func<string, object> service = name => application.GetType().GetMethod("GetService", new[] { typeof(Type) }).Invoke(application, new object[] { Type.GetType(name, true) });
			Func<object, string, object> get = (target, name) => target.GetType().GetProperty(name, Members).GetValue(target);
			Func<object, string> types = items => string.Join(", ", ((System.Collections.IEnumerable)items).Cast<object>().Select(item => item.GetType().Name));

			object adapters = service("Elteno.Dxp.Data.Access.Adapters.GlobalDataAdapterRegistry, Elteno.Dxp.Data");
			Console.WriteLine("adapters: " + types(get(adapters, "DataAdapterFactories")));
			object licensed = adapters.GetType().GetMethod("GetLicensedDataAdapterFactories", Members)
				.Invoke(adapters, new[] { service("Elteno.Dxp.Framework.License.LicenseManager, Elteno.Dxp.Framework") });
			Console.WriteLine("licensed adapters: " + ((System.Collections.ICollection)licensed).Count);
			Console.WriteLine("tools: " + types(get(service("Elteno.Dxp.Application.ToolRegistry, Elteno.Dxp.Application"), "AllTools")));
			Console.WriteLine("tasks: " + types(get(service("Elteno.Dxp.Automation.Framework.TaskRegistry, Elteno.Dxp.Automation"), "Tasks")));
			Console.WriteLine("daldatro: " + service("TIBCO.DALDATRO.DALDATROManager, TIBCO.DALDATRO")?.GetType().Name);

			object scripts = service("Elteno.Dxp.Application.Scripting.ScriptService, Elteno.Dxp.Application");
			Type languageType = Type.GetType("Elteno.Dxp.Application.Scripting.ScriptLanguage, Elteno.Dxp.Application", true);
			foreach (object language in (System.Collections.IEnumerable)languageType.GetProperty("AllIronPythonVersions").GetValue(null))
			{
				using (var output = new System.IO.MemoryStream())
				{
					// Python 3: sys.version_info[0] is 3.
					scripts.GetType().GetMethod("ExecuteForDebugging", Members).Invoke(scripts,
						new object[] { "import sys\nprint(sys.version_info[0] * 14)", language, new Dictionary<string, object>(), output });
					Console.WriteLine("script " + get(language, "DisplayVersion") + ": " + System.Text.Encoding.UTF8.GetString(output.ToArray()).Trim());
				}
			}
		}

		private static IEnumerable<string> Texts(Control control)
		{
			foreach (Control child in control.Controls)
			{
				if (!string.IsNullOrEmpty(child.Text))
					yield return child.Text;
				foreach (string text in Texts(child))
					yield return text;
			}
		}

		private static IEnumerable<Form> Cast(this FormCollection forms)
		{
			foreach (Form form in forms)
				yield return form;
		}
	}
}
