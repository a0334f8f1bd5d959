using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;
using EltenoServer;
using Xunit;

namespace Elteno.Dxp.Loader.Tests
{
	/// <summary>
	/// Sets up the process-wide HTTP clients of the desktop client once, as the loader does before
	/// logging in.
	/// </summary>
	public sealed class HttpClientFixture : IDisposable
	{
		public HttpClientFixture() => ProgramLoader.CreateHttpClients();

		public void Dispose() => EltenoHttpClient.DisposeGlobalResources();
	}

	public partial class LoaderTests : IClassFixture<HttpClientFixture>
	{
		private static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private static LoginInfo LoginTo(StandInServer server, string user, string password)
		{
			LoginInfo login = LoginInfo.CreateAndDownloadManifest(server.Address);
			login.Identity = new SerializableIdentity(user, null, password, AuthenticationScheme.Basic);
			return login;
		}

		[Fact]
		public void Login_WithTheRightCredentials_SignsInAndIsGrantedNoLicence()
		{
			using (var server = new StandInServer(FreePort(), "analyst", "s3cret"))
			{
				LoginInfo login = LoginTo(server, "analyst", "s3cret");

				LoginResult result = ProgramLoader.Login(login, out EltenoPrincipal principal, out LoginError error);

				Assert.True(result == LoginResult.Login, error?.Exception?.ToString());
				Assert.Null(error);
				Assert.True(login.Identity.IsAuthenticated);
				Assert.Equal("analyst@EltenoServer", principal.EltenoIdentity.Name);
				// The stand-in's licence answer grants nothing.
				Assert.Empty(principal.GetAndClearTemporaryLicenseCacheData());
				Assert.Null(login.UserLicenseName);
			}
		}

		[Fact]
		public void Login_WithAWrongPasswordOrAnUnreachableServer_FailsWithTheLoadersError()
		{
			using (var server = new StandInServer(FreePort(), "analyst", "s3cret"))
			{
				LoginInfo login = LoginTo(server, "analyst", "wrong");

				LoginResult result = ProgramLoader.Login(login, out EltenoPrincipal principal, out LoginError error);

				Assert.Equal(LoginResult.Cancel, result);
				Assert.Null(principal);
				Assert.Equal(Properties.Resources.ErrorMessage_BadCredentials, error.Caption);
				Assert.True(server.RefusedLogins > 0);
				Assert.False(login.Identity.IsAuthenticated);
			}

			Assert.False(LoginInfo.TryCreateAndDownloadManifest(out LoginInfo none, new Uri($"http://127.0.0.1:{FreePort()}/")));
		}

		[Fact]
		public void EditServerForm_AddsTheServerWhoseAddressIsTyped()
		{
			using (var server = new StandInServer(FreePort(), "analyst", "s3cret"))
			using (var form = new EditServerForm(null, false))
			{
				form.Show();
				form.Controls.Find("addressTextBox", true)[0].Text = server.Address.ToString();
				((Button)form.Controls.Find("okButton", true)[0]).PerformClick();

				Assert.Equal(DialogResult.OK, form.DialogResult);
				Assert.Equal("EltenoServer stand-in", form.LoginInfo.Server.DisplayName);
				Assert.Equal(AuthenticationScheme.Basic, form.LoginInfo.Server.Authentication);
			}
		}

		/// <summary>
		/// The login dialog with the stand-in as its saved server, the typed credentials, Log in
		/// clicked; the captions of the message boxes it shows meanwhile.
		/// </summary>
		private static LoginForm LogInThroughTheDialog(StandInServer server, LoginInfoCollection logins, string password, System.Collections.Generic.List<string> errors)
		{
			logins.Add(LoginInfo.CreateAndDownloadManifest(server.Address));
			var form = new LoginForm(logins, null);
			form.Show();
			var closer = new Timer { Interval = 200 };
			closer.Tick += delegate
			{
				foreach (Form open in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
				{
					if (open != form && open.Visible)
					{
						errors.Add(open.Text);
						open.Close();
					}
				}
			};
			closer.Start();
			form.Controls.Find("userNameTextBox", true)[0].Text = "analyst";
			form.Controls.Find("passwordTextBox", true)[0].Text = password;
			((Button)form.Controls.Find("loginButton", true)[0]).PerformClick();
			closer.Stop();
			return form;
		}

		[Fact]
		public void LoginDialog_LogsInToTheChosenServerWithTheTypedCredentials()
		{
			using (var server = new StandInServer(FreePort(), "analyst", "s3cret"))
			{
				var logins = new LoginInfoCollection();
				var errors = new System.Collections.Generic.List<string>();
				using (LoginForm form = LogInThroughTheDialog(server, logins, "s3cret", errors))
				{
					Assert.Empty(errors);
					Assert.Equal(LoginResult.Login, form.Result);
					Assert.Equal("analyst@EltenoServer", form.Principal.EltenoIdentity.Name);
					Assert.Equal(server.Address, form.LoginInfo.Server.Uri);
					// The server's details: its address first.
					Assert.Equal(server.Address.ToString(), ((DataGridView)form.Controls.Find("detailsGrid", true)[0]).Rows[0].Cells[1].Value);
					// The login signed in to is the chosen one that the loader saves.
					Assert.Same(form.LoginInfo, logins.ChosenLogin);
					Assert.True(logins.UserHasPreviouslyLoggedIn);
				}
			}
		}

		[Fact]
		public void LoginDialog_WithAWrongPassword_ShowsTheLoadersErrorAndStaysOpen()
		{
			using (var server = new StandInServer(FreePort(), "analyst", "s3cret"))
			{
				var errors = new System.Collections.Generic.List<string>();
				using (LoginForm form = LogInThroughTheDialog(server, new LoginInfoCollection(), "wrong", errors))
				{
					Assert.Equal(new[] { Properties.Resources.ErrorMessage_BadCredentials }, errors);
					Assert.True(server.RefusedLogins > 0);
					Assert.Equal(LoginResult.Cancel, form.Result);
					Assert.Null(form.Principal);
					Assert.True(form.Visible);
				}
			}
		}

		[Fact]
		public void LoginDialog_IsShownWhenForcedOrNoServerIsKnownElseAsTheManifestSays()
		{
			var noArguments = new CommandLineManager(new string[0], null, true);
			Assert.True(ProgramLoader.IsLoginDialogShown(noArguments, null));
			foreach (var (style, shownWithoutUser, shownWithUser) in new[] { ("never", false, false), ("standard", true, false), ("always", true, true) })
			{
				using (var server = new StandInServer(FreePort(), "analyst", "s3cret") { ShowLoginDialog = style })
				{
					LoginInfo saved = LoginInfo.CreateAndDownloadManifest(server.Address);
					var withUser = new CommandLineManager(new[] { "-server", server.Address.ToString(), "-username", "analyst", "-password", "s3cret" }, null, true);
					Assert.Equal(shownWithoutUser, ProgramLoader.IsLoginDialogShown(noArguments, saved));
					Assert.Equal(shownWithUser, ProgramLoader.IsLoginDialogShown(withUser, saved));
					Assert.True(ProgramLoader.IsLoginDialogShown(new CommandLineManager(new[] { "-forceShowLoginDialog" }, null, true), saved));
					// Remembered credentials sign in without the dialog, unless the server always wants it.
					saved.Identity = new SerializableIdentity("analyst", null, "s3cret", AuthenticationScheme.Basic);
					saved.UserAllowsRememberMe = true;
					Assert.Equal(style == "always", ProgramLoader.IsLoginDialogShown(noArguments, saved));
				}
			}
		}

		/// <summary>
		/// The client's own start path (the loader's Program, as the starter calls it, then
		/// StartMain) in a child process, signed in to the stand-in server (which grants no
		/// licence), run once for the start tests: the child prints the main window once it is
		/// shown and what the running client registered, then closes it, which ends the start.
		/// </summary>
		private static readonly Lazy<string> Started = new Lazy<string>(() => StartToTheMainWindow("never", "-username analyst -password s3cret", null));

		[Fact]
		public void Start_SignedInToTheServer_BringsUpTheMainWindow()
		{
			Assert.Contains("main window: ", Started.Value);
		}

		[Fact]
		public void Start_RegistersTheAddInsOfTheModules_WhichTheLicenceStillGates()
		{
			// The modules beside the program (their module.xml) name the add-ins the running client
			// registers: data adapters with their dialogs, the automation framework with its tasks
			// and the Job Builder tool, the DALDATRO service on the engine stand-in beside the program
			// with its Tools item. The stand-in server's licence grants none of the adapters.
			string text = Started.Value;
			Assert.True(text.Contains("adapters: "), "nothing registered: " + Summary(text));
			string adapters = Line(text, "adapters: ");
			Assert.Contains("PostgreSqlAdapterFactory", adapters);
			Assert.Contains("SqlServerAdapterFactory", adapters);
			Assert.Contains("SapBwAdapterFactory", adapters);
			Assert.Equal("0", Line(text, "licensed adapters: "));
			Assert.Contains("JobBuilderTool", Line(text, "tools: "));
			Assert.Contains("ExportImage", Line(text, "tasks: "));
			Assert.Equal("DALDATROManagerImpl", Line(text, "daldatro: "));
			Assert.Contains("DALDATROTools", Line(text, "tools: "));
		}

		[Fact]
		public void Start_RunsAPythonScriptThroughTheClientsScriptService()
		{
			// The script engines (036, 055) come from the ScriptSupport module; under Mono both bind
			// to the IronPython 3.4.2 that the build references, so scripts run as Python 3.
			string text = Started.Value;
			Assert.Equal("42", Line(text, "script 2.0.2: "));
			Assert.Equal("42", Line(text, "script 2.7: "));
		}

		private static string Line(string output, string prefix)
		{
			string line = output.Split('\n').FirstOrDefault(l => l.StartsWith(prefix, StringComparison.Ordinal));
			return line?.Substring(prefix.Length).TrimEnd('\r');
		}

		[Fact]
		public void Start_WithoutAUserOnTheCommandLine_LogsInThroughTheLoginDialog()
		{
			// The stand-in's default manifest leaves the dialog to the client (standard): with -server
			// alone the loader shows it, the user types the credentials and the start goes on to the
			// main window; the login is saved in the user's settings (a home of its own here).
			string home = Path.Combine(Path.GetTempPath(), "loader-login-" + Guid.NewGuid().ToString("N"));
			try
			{
				string output = StartToTheMainWindow(null, "", home);
				Assert.Contains("dialog: " + Properties.Resources.LoginText + " -> analyst", output);
				Assert.Single(Directory.GetFiles(home, LoginInfoCollection.PreferredFilename, SearchOption.AllDirectories));
			}
			finally
			{
				Directory.Delete(home, true);
			}
		}

		/// <summary>
		/// Runs the start in a child process against a stand-in whose manifest shows the login
		/// dialog as <paramref name="showLoginDialog"/> says (null: the stand-in's default), and
		/// checks that the main window came up; gives the child's output.
		/// </summary>
		private static string StartToTheMainWindow(string showLoginDialog, string loginArguments, string home)
		{
			using (var server = new StandInServer(FreePort(), "analyst", "s3cret"))
			{
				if (showLoginDialog != null)
					server.ShowLoginDialog = showLoginDialog;
				string exe = typeof(StarterChild).Assembly.Location;
				string folder = Path.GetDirectoryName(exe);
				// The client's web server serves its pages from WebView beside the program.
				Directory.CreateDirectory(Path.Combine(folder, "WebView"));
				string arguments = "\"" + exe + "\" --main-window -server " + server.Address + " " + loginArguments;
				var start = new ProcessStartInfo("mono", arguments)
				{
					UseShellExecute = false,
					RedirectStandardOutput = true,
					WorkingDirectory = folder
				};
				start.EnvironmentVariables["MONO_IOMAP"] = "all";
				if (home != null)
					start.EnvironmentVariables["HOME"] = home;
				using (Process child = Process.Start(start))
				{
					var output = new System.Text.StringBuilder();
					child.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
					child.BeginOutputReadLine();
					bool exited = child.WaitForExit(240000);
					if (!exited)
						child.Kill();
					child.WaitForExit();
					string text;
					lock (output) text = output.ToString();
					Assert.True(exited, "the start did not end: " + Summary(text));
					Assert.True(text.Contains("main window: "), "no main window: " + Summary(text));
					Assert.Contains("closed", text);
					Assert.Equal(0, child.ExitCode);
					return text;
				}
			}
		}

		/// <summary>
		/// File &gt; Save As clicked in the running client's main window as its web page clicks it (a
		/// POST to the client's own web server, queued to the main window): the analysis of an opened
		/// data file is written to the file named in the save dialog, and opens again with its data.
		/// </summary>
		[Fact]
		public void SaveAs_ClickedInTheMainWindowsPage_WritesTheAnalysis()
		{
			string folder = Path.Combine(Path.GetTempPath(), "SaveAs-" + Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			string data = Path.Combine(folder, "sales.txt");
			File.WriteAllText(data, "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\nC\t4\r\nB\t5\r\n");
			string target = Path.Combine(folder, "sales.dxp");
			try
			{
				using (var server = new StandInServer(FreePort(), "analyst", "s3cret"))
				{
					string text = RunChild("--save-as \"" + data + "\" \"" + target + "\" -server " + server.Address + " -username analyst -password s3cret");
					Assert.True(text.Contains("saved: "), "not saved: " + Summary(text));
					// The written file opens again with the table's rows.
					Assert.Contains("reopened Category: A,B,A,C,B", text);
					Assert.Contains("reopened Value: 1,2,3,4,5", text);
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		/// <summary>Runs the test assembly's child with <paramref name="arguments"/> and gives its output.</summary>
		private static string RunChild(string arguments)
		{
			string exe = typeof(StarterChild).Assembly.Location;
			string folder = Path.GetDirectoryName(exe);
			Directory.CreateDirectory(Path.Combine(folder, "WebView"));
			var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				WorkingDirectory = folder
			};
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process child = Process.Start(start))
			{
				var output = new System.Text.StringBuilder();
				child.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
				child.BeginOutputReadLine();
				if (!child.WaitForExit(240000))
					child.Kill();
				child.WaitForExit();
				lock (output) return output.ToString();
			}
		}

		/// <summary>The child's own lines and the client's errors, without its debug log.</summary>
		private static string Summary(string output)
		{
			string[] lines = output.Split('\n');
			// A fatal error of the client is followed by the line that names its exception.
			return string.Join(Environment.NewLine, lines.Where((line, i) =>
				line.StartsWith("main window", StringComparison.Ordinal) || line.StartsWith("dialog", StringComparison.Ordinal) ||
				line.StartsWith("opened", StringComparison.Ordinal) || line.StartsWith("saved", StringComparison.Ordinal) ||
				line.StartsWith("reopened", StringComparison.Ordinal) || line.Contains(" ERROR ") ||
				line.StartsWith("closed", StringComparison.Ordinal) || line.Contains(" FATAL ") || (i > 0 && lines[i - 1].Contains(" FATAL "))).Take(20));
		}

		[Fact]
		public void Program_RefusesAStarterBelow27()
		{
			// 2.6, and the overload without a version (taken as 2.2): the error dialog, then exit -1.
			foreach (string version in new[] { "2.6", null })
			{
				string exe = typeof(StarterChild).Assembly.Location;
				var start = new ProcessStartInfo("mono", "\"" + exe + "\"" + (version == null ? "" : " " + version))
				{
					UseShellExecute = false,
					RedirectStandardOutput = true,
					WorkingDirectory = Path.GetDirectoryName(exe)
				};
				using (Process child = Process.Start(start))
				{
					string output = child.StandardOutput.ReadToEnd();
					Assert.True(child.WaitForExit(60000));
					Assert.Equal(255, child.ExitCode);
					Assert.Contains("dialog: " + Properties.Resources.ErrorCaption_StarterVersionMismatch, output);
					Assert.DoesNotContain("accepted", output);
				}
			}
		}
	}
}
