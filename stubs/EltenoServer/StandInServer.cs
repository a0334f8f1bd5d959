// A stand-in for the analysis server (not rebuilt here), written from the calls of the client's
// server classes (138 ManifestReader, LoginResponse, the SOAP clients). It listens on 127.0.0.1
// only and answers: the server manifest (username-and-password sign-in), the ping, the sign-in
// ("/elteno/rest/user/v1/me", checked against the names and passwords of the users of its user
// directory, which opens a session named by a cookie that lets the later calls through), the
// library, the attachment servlet and the preferences (StandInServer.Library.cs), the information
// model (StandInServer.InformationModel.cs), the user directory (StandInServer.UserDirectory.cs),
// and every other SOAP call under /elteno/ws/ with an empty answer. Its licence answers
// grant nothing: the sign-in sends an empty licence table, and LicenseService calls answer empty
// lists.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace EltenoServer
{
	/// <summary>
	/// The stand-in server: start it with a port and its first user, stop it with Dispose.
	/// </summary>
	public sealed partial class StandInServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly Thread thread;
		// The sessions of signed-in users (the id of each session's user), named by the cookie the
		// sign-in set (as the server's session cookie lets the client's later calls through without
		// the password).
		private readonly System.Collections.Generic.Dictionary<string, Guid> sessions = new System.Collections.Generic.Dictionary<string, Guid>();
		private const string SessionCookie = "JSESSIONID";

		public StandInServer(int port, string userName, string password)
		{
			CreateDirectory(userName, password);
			Address = new Uri("http://127.0.0.1:" + port + "/");
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/elteno/");
			listener.Start();
			thread = new Thread(Serve) { IsBackground = true, Name = "EltenoServer" };
			thread.Start();
		}

		/// <summary>The address to give the client (its -server argument or saved server).</summary>
		public Uri Address { get; }

		/// <summary>When the client shows its login dialog, as the manifest says: standard (the default, as a server that signs in with user name and password), always or never.</summary>
		public string ShowLoginDialog { get; set; } = "standard";

		/// <summary>How many sign-ins were refused for wrong credentials.</summary>
		public int RefusedLogins { get; private set; }

		public void Dispose()
		{
			listener.Close();
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}

				try
				{
					Answer(context);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("EltenoServer: " + ex.Message);
					try { context.Response.Abort(); } catch (Exception) { }
				}
			}
		}

		private void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath.TrimEnd('/');
			Console.WriteLine("EltenoServer: " + context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
			if (AnswerJobs(context, path) || AnswerDeployment(context))
				return;
			if (path == "/elteno/manifest")
			{
				Send(context, 200, "text/xml; charset=utf-8", Manifest());
			}
			else if (path == "/elteno/serverstatus")
			{
				Send(context, 200, "text/plain", "OK");
			}
			else if (path == "/elteno/rest/user/v1/me")
			{
				if (Authorized(context, out Guid user))
					Send(context, 200, "application/json; charset=utf-8", MeAnswer(user));
			}
			else if (path.StartsWith("/elteno/ws/", StringComparison.Ordinal) && context.Request.HttpMethod == "POST")
			{
				string body;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					body = reader.ReadToEnd();
				if (Authorized(context, out Guid user))
				{
					string answer;
					try
					{
						answer = LibraryOrPreferenceAnswer(body) ?? UserDirectoryAnswer(body, user) ?? EmptySoapAnswer(body);
					}
					catch (InformationModelFault fault)
					{
						Send(context, 500, "text/xml; charset=utf-8", Fault(fault));
						return;
					}
					catch (UserDirectoryFault fault)
					{
						Send(context, 500, "text/xml; charset=utf-8", Fault(fault));
						return;
					}
					Send(context, 200, "text/xml; charset=utf-8", answer);
				}
			}
			else if (path == AttachmentServletPath)
			{
				if (Authorized(context))
					AnswerAttachmentServlet(context);
			}
			else
			{
				Send(context, 404, "text/plain", "Not found");
			}
		}

		/// <summary>
		/// The manifest of a server of technical version 40.1 that signs in with user name and
		/// password and lets the client remember them; no offline use.
		/// </summary>
		private string Manifest()
		{
			return "<manifest><server-info><version>40.1</version><product-version>14.0.0</product-version><display-name>EltenoServer stand-in</display-name>" +
				"<authentication-modes><username-and-password/></authentication-modes></server-info>" +
				"<client-login><allow-save-information>True</allow-save-information><offline-days-permitted>0</offline-days-permitted>" +
				"<show-login-dialog>" + ShowLoginDialog + "</show-login-dialog></client-login></manifest>";
		}

		/// <summary>True when the request is a signed-in user's, as the overload below tells.</summary>
		private bool Authorized(HttpListenerContext context)
		{
			return Authorized(context, out Guid _);
		}

		/// <summary>
		/// True when the request carries the session of a user of the directory, or a user's name
		/// and password (HTTP Basic), <paramref name="user"/> then being the user's id; otherwise
		/// answers 401 with a Basic challenge.
		/// </summary>
		private bool Authorized(HttpListenerContext context, out Guid user)
		{
			Cookie session = context.Request.Cookies[SessionCookie];
			if (session != null)
			{
				lock (sessions)
				{
					if (sessions.TryGetValue(session.Value, out user) && IsUser(user))
						return true;
				}
			}

			string header = context.Request.Headers["Authorization"];
			if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
			{
				string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
				// The user signs in by name, or by the qualified name the sign-in hands back (as the
				// client's downloads send it).
				int colon = pair.IndexOf(':');
				if (colon >= 0 && SignIn(pair.Substring(0, colon), pair.Substring(colon + 1), out user))
				{
					string id = Guid.NewGuid().ToString("N");
					lock (sessions)
						sessions.Add(id, user);
					context.Response.AppendCookie(new Cookie(SessionCookie, id, "/elteno"));
					return true;
				}
				RefusedLogins++;
			}

			user = Guid.Empty;
			context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"EltenoServer\"");
			Send(context, 401, "text/plain", "Unauthorized");
			return false;
		}

		/// <summary>
		/// Answers a SOAP call with its response element and nothing in it: no licences, no items.
		/// </summary>
		private static string EmptySoapAnswer(string requestBody)
		{
			Match operation = Regex.Match(requestBody, @"<(?:\w+:)?Body[^>]*>\s*<(?:(\w+):)?(\w+)([^>]*)>", RegexOptions.Singleline);
			string name = operation.Success ? operation.Groups[2].Value : "unknown";
			Match ns = Regex.Match(operation.Success ? operation.Groups[3].Value : string.Empty, "xmlns(?::\\w+)?=\"([^\"]*)\"");
			if (!ns.Success && operation.Success && operation.Groups[1].Success)
				ns = Regex.Match(requestBody, "xmlns:" + operation.Groups[1].Value + "=\"([^\"]*)\"");
			string nsAttribute = ns.Success ? " xmlns=\"" + ns.Groups[1].Value + "\"" : string.Empty;
			return "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><" + name + "Response" + nsAttribute + "/></s:Body></s:Envelope>";
		}

		private static void Send(HttpListenerContext context, int status, string contentType, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}
}
