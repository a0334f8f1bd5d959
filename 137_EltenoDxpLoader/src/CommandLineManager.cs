/*
 * Parses the process's command-line arguments once into a database of switches and arguments, then
 * answers questions about them through properties and turns the server, area and credential
 * switches into a login entry. The constructor builds every switch with its typed argument parser
 * and registers them all with one parser, along with a list for unnamed arguments. Outside unit
 * tests it shows an error dialog and exits on a parse failure, or prints help or usage and exits.
 * TryCreateLoginInfoFromSpecifiedArguments reads server data through
 * TryExtractServerInformationFromCommandLine and may ask the user to confirm an unknown server. It
 * then picks a saved login through TryGetBestMatchingServer or downloads a manifest for a new one,
 * and declining the confirmation makes StartupUri return null from then on.
 */
namespace Elteno.Dxp.Loader
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Windows.Forms;
	using Elteno.Dxp.Framework.Library;
	using Elteno.Dxp.Framework.Login;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.CommandLine;
	using Elteno.Dxp.Internal.Diagnostics;
	using Elteno.Dxp.Internal.WinForms;
	using Elteno.Dxp.Loader.Properties;
	using Elteno.Dxp.Services;
	
	/// <summary>
	/// Each switch and argument is kept as a field so the properties can query the parsed database
	/// with the same instances that were handed to the parser.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class CommandLineManager
	{
		
private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CommandLineManager));
		
/// <summary>
/// Set only by a successful parse. In unit-test mode a parse failure is logged and this field stays
/// null.
/// </summary>
private readonly CommandLineDatabase commandLineDb;
		
private readonly Switch offlineSwitch;
		
private readonly Switch enablePerformanceCountersSwitch;
		
private readonly Switch serverSwitch;
		
private readonly Switch serverAreaSwitch;
		
private readonly Switch usernameSwitch;
		
private readonly Switch passwordSwitch;
		
[Obsolete]
private readonly Switch ticketSwitch;
		
private readonly Switch forceLoginSwitch;
		
private readonly Switch traceLogging;
		
private readonly Switch debugLoggingSwitch;
		
private readonly Switch debugFolderSwitch;
		
private readonly Switch disableUpdatesSwitch;
		
private readonly Switch acceptUpdatesSwitch;
		
private readonly Switch loadAllModulesSwitch;
		
private readonly Switch serverlessSwitch;
		
private readonly Switch uriSwitch;
		
private readonly Switch fileSwitch;
		
private readonly Switch qualificationExportSwitch;
		
private readonly Switch applicationProfilerSwitch;
		
private readonly Switch cultureSwitch;
		
private readonly Switch bootstrapLoaderSwitch;
		
private readonly Switch highDpiSwitch;
		
private readonly RequiredSwitchArgument<Uri> serverArgument;
		
private readonly RequiredSwitchArgument<string> serverAreaArgument;
		
private readonly RequiredSwitchArgument<string> usernameArgument;
		
private readonly RequiredSwitchArgument<string> passwordArgument;
		
[Obsolete]
private readonly RequiredSwitchArgument<Guid> ticketArgument;
		
private readonly RequiredSwitchArgument<string> fileArgument;
		
private readonly RequiredSwitchArgument<string> qualificationExportPathArgument;
		
private readonly RequiredSwitchArgument<string> applicationProfilerConfigPathArgument;
		
private readonly RequiredSwitchArgument<string> uriArgument;
		
private readonly RequiredSwitchArgument<string> cultureArgument;
		
private readonly ArgumentList<DirectoryInfo> debugFolderArgument;
		
private readonly ArgumentList<string> anonymousArguments;
		
/// <summary>
/// Set when the user declines an unknown server in TryCreateLoginInfoFromSpecifiedArguments. From
/// then on StartupUri returns null even though the uri switch was given.
/// </summary>
private bool ignoreUriSwitch;
		
/// <summary>
/// When unitTest is true, parse errors are only logged and the help, usage and exit handling is
/// skipped. Parent owns the error dialog shown on a parse failure.
/// </summary>
public CommandLineManager(string[] commandLineArguments, IWin32Window parent = null, bool unitTest = false)
		{
			Switch questionMarkSwitch = new OptionalSwitch("?", Localization.Format(Resources.CommandLineSwitchHelpDescription));
			Switch helpSwitch = new OptionalSwitch("help", Localization.Format(Resources.CommandLineSwitchHelpDescription));
			Switch usageSwitch = new OptionalSwitch("usage", Localization.Format(Resources.CommandLineSwitchUsageDescription));

			serverArgument = new RequiredSwitchArgument<Uri>("server", new Elteno.Dxp.Internal.Utilities.CommandLine.UriParser());
			serverSwitch = new OptionalSwitch("server", Localization.FormatInvariant(Resources.CommandLineSwitchServer), serverArgument);

			serverAreaArgument = new RequiredSwitchArgument<string>("area", new StringParser());
			serverAreaSwitch = new OptionalSwitch("area", Localization.FormatInvariant(Resources.CommandLineSwitchServerArea), serverAreaArgument);

			usernameArgument = new RequiredSwitchArgument<string>("username", new StringParser());
			// Marked deprecated but still registered, and
			// TryExtractServerInformationFromCommandLine still reads it to build the identity.
			OptionalSwitch deprecatedUsernameSwitch = new OptionalSwitch("username", Localization.FormatInvariant(Resources.CommandLineSwitchUsername), usernameArgument);
			deprecatedUsernameSwitch.IsDeprecated = true;
			usernameSwitch = deprecatedUsernameSwitch;

			passwordArgument = new RequiredSwitchArgument<string>("password", new StringParser());
			OptionalSwitch deprecatedPasswordSwitch = new OptionalSwitch("password", Localization.FormatInvariant(Resources.CommandLineSwitchPassword), passwordArgument);
			deprecatedPasswordSwitch.IsDeprecated = true;
			passwordSwitch = deprecatedPasswordSwitch;

			ticketArgument = new RequiredSwitchArgument<Guid>("ticket", new GuidParser());
			OptionalSwitch hiddenTicketSwitch = new OptionalSwitch("ticket", Localization.FormatInvariant(Resources.CommandLineSwitchTicket), ticketArgument);
			hiddenTicketSwitch.Hidden = true;
			ticketSwitch = hiddenTicketSwitch;

			fileArgument = new RequiredSwitchArgument<string>("file", new StringParser());
			fileSwitch = new OptionalSwitch("file", Localization.FormatInvariant(Resources.CommandLineSwitchFile), fileArgument);

			qualificationExportPathArgument = new RequiredSwitchArgument<string>("qualificationexportpath", new StringParser());
			qualificationExportSwitch = new OptionalSwitch("qualificationexport", Localization.FormatInvariant(Resources.CommandLineSwitchQualificationExport), qualificationExportPathArgument);

			applicationProfilerConfigPathArgument = new RequiredSwitchArgument<string>("applicationprofilerconfigpath", new StringParser());
			applicationProfilerSwitch = new OptionalSwitch("applicationprofiler", Localization.FormatInvariant(Resources.CommandLineSwitchApplicationProfiler), applicationProfilerConfigPathArgument);

			uriArgument = new RequiredSwitchArgument<string>("uri", new StringParser());
			uriSwitch = new OptionalSwitch("uri", Resources.CommandLineSwitchUri, uriArgument);

			cultureArgument = new RequiredSwitchArgument<string>("culture", new StringParser());
			cultureSwitch = new OptionalSwitch("culture", Resources.CommandLineSwitchCulture, cultureArgument);

			offlineSwitch = new OptionalSwitch("offline", Localization.Format(Resources.CommandLineSwitchOffline));
			enablePerformanceCountersSwitch = new OptionalSwitch("enablePerformanceCounters", Localization.Format(Resources.CommandLineSwitchEnablePerformanceCounters));
			forceLoginSwitch = new OptionalSwitch("forceShowLoginDialog", Localization.Format(Resources.CommandLineSwitchForceShowLoginDialog));
			debugLoggingSwitch = new OptionalSwitch("debug", Localization.Format(Resources.CommandLineSwitchDebugLogging));
			traceLogging = new OptionalSwitch("trace", Localization.Format(Resources.CommandLineSwitchTraceLogging));

			// Unlike the single-value switches, this one takes a list of directories, which
			// AddSpecifiedModuleFolders reads.
			debugFolderArgument = new ArgumentList<DirectoryInfo>("modules", new DirectoryInfoParser());
			debugFolderSwitch = new OptionalSwitch("modules", Localization.FormatInvariant(Resources.CommandLineSwitchDebug), debugFolderArgument);

			disableUpdatesSwitch = new OptionalSwitch("noupdates", Localization.FormatInvariant(Resources.CommandLineSwitchDisableUpdate));
			acceptUpdatesSwitch = new OptionalSwitch("acceptupdates", Localization.FormatInvariant(Resources.CommandLineSwitchAcceptUpdates));
			loadAllModulesSwitch = new OptionalSwitch("loadAllModules", Localization.FormatInvariant(Resources.CommandLineSwitchLoadAllModules));
			serverlessSwitch = new OptionalSwitch("serverless", Localization.FormatInvariant(Resources.CommandLineSwitchServerless));
			bootstrapLoaderSwitch = new OptionalSwitch("bootstraploader", Localization.FormatInvariant(Resources.CommandLineSwitchExecutingBootstrapLoader));

			OptionalSwitch hiddenHighDpiSwitch = new OptionalSwitch("highdpi", Resources.CommandLineSwitchHighDpiSupport);
			hiddenHighDpiSwitch.Hidden = true;
			highDpiSwitch = hiddenHighDpiSwitch;

			// Collects the values that follow no switch. StartupFile uses the first of them when
			// no file switch is given.
			anonymousArguments = new ArgumentList<string>("anonymousArguments", new StringParser());

			CommandLineParser parser = new CommandLineParser(
				new Switch[]
				{
					questionMarkSwitch,
					helpSwitch,
					usageSwitch,
					serverSwitch,
					usernameSwitch,
					passwordSwitch,
					offlineSwitch,
					ticketSwitch,
					forceLoginSwitch,
					traceLogging,
					enablePerformanceCountersSwitch,
					debugFolderSwitch,
					serverAreaSwitch,
					fileSwitch,
					qualificationExportSwitch,
					applicationProfilerSwitch,
					disableUpdatesSwitch,
					serverlessSwitch,
					acceptUpdatesSwitch,
					loadAllModulesSwitch,
					uriSwitch,
					cultureSwitch,
					bootstrapLoaderSwitch,
					highDpiSwitch,
					debugLoggingSwitch
				},
				new Arguments[] { anonymousArguments });

			try
			{
				// A CommandLineParseException is the only exception caught here; any other
				// exception leaves the constructor.
				commandLineDb = parser.Parse(commandLineArguments);
			}
			catch (CommandLineParseException ex)
			{
				Log.Error("Failed to parse command line.", ex);
				if (!unitTest)
				{
					ErrorDialog.ShowErrorDialog(Resources.ErrorCaption_InvalidParameters, Resources.ErrorMessage_InvalidParameters, ex, parent);
					// Parameter errors end the process with exit code -1 before any property can
					// be read.
					Environment.Exit(-1);
				}
			}

			if (!unitTest)
			{
				if (commandLineDb.IsProvided(questionMarkSwitch) || commandLineDb.IsProvided(helpSwitch))
				{
					Console.WriteLine(string.Join(" ", new string[] { Resources.CopyrightPreamble, ProductConstants.AboutCopyright, ProductConstants.AboutPatentFormat, ProductConstants.AboutLaw }));
					Console.WriteLine();
					Console.WriteLine(parser.Help());
					Environment.Exit(-1);
					return;
				}

				// Usage prints the shorter usage text instead of the help text and also exits with
				// -1.
				if (commandLineDb.IsProvided(usageSwitch))
				{
					Console.WriteLine(string.Join(" ", new string[] { Resources.CopyrightPreamble, ProductConstants.AboutCopyright, ProductConstants.AboutPatentFormat, ProductConstants.AboutLaw }));
					Console.WriteLine();
					Console.WriteLine(parser.Usage());
					Environment.Exit(-1);
				}
			}
		}

		/// <summary>
		/// The file switch takes precedence over unnamed arguments. For example, "a.x b.x" with no
		/// file switch yields "a.x". The result is null when neither is present or the unnamed list
		/// is empty.
		/// </summary>
		public string StartupFile
		{
			get
			{
				string file = null;
				if (IsFileProvided)
				{
					file = commandLineDb.Value<string>(fileArgument);
				}
				else if (commandLineDb.IsProvided(anonymousArguments))
				{
					List<string> values = commandLineDb.Value<List<string>>(anonymousArguments);
					if (values != null && values.Count > 0)
					{
						file = values[0];
					}
				}

				return file;
			}
		}

		/// <summary>
		/// Null unless the qualificationexport switch was given, in which case it holds that
		/// switch's path argument.
		/// </summary>
		public string QualificationExportPath
		{
			get
			{
				string path = null;
				if (IsQualificationExportPathSpecified)
				{
					path = commandLineDb.Value<string>(qualificationExportPathArgument);
				}

				return path;
			}
		}

		public string ApplicationProfilerConfigPath
		{
			get
			{
				string path = null;
				if (IsApplicationProfilerPathSpecified)
				{
					path = commandLineDb.Value<string>(applicationProfilerConfigPathArgument);
				}

				return path;
			}
		}

		/// <summary>
		/// Null when the uri switch is absent or after the user has declined the server in
		/// TryCreateLoginInfoFromSpecifiedArguments.
		/// </summary>
		public string StartupUri
		{
			get
			{
				string uri = null;
				if (IsUriSpecified && !ignoreUriSwitch)
				{
					uri = commandLineDb.Value<string>(uriArgument);
				}

				return uri;
			}
		}

		/// <summary>
		/// Null when the culture switch is absent; otherwise the raw string, which is not validated
		/// here.
		/// </summary>
		public string Culture
		{
			get
			{
				string culture = null;
				if (commandLineDb.IsProvided(cultureSwitch))
				{
					culture = commandLineDb.Value<string>(cultureArgument);
				}

				return culture;
			}
		}
		
public bool IsDisableUpdateSpecified
		{
			get { return commandLineDb.IsProvided(disableUpdatesSwitch); }
		}
		
public bool IsServerlessSpecified
		{
			get { return commandLineDb.IsProvided(serverlessSwitch); }
		}
		
public bool IsAcceptUpdatesSpecified
		{
			get { return commandLineDb.IsProvided(acceptUpdatesSwitch); }
		}
		
public bool IsLoadAllModulesSpecified
		{
			get { return commandLineDb.IsProvided(loadAllModulesSwitch); }
		}
		
public bool IsWorkOfflineSpecified
		{
			get { return commandLineDb.IsProvided(offlineSwitch); }
		}
		
public bool IsForceShowLoginDialogSpecified
		{
			get { return commandLineDb.IsProvided(forceLoginSwitch); }
		}
		
public bool IsEnableTraceLogSpecified
		{
			get { return commandLineDb.IsProvided(traceLogging); }
		}
		
public bool IsEnableDebugLogSpecified
		{
			get { return commandLineDb.IsProvided(debugLoggingSwitch); }
		}
		
public bool IsPerformanceCountersEnabled
		{
			get { return commandLineDb.IsProvided(enablePerformanceCountersSwitch); }
		}
		
public bool IsExecutingInBootstrapMode
		{
			get { return commandLineDb.IsProvided(bootstrapLoaderSwitch); }
		}
		
public bool IsServerSpecified
		{
			get { return commandLineDb.IsProvided(serverSwitch); }
		}
		
public bool IsUsernameProvided
		{
			get { return commandLineDb.IsProvided(usernameSwitch); }
		}
		
public bool IsPasswordProvided
		{
			get { return commandLineDb.IsProvided(passwordSwitch); }
		}
		
public bool IsFileProvided
		{
			get { return commandLineDb.IsProvided(fileSwitch); }
		}
		
public bool IsServerAreaSpecified
		{
			get { return commandLineDb.IsProvided(serverAreaSwitch); }
		}
		
public bool IsQualificationExportPathSpecified
		{
			get { return commandLineDb.IsProvided(qualificationExportSwitch); }
		}
		
public bool IsApplicationProfilerPathSpecified
		{
			get { return commandLineDb.IsProvided(applicationProfilerSwitch); }
		}
		
public bool IsUriSpecified
		{
			get { return commandLineDb.IsProvided(uriSwitch); }
		}
		
public bool IsHighDpiSpecified
		{
			get { return commandLineDb.IsProvided(highDpiSwitch); }
		}
		
/// <summary>
/// Appends the full path of each folder given to the modules switch to the caller's list in place,
/// without clearing or deduplicating it. Null entries are skipped.
/// </summary>
public void AddSpecifiedModuleFolders(List<string> folders)
		{
			if (commandLineDb.IsProvided(debugFolderSwitch))
			{
				foreach (DirectoryInfo folder in commandLineDb.Value<List<DirectoryInfo>>(debugFolderArgument))
				{
					if (folder != null)
					{
						folders.Add(folder.FullName);
					}
				}
			}
		}
		
/// <summary>
/// Returns false with a null loginInfo in several cases: no server data was given, the server uri
/// is malformed, the user declined the server, or no saved login matched and either no server uri
/// exists or the manifest download failed. A missing server or area value shows an error and exits
/// the process instead.
/// </summary>
public bool TryCreateLoginInfoFromSpecifiedArguments(IWin32Window parentWindow, LoginInfoCollection logins, out LoginInfo loginInfo)
		{
			Uri serverUri;
			string area;
			SerializableIdentity identity;
			if (!TryExtractServerInformationFromCommandLine(out serverUri, out area, out identity))
			{
				ErrorDialog.ShowErrorDialog(Resources.ErrorCaption_InvalidParameters, Resources.CommandLineIncorrectServerArgument, null, parentWindow);
				Environment.Exit(-1);
			}

			if (TraceLogger.IsTraceEnabled(Log))
			{
				TraceLogger.Trace(Log, string.Format("Command line for server '{0}' ({1}): {2}.", serverUri, area, identity));
			}

			// Every extracted value being empty means neither the server switch nor a usable uri
			// switch supplied anything.
			if (serverUri == null && string.IsNullOrEmpty(area) && identity == null)
			{
				TraceLogger.Trace(Log, "No custom arguments for server.");
				loginInfo = null;
				return false;
			}

			if (serverUri != null)
			{
				// A malformed server uri is skipped silently without a dialog.
				if (!serverUri.IsWellFormedOriginalString())
				{
					TraceLogger.Trace(Log, "Server uri is not well formed, so ignore it.");
					loginInfo = null;
					return false;
				}

				Uri serverBaseUri = new Uri(serverUri.GetLeftPart(UriPartial.Authority));
				// A server already present in the saved logins is not confirmed again.
				if (!logins.Any(info => info.Server.Uri == serverBaseUri))
				{
					List<Uri> trustedDomains = new List<Uri>();
					trustedDomains.Add(new Uri("https://product.example"));
					trustedDomains.Add(new Uri("https://cloud.product.example"));

					bool isTrusted = false;
					foreach (Uri trustedDomain in trustedDomains)
					{
						// Matches when the scheme is equal and the host ends with "." plus a
						// listed host, ignoring case. For example, "x.listed.host" matches
						// "listed.host". A host equal to a listed host has no leading dot, so it
						// does not match.
						if (serverUri.Scheme == trustedDomain.Scheme && serverUri.Host.EndsWith("." + trustedDomain.Host, StringComparison.OrdinalIgnoreCase))
						{
							isTrusted = true;
							break;
						}
					}

					// The dialog appears only for hosts that did not match. Any answer other than
					// Yes blocks the startup uri as well.
					if (!isTrusted && new ConfirmUnknownServerDialog(serverBaseUri).ShowDialog(parentWindow) != DialogResult.Yes)
					{
						ignoreUriSwitch = true;
						loginInfo = null;
						return false;
					}
				}
			}

			// If no saved login fits, a new one is built from the server uri alone.
			if (!TryGetBestMatchingServer(logins, serverUri, area, out loginInfo))
			{
				TraceLogger.Trace(Log, "No matching server found, Create new login for arguments.");
				// An area or identity given without a server cannot produce a new login.
				if (serverUri == null)
				{
					TraceLogger.Trace(Log, "Not enough custom arguments for creating a new login.");
					loginInfo = null;
					return false;
				}

				if (!LoginInfo.TryCreateAndDownloadManifest(out loginInfo, serverUri, null, area))
				{
					TraceLogger.Trace(Log, "Could not create login info from arguments, manifest download failed.");
					loginInfo = null;
					return false;
				}
			}

			// A non-empty area and any identity from the command line override the values on the
			// picked or newly created login.
			if (!string.IsNullOrEmpty(area))
			{
				loginInfo.Area = area;
			}

			if (identity != null)
			{
				loginInfo.Identity = (EltenoIdentity)identity;
			}

			return true;
		}
		
/// <summary>
/// Returns false only when there is no chosen login or no saved entry has the exact server uri, so
/// the caller creates a new login. Otherwise it returns a clone chosen by how the saved entries and
/// the area argument match.
/// </summary>
private static bool TryGetBestMatchingServer(LoginInfoCollection logins, Uri serverUriFromArguments, string areaFromArguments, out LoginInfo loginInfo)
		{
			LoginInfo chosenLogin = logins.ChosenLogin;
			if (chosenLogin == null)
			{
				TraceLogger.Trace(Log, "No saved servers so use what is on arguments.");
				loginInfo = null;
				return false;
			}

			// With no server on the command line, the chosen saved login is used regardless of the
			// area.
			if (serverUriFromArguments == null)
			{
				TraceLogger.Trace(Log, "No server on command line so use what is on arguments.");
				loginInfo = LoginInfo.CloneWithoutDownloadingManifest(chosenLogin);
				return true;
			}

			Uri uri = serverUriFromArguments;
			// Compares the whole uri from the arguments rather than the authority-only form used
			// for the confirmation check, so a uri with a path may find no match here.
			List<LoginInfo> matches = logins.FindAll(l => l.Server.Uri == uri);
			if (matches.Count == 0)
			{
				TraceLogger.Trace(Log, "No server match, so create a new login.");
				loginInfo = null;
				return false;
			}

			if (matches.Count == 1)
			{
				TraceLogger.Trace(Log, "One server match, so apply the arguments to that server.");
				loginInfo = LoginInfo.CloneWithoutDownloadingManifest(matches[0]);
				return true;
			}

			TraceLogger.Trace(Log, "Multiple server match, so find best.");
			List<LoginInfo> matchesWithArea = matches.FindAll(l => !string.IsNullOrEmpty(l.Area));
			List<LoginInfo> matchesWithoutArea = matches.FindAll(l => string.IsNullOrEmpty(l.Area));

			// Without an area argument the preference order is: the chosen login if it matches,
			// then the only match with an area, then the only match without one, and finally the
			// first match with its area cleared.
			if (string.IsNullOrEmpty(areaFromArguments))
			{
				if (matches.Contains(chosenLogin))
				{
					Log.Debug("No area on command line, server match last login.");
					loginInfo = LoginInfo.CloneWithoutDownloadingManifest(chosenLogin);
				}
				else if (matchesWithArea.Count == 1)
				{
					Log.Debug("No area on command line, one saved with area so use that.");
					loginInfo = LoginInfo.CloneWithoutDownloadingManifest(matchesWithArea[0]);
				}
				else if (matchesWithoutArea.Count == 1)
				{
					Log.Debug("No area on command line, use the one without area and let user choose.");
					loginInfo = LoginInfo.CloneWithoutDownloadingManifest(matchesWithoutArea[0]);
				}
				else
				{
					Log.Debug("No area on command line, use first and empty area.");
					loginInfo = LoginInfo.CloneWithoutDownloadingManifest(matches[0]);
					loginInfo.Area = string.Empty;
				}
			}
			else
			{
				// Compares areas ignoring case. When several entries share the area, the first one
				// wins.
				List<LoginInfo> matchesOnArea = matches.FindAll(l => string.Equals(l.Area, areaFromArguments, StringComparison.OrdinalIgnoreCase));
				if (matchesOnArea.Count > 0)
				{
					Log.Debug("Area on command line match only one, so use that.");
					loginInfo = LoginInfo.CloneWithoutDownloadingManifest(matchesOnArea[0]);
				}
				else if (matches.Contains(chosenLogin))
				{
					Log.Debug("Area on command line, no match, use last login.");
					loginInfo = LoginInfo.CloneWithoutDownloadingManifest(chosenLogin);
				}
				else if (matchesWithArea.Count > 0)
				{
					Log.Debug("Area on command line, no match, so use first with area and replace.");
					loginInfo = LoginInfo.CloneWithoutDownloadingManifest(matchesWithArea[0]);
				}
				else
				{
					Log.Debug("Area on command line, no match, use first.");
					loginInfo = LoginInfo.CloneWithoutDownloadingManifest(matches[0]);
				}
			}

			return true;
		}
		
/// <summary>
/// The server switch takes precedence over the uri switch. The uri switch supplies a server only
/// when its MelbeNoLink is valid and has a server url. Returns false only when the server or area
/// value is missing.
/// </summary>
private bool TryExtractServerInformationFromCommandLine(out Uri serverUri, out string area, out SerializableIdentity identity)
		{
			serverUri = null;
			area = null;
			identity = null;

			if (IsServerSpecified)
			{
				serverUri = commandLineDb.Value<Uri>(serverArgument);
				if (serverUri == null)
				{
					Log.Error("Missing server argument.");
					return false;
				}

				if (commandLineDb.IsProvided(serverAreaArgument))
				{
					area = commandLineDb.Value<string>(serverAreaArgument);
					if (area == null)
					{
						Log.Error("Missing area argument.");
						return false;
					}
				}
			}
			else if (IsUriSpecified)
			{
				// Reads StartupUri, which is still non-null here because ignoreUriSwitch is set
				// only after this method returns.
				MelbeNoLink link = new MelbeNoLink(StartupUri);
				if (link.IsValid && link.HasServerUrl)
				{
					serverUri = link.ServerUrl;
				}
			}
			else
			{
				// With neither the server nor the uri switch given, username and password are not
				// read at all and every output stays null.
				return true;
			}

			if (commandLineDb.IsProvided(usernameSwitch))
			{
				string username = commandLineDb.Value<string>(usernameArgument);
				// The password defaults to an empty string when only a username was given.
				string password = commandLineDb.Value<string>(passwordArgument) ?? string.Empty;
				identity = new SerializableIdentity(username, null, password, AuthenticationScheme.Basic);
			}

			return true;
		}
	}
}
