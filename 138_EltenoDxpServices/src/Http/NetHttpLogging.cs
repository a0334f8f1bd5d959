/*
 * Routes the framework's internal System.Net trace sources into log4net. InitHttpLogging picks a
 * verbosity from HttpSettings, TraceLogger and the logger's own levels. Init then uses reflection
 * on the non-public System.Net.Logging type to switch tracing on. For each source listed by
 * SystemLogger, it replaces the listeners with a Log4NetListener and sets the switch level and
 * size attributes. The listener uses the body level set by the static constructor, the chosen
 * level and the filter flag to drop, shorten or pass each message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Reflection;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Services.Http
{
	internal class NetHttpLogging
	{
		/// <summary>
		/// How much message body text passes through: nothing, only the first body line of a run,
		/// or everything. The static constructor fixes it once.
		/// </summary>
		private enum BodyLoggingLevel
		{
			None,
			JustFirstLine,
			All
		}

		private enum Level
		{
			Error,
			Info,
			Debug,
			Trace
		}

		private static readonly ILog Log = LogManager.GetLogger(typeof(NetHttpLogging));

		private static readonly BodyLoggingLevel BodyLogging;

		/// <summary>
		/// Written by Init and read by every listener, so filtering follows the level chosen at the
		/// last Init.
		/// </summary>
		private static Level loggingLevel = Level.Error;

		private static readonly bool filterLogging;

		/// <summary>
		/// Shared by all listeners and sources. It is true right after a body message passed, so in
		/// JustFirstLine mode the body lines that follow in a row are dropped.
		/// </summary>
		private static bool wasLastMessageBodyMessage;

		public static bool InitHttpLogging()
		{
			// Both the HTTP logging setting and trace on gives Trace, and either one alone gives
			// Debug. Otherwise log4net debug gives Info, error logging gives Error, and with
			// errors off nothing is enabled.
			var level = Level.Error;
			if (HttpSettings.HttpLoggingEnabled && TraceLogger.IsTraceEnabled(Log))
			{
				level = Level.Trace;
			}
			else if (HttpSettings.HttpLoggingEnabled || TraceLogger.IsTraceEnabled(Log))
			{
				level = Level.Debug;
			}
			else if (Log.IsDebugEnabled)
			{
				level = Level.Info;
			}
			else if (!Log.IsErrorEnabled)
			{
				Log.Debug("Do not enable .NET HTTP logging.");
				return false;
			}
			Log.Debug($"Enable .NET HTTP logging with level {level}.");
			return Init(level);
		}

		private static bool Init(Level level)
		{
			loggingLevel = level;
			try
			{
				// The type and the members named below are non-public, so each lookup can fail;
				// the helpers return false instead of throwing.
				var logging = typeof(WebRequest).Assembly.GetType("System.Net.Logging");
				if (!TryGetPropertyValue<bool>(logging, "On", out var on))
				{
					return false;
				}

				// A true On value means tracing was already set up by configuration, so its
				// sources and listeners are left untouched.
				if (on)
				{
					Log.Debug(".NET HTTP logging already enabled from configuration file, so keep user settings.");
					return true;
				}

				if (!TrySetField(logging, "s_LoggingEnabled", true))
				{
					return false;
				}

				foreach (var systemLogger in SystemLogger.GetLoggers())
				{
					if (!TryGetPropertyValue<TraceSource>(logging, systemLogger.MemberName, out var source))
					{
						continue;
					}

					if (source == null)
					{
						Log.Debug("Could not get '" + systemLogger.MemberName + "' (for " + systemLogger.ClassName + ") from '" + logging.FullName + "'.");
						continue;
					}

					// Clearing first means this source reaches log4net only through the new
					// listener, whose logger name is this class name plus "+" and the source name.
					source.Listeners.Clear();
					source.Listeners.Add(new Log4NetListener(LogManager.GetLogger(typeof(NetHttpLogging).FullName + "+" + systemLogger.ClassName)));
					// Example: at Level.Debug the HttpListener source gets
					// SourceLevels.Information while the Web source gets Verbose.
					source.Switch.Level = systemLogger.Levels[level];
					if (ServicesSettings.Instance.HttpLoggingJoinEnabled)
					{
						source.Attributes["tracemode"] = "protocolonly";
					}
					// A positive configured size wins. Otherwise None sends no data and
					// JustFirstLine caps it at 512, while All leaves the attribute unset.
					if (ServicesSettings.Instance.HttpLoggingMaxDataSize > 0)
					{
						source.Attributes["maxdatasize"] = ServicesSettings.Instance.HttpLoggingMaxDataSize.ToString(CultureInfo.InvariantCulture);
					}
					else if (BodyLogging == BodyLoggingLevel.None)
					{
						source.Attributes["maxdatasize"] = "0";
					}
					else if (BodyLogging == BodyLoggingLevel.JustFirstLine)
					{
						source.Attributes["maxdatasize"] = "512"; // typically 515
					}
					Log.Debug($"Set .NET HTTP logging of '{systemLogger.ClassName}' to '{source.Switch.Level}'.");
				}
				return true;
			}
			catch (Exception e)
			{
				Log.Error("Could not enable.NET HTTP logging.", e);
				return false;
			}
		}

		private static bool TrySetField(Type type, string name, object value)
		{
			try
			{
				var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
				if (field == null)
				{
					Log.Debug("Could not enable .NET HTTP logging. Field '" + name + "' not found");
					return false;
				}
				field.SetValue(null, value);
				if (EltenoHttpClient.HttpTraceEnabled(Log))
				{
					Log.Debug($"Enable .NET HTTP logging. Set field '{name}' to '{value}'.");
				}
				return true;
			}
			catch (Exception error)
			{
				Log.Debug("Could not enable .NET HTTP logging. Could not set '" + name + "'.", error);
				return false;
			}
		}

		private static bool TryGetPropertyValue<T>(Type type, string name, out T value)
		{
			value = default;
			try
			{
				var field = type.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Static);
				if (field != null)
				{
					// A value of the wrong type throws InvalidCastException here, which the catch
					// turns into false.
					value = (T) field.GetValue(null);
					if (EltenoHttpClient.HttpTraceEnabled(Log))
					{
						Log.Debug($"Enable .NET HTTP logging. Get field '{name}' is '{value}'.");
					}
					return true;
				}
				Log.Debug("Could not enable .NET HTTP logging. Property '" + name + "' not found");
				return false;
			}
			catch (Exception error)
			{
				Log.Debug("Could not enable .NET HTTP logging. Could not set '" + name + "'.", error);
				return false;
			}
		}

		private class Log4NetListener : TraceListener
		{
			private readonly ILog log;

			public Log4NetListener(ILog log)
			{
				this.log = log;
			}

			/// <summary>
			/// Critical goes to Error, Error and Warning go to Info, and everything else goes to
			/// Debug. Information and Verbose messages are filtered or shortened only when
			/// filtering is configured and the level is Trace or Debug.
			/// </summary>
			private void WriteToLog4Net(string message, string source, TraceEventType eventType)
			{
				var eventMessage = $"{eventType}: {message}";
				switch (eventType)
				{
					case TraceEventType.Critical:
						log.Error(eventMessage);
						break;
					case TraceEventType.Error:
					case TraceEventType.Warning:
						log.Info(eventMessage);
						break;
					case TraceEventType.Information:
					case TraceEventType.Verbose:
						if (filterLogging && (loggingLevel == Level.Trace || loggingLevel == Level.Debug))
						{
							if (!string.IsNullOrEmpty(message))
							{
								if (FilterOutMessage(message, source))
								{
									return;
								}
								if (ShortenMessage(message, out var shortenMessage))
								{
									log.Debug($"{eventType}: {shortenMessage}");
									return;
								}
							}
						}
						log.Debug(eventMessage);
						break;
					default:
						log.Debug(eventMessage);
						break;
				}
			}

			/// <summary>
			/// Returns true to drop a message. ConnectStream and Socket lines are always dropped. A
			/// line ending in "&gt;&gt;" is a body line: it is dropped under None, under
			/// JustFirstLine right after another body line, and from the WebSockets source;
			/// otherwise it passes and sets the flag. "(printing" lines are dropped unless All,
			/// without touching the flag, and any other line clears it.
			/// </summary>
			private static bool FilterOutMessage(string message, string source)
			{
				if (message.Contains("Entering ConnectStream#") || message.Contains("Data from ConnectStream#") || message.Contains("Exiting ConnectStream#"))
				{
					return true;
				}
				if (message.Contains("Entering Socket#") || message.Contains("Data from Socket#") || message.Contains("Exiting Socket#"))
				{
					return true;
				}
				if (message.EndsWith(">>", StringComparison.InvariantCulture))
				{
					if (BodyLogging == BodyLoggingLevel.None)
					{
						return true;
					}
					if (BodyLogging == BodyLoggingLevel.JustFirstLine && wasLastMessageBodyMessage || "System.Net.WebSockets".Equals(source, StringComparison.Ordinal))
					{
						return true;
					}
					wasLastMessageBodyMessage = true;
				}
				else if (BodyLogging != BodyLoggingLevel.All && message.Contains("] (printing "))
				{
					return true;
				}
				else
				{
					wasLastMessageBodyMessage = false;
				}

				return false;
			}

			/// <summary>
			/// For certificate dumps, keeps only the text before "[Not Before]", minus the two
			/// characters just before it, with line breaks turned into "|". Example: with the
			/// marker at index 60, characters 0 to 57 are kept.
			/// </summary>
			private static bool ShortenMessage(string message, out string shortenMessage)
			{
				if (message.Contains("certificate: [Version]"))
				{
					var usefulInfoPosition = message.IndexOf("[Not Before]", StringComparison.Ordinal);
					if (usefulInfoPosition > 0)
					{
						shortenMessage = message.Substring(0, usefulInfoPosition - 2).Replace(Environment.NewLine, "|");
						return true;
					}
				}
				shortenMessage = null;
				return false;
			}

			/// <summary>
			/// These overloads carry no source or event type, so they log as Verbose with a null
			/// source, which never matches the WebSockets check.
			/// </summary>
			public override void Write(string message)
			{
				WriteToLog4Net(message, null, TraceEventType.Verbose);
			}

			public override void WriteLine(string message)
			{
				WriteToLog4Net(message, null, TraceEventType.Verbose);
			}

			public override void Write(string message, string category)
			{
				WriteToLog4Net(category + ": " + message, null, TraceEventType.Verbose);
			}

			public override void WriteLine(string message, string category)
			{
				WriteToLog4Net(category + ": " + message, null, TraceEventType.Verbose);
			}

			public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
			{
				WriteToLog4Net(message, source, eventType);
			}

			public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
			{
				WriteToLog4Net(string.Empty, source, eventType);
			}

			public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
			{
				// With null args the format string is logged as is.
				WriteToLog4Net(args != null ? Localization.FormatInvariant(format, args) : format, source, eventType);
			}

			public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
			{
				WriteToLog4Net(data != null ? data.ToString() : null, source, eventType);
			}

			public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
			{
				// After the base handling, the items are joined with ", " and a null item adds
				// nothing. Example: "a" and null give "a, ".
				base.TraceData(eventCache, source, eventType, id, data);
				var str = new System.Text.StringBuilder();
				if (data != null)
				{
					for (var index = 0; index < data.Length; ++index)
					{
						if (index != 0)
							str.Append(", ");
						if (data[index] != null)
							str.Append(data[index].ToString());
					}
				}
				WriteToLog4Net(str.ToString(), source, eventType);
			}
		}
		private class SystemLogger
		{
			public string ClassName { get; }

			public string MemberName { get; }

			public Dictionary<Level, SourceLevels> Levels { get; }

			/// <summary>
			/// Each entry gives a framework trace source and the non-public property that returns
			/// it. It then gives the SourceLevels for Error, Info, Debug and Trace, in that order.
			/// </summary>
			public static List<SystemLogger> GetLoggers()
			{
				return new List<SystemLogger>
				{
					new SystemLogger("System.Net", "Web", SourceLevels.Warning, SourceLevels.Warning, SourceLevels.Verbose, SourceLevels.Verbose),
					new SystemLogger("System.Net.HttpListener", "HttpListener", SourceLevels.Error, SourceLevels.Error, SourceLevels.Information, SourceLevels.Verbose),
					new SystemLogger("System.Net.Sockets", "Sockets", SourceLevels.Information, SourceLevels.Information, SourceLevels.Information, SourceLevels.Verbose),
					new SystemLogger("System.Net.WebSockets", "WebSockets", SourceLevels.Information, SourceLevels.Information, SourceLevels.Verbose, SourceLevels.Verbose),
					new SystemLogger("System.Net.Cache", "RequestCache", SourceLevels.Warning, SourceLevels.Warning, SourceLevels.Information, SourceLevels.Verbose),
					new SystemLogger("System.Net.Http", "Http", SourceLevels.Information, SourceLevels.Information, SourceLevels.Verbose, SourceLevels.Verbose)
				};
			}

			private SystemLogger(string className, string memberName,
				SourceLevels error, SourceLevels information, SourceLevels debug, SourceLevels trace)
			{
				ClassName = className;
				MemberName = memberName;
				Levels = new Dictionary<Level, SourceLevels> { { Level.Error, error }, { Level.Info, information }, { Level.Debug, debug }, { Level.Trace, trace } };
			}
		}

		/// <summary>
		/// Example: with HTTP logging on, trace off and HttpLoggingMaxDataSize 4096, body logging
		/// is All. With 1024 it is JustFirstLine, and with HTTP logging off it is None.
		/// </summary>
		static NetHttpLogging()
		{
			BodyLogging = HttpSettings.HttpLoggingEnabled && (TraceLogger.IsTraceEnabled(Log) || ServicesSettings.Instance.HttpLoggingMaxDataSize > 2048)
				? BodyLoggingLevel.All
				: (HttpSettings.HttpLoggingEnabled ? BodyLoggingLevel.JustFirstLine : BodyLoggingLevel.None);
			filterLogging = ServicesSettings.Instance.HttpLoggingFilterEnabled;
		}
	}
}
