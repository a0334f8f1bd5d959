/*
 * Implements an SAP BW client that runs its data provider inside the current process, using a BAPI
 * or ODBO provider picked at construction. Logging setup, global settings, the API check and
 * version logging all go through that provider. Calls that take an operation timeout run inline
 * when it is zero. Otherwise they run on a worker thread that is joined for that many milliseconds
 * and aborted if it has not finished. Static fields, guarded by one class-wide lock, keep the last
 * logging configuration and settings applied, so a repeated identical request returns true without
 * reaching the provider. Disposal drops every mapped connection through ExitCore.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Bapi;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Odbo;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;
using Microsoft.Win32;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
 internal sealed class InProcessSapBwClient : SapBwClient
 {
  private static readonly ILog Logger = LogManager.GetLogger(typeof(InProcessSapBwClient));
  private static readonly Object ClassLock = new Object();

  /// <summary>
  /// Last settings applied by PropagateSettingsCore; static, so shared by every instance, and only
  /// read or written under ClassLock.
  /// </summary>
  private static SettingsDefinedRequest latestSettings;
  /// <summary>
  /// Set only after the provider answers with a TrueResponse, so a failed or timed-out
  /// configuration is retried on the next call.
  /// </summary>
  private static ConfigureLoggingRequest latestLogConfiguration;

  /// <summary>
  /// Makes Dispose run ExitCore at most once; it is set only after ExitCore returns.
  /// </summary>
  private bool disposed;

  private InProcessSapBwClient(bool useBapiInterface)
  {
   // The cast gives both branches of the conditional a common type; a failed Initialize is only
   // logged and the instance is still created.
   DataProvider = useBapiInterface ? (DataProvider) new BapiProvider() : new OdboProvider();
   if (!DataProvider.Initialize())
    Logger.Error("Failed to initialize data provider");
  }

  internal override string ClientId
  {
   get
    { return "InP." + GetHashCode().ToString(CultureInfo.InvariantCulture); }
  }

  ~InProcessSapBwClient()
  {
   // Dispose(false) still runs ExitCore, so connections are dropped even when the client is only
   // finalized.
   Dispose(false);
  }

  internal DataProvider DataProvider { get; }

  internal static SapBwClient Create(bool useBapiInterface)
  {
   return new InProcessSapBwClient(useBapiInterface);
  }

  protected override SapBwClientOperationProxy CreateSapBwClientOperationProxy()
  {
   return new InProcessSapBwClientOperationProxy(this);
  }

  protected override void CacheMetadataCore(long connectionHandle, string catalogName, string cubeName, string keyDate, CubeMetadata metadata)
  {
   // do nothing
  }

  protected override void ExitCore()
  {
   // Each handle is dropped before the map is cleared; clearing first would lose the handles.
   ConnectionMappings.ForEachEntryDo((id, connectionHandle) => DataProvider.DropConnection(connectionHandle));
   ConnectionMappings.Clear();
  }

  protected override bool ConfigureNativeLoggingCore(LogLevelEnum defaultLogLevel, Dictionary<string, LogLevelEnum> logLevelConfiguration, int operationTimeout)
  {
   lock (ClassLock)
   {
    // A negative timeout is replaced by GlobalSettings.OperationTimeout, while zero is kept and
    // means run inline with no limit.
    if (operationTimeout < 0)
    {
     Logger.Error("ConfigureNativeLoggingCore: OperationTimeout is " + operationTimeout + ". Using a default value.");
     operationTimeout = GlobalSettings.OperationTimeout;
    }
    var request = new ConfigureLoggingRequest(defaultLogLevel, logLevelConfiguration, operationTimeout);

    // Skips the provider when the request matches the last successful one.
    if (latestLogConfiguration != null && IsSimilarConfiguration(latestLogConfiguration, request))
     return true;

    Response response = null;
    if (operationTimeout == 0)
    {
     try
     {
      response = DataProvider.ConfigureLogging(request);
     }
     catch (Exception e)
     {
      if (Logger.IsErrorEnabled)
       Logger.Error(ClientId + ": An exception was thrown in ConfigureNativeLoggingCore. An error response will be returned.", e);
      response = new ErrorResponse(e);
     }
    }
    else
    {
     // The lambda writes the captured response; it is read below only when Join shows the thread
     // has finished.
     var initThread = new Thread(() =>
      {
       try
       {
        response = DataProvider.ConfigureLogging(request);
       }
       catch (Exception e)
       {
        if (Logger.IsErrorEnabled)
         Logger.Error(ClientId + ": An exception was thrown in ConfigureNativeLoggingCore. An error response will be returned.", e);
        response = new ErrorResponse(e);
       }
      }
     );
     initThread.Start();
     // On timeout the thread is aborted and false is returned without touching
     // latestLogConfiguration; a ThreadStateException from Abort is only logged.
     if (!initThread.Join(operationTimeout))
     {
      Logger.Debug("ConfigureNativeLoggingCore: " + Resources.OperationTimedOut);
      try
      {
       initThread.Abort();
      }
      catch (ThreadStateException tse)
      {
       Logger.Debug("ConfigureNativeLoggingCore: " + ClientId + " got a ThreadStateException:" + tse);
      }
      return false;
     }
    }

    var trueRsp = response as TrueResponse;
    if (trueRsp != null)
    {
     latestLogConfiguration = request;
     return true;
    }

    var error = response as ErrorResponse;
    if (error != null)
    {
     Logger.Error(error.ErrorMessage);
     return false;
    }

    // Reached for any other response type, including a null response, since both casts then yield
    // null.
    throw new ArgumentException("Illegal type for the ConfigureNativeLoggingCore response:" + response);
   }
  }

  protected override void StartLogging()
  {
   // do nothing
  }

  protected override bool PropagateSettingsCore(int operationTimeout, int pipeConnectTimeout, int terminateProcessDelay, int connectionIdleTime)
  {
   lock (ClassLock)
   {
    // All four values must match the last request; one difference, e.g. only connectionIdleTime
    // changed, sends a new request.
    if (latestSettings != null && operationTimeout == latestSettings.OperationTimeout &&
     pipeConnectTimeout == latestSettings.PipeConnectTimeout &&
     terminateProcessDelay == latestSettings.TerminateProcessDelay &&
     connectionIdleTime == latestSettings.ConnectionIdleTime)
     return true;

    var request = new SettingsDefinedRequest(operationTimeout, pipeConnectTimeout, terminateProcessDelay, connectionIdleTime);

    // Only three of the values go into GlobalSettings; connectionIdleTime reaches only the
    // provider.
    GlobalSettings.OperationTimeout = request.OperationTimeout;
    GlobalSettings.PipeConnectTimeout = request.PipeConnectTimeout;
    GlobalSettings.TerminateProcessDelay = request.TerminateProcessDelay;
    GlobalSettings.LogSettings();

    DataProvider.SettingsDefined(request);

    latestSettings = request;

    return true;
   }
  }

  /// <summary>
  /// Returns false on timeout or exception, so callers cannot tell a missing API from a failed
  /// check.
  /// </summary>
  protected override bool IsApiInstalled(int operationTimeout)
  {
   if (operationTimeout < 0)
   {
    Logger.Error("IsApiInstalled: OperationTimeout is " + operationTimeout + ". Using a default value.");
    operationTimeout = GlobalSettings.OperationTimeout;
   }

   bool isInstalled = false;
   if (operationTimeout == 0)
   {
    try
    {
     IsApiInstalled(out isInstalled);
    }
    catch (Exception e)
    {
     if (Logger.IsErrorEnabled)
      Logger.Error(ClientId + ": An exception was thrown in IsApiInstalled", e);
     isInstalled = false;
    }
    return isInstalled;
   }

   // The lambda writes the captured isInstalled; it is returned only when Join succeeds.
   var initThread = new Thread(() =>
    {
     try
     {
      IsApiInstalled(out isInstalled);
     }
     catch (Exception e)
     {
      if (Logger.IsErrorEnabled)
       Logger.Error(ClientId + ": An exception was thrown in IsApiInstalled", e);
      isInstalled = false;
     }
    }
   );
   initThread.Start();
   if (initThread.Join(operationTimeout))
    return isInstalled;

   Logger.Debug("IsApiInstalled: " + Resources.OperationTimedOut);
   try
   {
    initThread.Abort();
   }
   catch (ThreadStateException tse)
   {
    Logger.Debug("IsApiInstalled: " + ClientId + " got a ThreadStateException:" + tse);
   }
   return false;
  }

  protected override void LogSapBwVersion(int operationTimeout)
  {
   if (operationTimeout < 0)
   {
    Logger.Error("LogSapBwVersion: OperationTimeout is " + operationTimeout + ". Using a default value.");
    operationTimeout = GlobalSettings.OperationTimeout;
   }

   if (operationTimeout == 0)
   {
    // With a zero timeout the version is read only when debug logging is on, while the threaded
    // branch reads it regardless and checks the level only before logging.
    if (Logger.IsDebugEnabled)
    {
     try
     {
      Logger.Debug(DataProvider.ApiVersion);
     }
     catch (Exception e)
     {
      Logger.Debug(ClientId + ": An exception was thrown in LogSapBwVersion", e);
     }
    }
   }
   else
   {
    // Stays empty when reading ApiVersion throws, so an empty line is logged in that case.
    string version = string.Empty;
    var initThread = new Thread(() =>
     {
      try
      {
       version = DataProvider.ApiVersion;
      }
      catch (Exception e)
      {
       if (Logger.IsDebugEnabled)
        Logger.Debug(ClientId + ": An exception was thrown in LogSapBwVersion", e);
      }
     }
    );
    initThread.Start();
    if (initThread.Join(operationTimeout))
    {
     if (Logger.IsDebugEnabled)
      Logger.Debug(version);
    }
    else
    {
     Logger.Debug("LogSapBwVersion: " + Resources.OperationTimedOut);
     try
     {
      initThread.Abort();
     }
     catch (ThreadStateException tse)
     {
      Logger.Debug("LogSapBwVersion: " + ClientId + " got a ThreadStateException:" + tse);
     }
    }
   }
  }

  /// <summary>
  /// If ExitCore throws, disposed stays false and base.Dispose is not reached.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
   if (disposed)
    return;

   ExitCore();
   disposed = true;

   base.Dispose(disposing);
  }

  [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Watch out! Using OrdinalIgnoreCase to determine similarity is wrong!")]
  private static bool IsSimilarConfiguration(ConfigureLoggingRequest left, ConfigureLoggingRequest right)
  {
   {
    LogLevelEnum leftLevel = left.DefaultLogLevel;
    if (!leftLevel.Equals(right.DefaultLogLevel))
     return false;

    if (left.LogLevelConfiguration.Count != right.LogLevelConfiguration.Count)
     return false;

    // Sorting removes any dependence on insertion order, so equal maps walk their entries in step.
    var leftConfiguration = new SortedDictionary<string, LogLevelEnum>(left.LogLevelConfiguration);
    var rightConfiguration = new SortedDictionary<string, LogLevelEnum>(right.LogLevelConfiguration);

    using (var leftEdr = leftConfiguration.GetEnumerator())
    using (var rightEdr = rightConfiguration.GetEnumerator())
    {
     while (leftEdr.MoveNext())
     {
      // Equal counts guarantee the right enumerator has an element whenever the left one does.
      rightEdr.MoveNext();
      // Keys are compared ordinally, so "a" and "A" count as different entries.
      if (!leftEdr.Current.Key.Equals(rightEdr.Current.Key, StringComparison.Ordinal))
       return false;
      leftLevel = leftEdr.Current.Value;
      if (!leftLevel.Equals(rightEdr.Current.Value))
       return false;
     }
    }
   }
   return true;
  }

  /// <summary>
  /// A TrueResponse means installed and an ErrorResponse means not installed; any other type
  /// throws, which IsApiInstalled(int) catches and turns into false.
  /// </summary>
  private void IsApiInstalled(out bool isInstalled)
  {
   Response response = DataProvider.IsApiInstalled();

   if (response is TrueResponse)
   {
    if (Logger.IsDebugEnabled)
     LogProcessEnvironment();
    isInstalled = true;
    return;
   }

   var error = response as ErrorResponse;
   if (error != null)
   {
    if (Logger.IsDebugEnabled)
    {
     // Falls back to the numeric error code when the provider gives no message text.
     string reason = string.IsNullOrEmpty(error.ErrorMessage) ?
      "SapBwClient " + ClientId + ": Initalizing the SAP BW API returned the error code " + error.ErrorCode :
      "SapBwClient " + ClientId + ": Initalizing the SAP BW API returned the error: " + error.ErrorMessage;
     Logger.Debug(reason);
     LogProcessEnvironment();
    }
    isInstalled = false;
    return;
   }

   throw new ArgumentException("Illegal type for the IsApiInitialized response:" + response);
  }

  /// <summary>
  /// Builds a multi-line diagnostic report logged at debug level; any exception while building it
  /// is logged and swallowed.
  /// </summary>
  private void LogProcessEnvironment()
  {
   try
   {
    StringBuilder builder = new StringBuilder(1024);

    builder.Append("SAP BW Environment Report:").Append(Environment.NewLine);

    var wi = WindowsIdentity.GetCurrent();
    builder.Append("Id:").Append(ClientId).Append(Environment.NewLine);
    builder.Append("The running user is:").Append(wi.Name).Append(Environment.NewLine);

    builder.Append("The temporary directory is:").Append(Path.GetTempPath()).Append(Environment.NewLine);

    // The library path is reported only when the variable is set to something other than
    // whitespace, along with whether that file exists.
    string sncPath = Environment.GetEnvironmentVariable("ELTENO_SNC_LIB") ?? string.Empty;
    if (!string.IsNullOrWhiteSpace(sncPath))
    {
     bool fileExists = File.Exists(sncPath);
     builder.Append("ELTENO_SNC_LIB value(").Append(sncPath).Append(") does").Append(fileExists ? string.Empty : " not")
      .Append(" exist").Append(Environment.NewLine);
    }

    builder.Append("Registry:").Append(Environment.NewLine);
    var regKeyPath = @"HKEY_CURRENT_USER\Software\SAP\SecureLogin";
    // The split gives the hive plus three subkey names; the loop starts at index 1 because the
    // hive is already Registry.CurrentUser and stops at the first missing subkey.
    var keys = regKeyPath.Split('\\');
    var regKey = Registry.CurrentUser;
    for (int i = 1; i < keys.Length; ++i)
    {
     var last = regKey.OpenSubKey(keys[i]);
     if (last == null)
     {
      builder.Append("  No information about SNC availaible").Append(Environment.NewLine);
      break;
     }
     regKey = last;
    }
    regKeyPath += @"\Common\SNC";
    // Registry.GetValue returns the -1 default when the value is absent but null when the key is
    // absent, and a null appends nothing after the label.
    builder.Append("  ").Append("ServerSessionKeyMode=").Append(Registry.GetValue(regKeyPath, "ServerSessionKeyMode", -1)).Append(Environment.NewLine);
    builder.Append("  ").Append("SNCMode=").Append(Registry.GetValue(regKeyPath, "SNCMode", -1)).Append(Environment.NewLine);
    builder.Append("  ").Append("SNCModeSmartTryKerberosFirst=").Append(Registry.GetValue(regKeyPath, "SNCModeSmartTryKerberosFirst", -1))
     .Append(Environment.NewLine);
    builder.Append("  ").Append("SNCServerTrustPrompt=").Append(Registry.GetValue(regKeyPath, "SNCServerTrustPrompt", -1)).Append(Environment.NewLine);
    // Read from the local machine hive, with "<N/A>" as the default when the value is absent.
    builder.Append("  ").Append("CurrentVersion=")
           .Append(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\SAP\SecureLogin", "CurrentVersion", "<N/A>")).Append(Environment.NewLine);

    // The provider can add its own lines; a null addendum appends nothing.
    builder.Append(DataProvider.EnvironmentReportAddendum ?? string.Empty);

    Logger.Debug(builder.ToString());
   }
   catch (Exception e)
   {
    Logger.Debug("LogProcessEnvironment() failed.", e);
   }
  }
 }
}
