using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using log4net;
using Elteno.Dxp.Framework.HttpClient;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.HttpClient.WinHttp
{
	/// <summary>
	/// Provides WinHTTP support.
	/// </summary>
	[FriendVisible(true)]
	internal sealed class WinHttpClient : NativeHttpClient
	{
		#region Fields

		private static readonly ILog Log = LogManager.GetLogger(typeof(WinHttpClient));
		/// <summary>
		/// Read once per process from settings, so a change to the setting takes effect only after
		/// a restart.
		/// </summary>
		private static readonly bool WinHttpHttpDecodingEnabled = Settings.Default.WinHttp_HttpDecodingEnabled;

		/// <summary>
		/// Holds the status callback delegate for the lifetime of the process so that native code
		/// always calls a live delegate.
		/// </summary>
		private static readonly NativeMethods.StatusCallback StatusCallbackDelegate = WinHttpStatusCallback;

		/// <summary>
		/// Null until the setter runs; while null, CreateCore attaches no certificate to any
		/// request.
		/// </summary>
		private X509Certificate clientCertificate;

		#endregion Fields

		/// <summary>
		/// Opens an instance of a HTTP client.
		/// </summary>
		/// <returns>The handle of the open client instance.</returns>
		/// <exception cref="NotSupportedException">If WinHTTP is not supported on this platform.</exception>
		protected override IntPtr OpenSession()
		{
			if (!NativeMethods.WinHttpCheckPlatform())
			{
				throw new NotSupportedException("This platform is NOT supported by WinHTTP.");
			}

			// The session uses the system default proxy and no explicit proxy or bypass list.
			IntPtr session = NativeMethods.WinHttpOpen(ToString(), NativeMethods.AccessType.DefaultProxy, null, null, 0);

			System.Net.SecurityProtocolType tlsVersion = GetTlsVersionFromConfiguration();
			NativeMethods.SecureProtocols selectedProtocols = 0;
			// An unset configuration value (zero) falls back to TLS 1.0, 1.1 and 1.2; SSL 3 is
			// enabled only when configured explicitly.
			if (tlsVersion == default(SecurityProtocolType))
			{
				selectedProtocols = NativeMethods.SecureProtocols.Tls1 | NativeMethods.SecureProtocols.Tls1_1 | NativeMethods.SecureProtocols.Tls1_2;
			}
			else
			{
				// Each configured .NET protocol flag is mapped to its native flag individually,
				// because the two enums use different bit values and cannot be cast.
				if ((tlsVersion & SecurityProtocolType.Ssl3) == SecurityProtocolType.Ssl3)
				{
					selectedProtocols |= NativeMethods.SecureProtocols.Ssl3;
				}

				if ((tlsVersion & SecurityProtocolType.Tls) == SecurityProtocolType.Tls)
				{
					selectedProtocols |= NativeMethods.SecureProtocols.Tls1;
				}

				if ((tlsVersion & SecurityProtocolType.Tls11) == SecurityProtocolType.Tls11)
				{
					selectedProtocols |= NativeMethods.SecureProtocols.Tls1_1;
				}

				if ((tlsVersion & SecurityProtocolType.Tls12) == SecurityProtocolType.Tls12)
				{
					selectedProtocols |= NativeMethods.SecureProtocols.Tls1_2;
                }
            }


			// The option takes a 4-byte integer, hence the explicit length. If the OS rejects the
			// combination, session creation fails, and the opened session handle is not closed
			// here.
			if (!NativeMethods.WinHttpSetOption(session, NativeMethods.Option.SecureProtocols, BitConverter.GetBytes((int)selectedProtocols), 4))
			{
				throw new HttpException(Localization.FormatInvariant("Could not enable the required TLS 1.2 protocol for secure connections to Elteno Server (option {0}, error {1}) . " +
					"\nTo enable this on Windows Server 2008 R2 see section \"For later versions of Windows\" on https://support.microsoft.com/en-us/kb/245030." +
					"\nFor more information about TLS/SSL settings in windows see https://technet.microsoft.com/en-us/library/dn786418.aspx.",
					selectedProtocols, Marshal.GetLastWin32Error()));
			}

			if (HttpLoggingEnabled)
			{
				Log.Debug("Enable WinHttpSetStatusCallback.");
				// Only secure-failure and request-error notifications are requested, so the
				// callback's default branch handles anything else.
				var result = NativeMethods.WinHttpSetStatusCallback(session, StatusCallbackDelegate, NativeMethods.CallbackFlag.SecureFailure | NativeMethods.CallbackFlag.RequestError, IntPtr.Zero);

				// A null result or one equal to this same callback is not treated as a failure;
				// any other previous callback causes a warning but not an exception.
				if (result != null &&
					result != new NativeMethods.StatusCallback(WinHttpStatusCallback))
				{
					Log.Warn("Failed to set status callback: " + Marshal.GetLastWin32Error());
				}
			}

			return session;
		}

		/// <summary>
		/// Creates a new connection/stream used for handling streams.
		/// </summary>
		/// <param name="sessionHandle">The native handle for the session.</param>
		/// <param name="uri">The URI to connect to.</param>
		/// <returns>The connection/stream wrapper.</returns>
		protected override NativeHttpConnection CreateConnection(IntPtr sessionHandle, Uri uri)
		{
			return new WinHttpConnection(sessionHandle, uri);
		}

		/// <summary>
		/// Ends a connection.
		/// </summary>
		/// <param name="session">The native connection handle.</param>
		/// <returns>True if the session was successfully closed.</returns>
		protected override bool EndSession(IntPtr session)
		{
			return NativeMethods.WinHttpCloseHandle(session);
		}

		/// <summary>
		/// Gets the name of the client performing the requests.
		/// </summary>
		protected override string ClientIdentifier
		{
			get
			{
				// The cache is a static field, so the version string is computed once and shared
				// by every instance.
				if (Identifier == null)
				{
					Identifier = "WinHTTP/" + GetWinHttpVersionString();
				}
				return Identifier;
			}
		}

		/// <summary>
		/// Gets a value indicating whether we are running in interactive mode.
		/// </summary>
		public override bool IsInteractive
		{
			get { return false; }
		}

		private static string Identifier;

		/// <summary>
		/// Gets or sets the client certificate to use.
		/// </summary>
		public X509Certificate ClientCertificate
		{
			get
			{
				return clientCertificate;
			}
			set
			{
				// Null is rejected, so once a certificate is set it cannot be cleared through this
				// property.
				Robustness.ValidateArgumentNotNull("ClientCertificate", value);
				clientCertificate = value;
			}
		}

        /// <summary>
        /// Gets a value indicating whether the client will decode HTTP responses automatically or not.
        /// </summary>
        public override bool HttpDecodingEnabled
        {
            get
            {
                return WinHttpHttpDecodingEnabled;
            }
        }

		/// <summary>
		/// Core method that should create a new WebRequest instance.
		/// </summary>
		/// <param name="uri">The uri to make a request to.</param>
		/// <param name="isInternalRequest">If this is an internal request.</param>
		/// <returns>A new WebRequest instance.</returns>
		protected override WebRequest CreateCore(Uri uri, bool isInternalRequest)
		{
			var webRequest = new WinHttpWebRequest(this, uri);
			// The certificate is attached only when one is set and the request is internal;
			// external requests never get it.
			if ((clientCertificate != null) & isInternalRequest)
			{
				webRequest.ClientCertificates = new X509CertificateCollection(new[] { clientCertificate });
			}
			else if (Log.IsDebugEnabled)
			{
				Log.DebugFormat("Not adding client certificate to {0} ({1}, {2}).", uri, clientCertificate != null, isInternalRequest);
			}

			return webRequest;
		}

		/// <summary>
		/// Returns the loaded winhttp.dll file version as four dotted parts, for example
		/// "6.1.7601.23375", or an empty string when the module is not found or its version cannot
		/// be read.
		/// </summary>
		private static string GetWinHttpVersionString()
		{
			// winhttp is already loaded with current process since its referenced within NativeMethods.
			NativeMethods.WinHttpCheckPlatform();

			using (var process = Process.GetCurrentProcess())
			{
				foreach (ProcessModule module in process.Modules)
				{
					if (module.FileName.EndsWith(@"winhttp.dll", StringComparison.OrdinalIgnoreCase))
					{
						try
						{
							FileVersionInfo textVersionInfo = FileVersionInfo.GetVersionInfo(module.FileName);
							return Localization.FormatInvariant("{0}.{1}.{2}.{3}", textVersionInfo.FileMajorPart, textVersionInfo.FileMinorPart, textVersionInfo.FileBuildPart, textVersionInfo.FilePrivatePart);
						}
						catch (IOException)
						{
							// An IO failure stops the search, and the method returns an empty
							// version instead of throwing.
							break;
						}
					}
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Called by the native stack for the events registered in OpenSession; every failure is
		/// logged and nothing is thrown back into native code.
		/// </summary>
		private static void WinHttpStatusCallback(IntPtr internetHandle, IntPtr context, NativeMethods.CallbackStatus callbackStatus, IntPtr statusInformation, int statusInformationLength)
		{
			Log.Debug("Status callback: " + callbackStatus);

			switch (callbackStatus)
			{
				case NativeMethods.CallbackStatus.SecureFailure:
					// Any other length is ignored without logging, so a pointer that is not 4
					// bytes long is never read.
					if (statusInformationLength == 4) // Status information is specified to be 4 bytes for this callback.
					{
						var msg = new StringBuilder();
						// Several flags can be set at once, so each check below adds its own line
						// to one combined message.
						var errorFlag = (NativeMethods.CallbackSecureFailureFlag)(uint)Marshal.ReadInt32(statusInformation);

						msg.AppendLine(string.Format("Error when executing a request using TLS ({0}):", errorFlag));

						if ((errorFlag & NativeMethods.CallbackSecureFailureFlag.CertRevFailed) != 0)
						{
							msg.AppendLine("WINHTTP_CALLBACK_STATUS_FLAG_CERT_REV_FAILED: Certification revocation checking has been enabled, but the revocation check failed to verify whether a certificate has been revoked." +
								"The server used to check for revocation might be unreachable.");
						}
						if ((errorFlag & NativeMethods.CallbackSecureFailureFlag.InvalidCert) != 0)
						{
							msg.AppendLine("WINHTTP_CALLBACK_STATUS_FLAG_INVALID_CERT: SSL certificate is invalid.");
						}
						if ((errorFlag & NativeMethods.CallbackSecureFailureFlag.CertRevoked) != 0)
						{
							msg.AppendLine("WINHTTP_CALLBACK_STATUS_FLAG_CERT_REVOKED: SSL certificate was revoked.");
						}
						if ((errorFlag & NativeMethods.CallbackSecureFailureFlag.InvalidCa) != 0)
						{
							msg.AppendLine("WINHTTP_CALLBACK_STATUS_FLAG_INVALID_CA: The function is unfamiliar with the Certificate Authority that generated the server's certificate.");
						}
						if ((errorFlag & NativeMethods.CallbackSecureFailureFlag.CertCnInvalid) != 0)
						{
							msg.AppendLine("WINHTTP_CALLBACK_STATUS_FLAG_CERT_CN_INVALID: SSL certificate common name (host name field) is incorrect.");
						}
						if ((errorFlag & NativeMethods.CallbackSecureFailureFlag.CertDateInvalid) != 0)
						{
							msg.AppendLine("WINHTTP_CALLBACK_STATUS_FLAG_CERT_DATE_INVALID: The certificate is expired.");
						}
						if ((errorFlag & NativeMethods.CallbackSecureFailureFlag.SecurityChannelError) != 0)
						{
							msg.AppendLine("WINHTTP_CALLBACK_STATUS_FLAG_SECURITY_CHANNEL_ERROR: The application experienced an internal error loading the SSL libraries.");
						}
						if ((errorFlag & NativeMethods.CallbackSecureFailureFlag.CertUsageWrong) != 0)
						{
							msg.AppendLine("WINHTTP_CALLBACK_STATUS_FLAG_CERT_WRONG_USAGE: Certificate used for wrong purpose.");
						}

						Log.Error(msg.ToString());
						break;
					}
					break;
				case NativeMethods.CallbackStatus.RequestError:
					// The structure is read only when the reported length matches its managed
					// size, which guards against reading past the buffer.
					if (statusInformationLength == Marshal.SizeOf(typeof(NativeMethods.AsyncResult)))
					{
						try
						{
							var asyncResult = (NativeMethods.AsyncResult)Marshal.PtrToStructure(statusInformation, typeof(NativeMethods.AsyncResult));
							Log.Error(string.Format("Status error: {0} ({1})", asyncResult.dwError, asyncResult.dwResult));
						}
						catch (Exception ex)
						{
							// A marshalling failure is logged at Info level so that logging never
							// breaks the request.
							Log.Info("Could not read error information.", ex);
						}
					}
					break;
				default:
					Log.Info("Unexpected callback type:" + callbackStatus);
					break;
			}
		}

		/// <summary>
		/// Has no effect: this client keeps no browser session state.
		/// </summary>
		internal override void EndBrowserSession()
		{

		}
	}
}
