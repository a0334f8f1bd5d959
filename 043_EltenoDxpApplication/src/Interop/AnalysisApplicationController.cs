/*
 * Coordinates the start and exit of an AnalysisApplication driven from a COM client. A start
 * request from the COM server reaches StartWithCookie, which sets hasStartBegun. The host blocks
 * in WaitForStart until start or exit happens, then supplies the application through
 * SetAnalysisApplication and fires the LoadViews and Started callbacks. The start and exit flags
 * and the application reference are guarded by startStopLock, using Monitor Wait and PulseAll. The
 * COM server lives in a separate AppDomain. DisconnectComProxyDomain stores that domain in a state
 * dictionary, and CreateOrConnectComProxyDomain restores it, passing the callback across through
 * the COM global interface table.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Utility = Elteno.Dxp.Internal.Utilities.ExceptionHelper;

namespace Elteno.Dxp.Application.Interop
{
    internal sealed class AnalysisApplicationController : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Dictionary keys shared by DisconnectComProxyDomain, which writes them, and
        /// CreateOrConnectComProxyDomain, which reads them back.
        /// </summary>
        private const string ComServerAppDomainStateKey = "ComServerAppDomain";
        private const string MarshalByRefComServerStateKey = "MarshalByRefComServer";
        private const string ComStartCommandLineStateKey = "ComStartCommandLine";
        private const string ComCallbackCookieStateKey = "ComCallbackCookie";

        private static ILog log = LogManager.GetLogger(typeof(AnalysisApplicationController));

        /// <summary>
        /// Null until CreateOrGetCurrentController first runs; GetCurrentController never creates
        /// it.
        /// </summary>
        private static AnalysisApplicationController currentController;

        private IAnalysisApplicationControllerCallback callback;
        private AppDomain comServerAppDomain;
        private AnalysisApplicationControllerMarshalByRefComServer marshalByRefComServer;
        private readonly object startStopLock;
        private bool hasStartBegun;
        private bool hasExitBegun;
        private AnalysisApplication analysisApplication;
        private string startCommandLine;

        public AnalysisApplicationController(IAnalysisApplicationControllerCallback controllerCallback = null)
        {
            // With no callback supplied, a ComCallback wrapping null turns every Invoke call into
            // a no-op until a start replaces it.
            this.callback = controllerCallback ?? new ComCallback(null);
            this.startStopLock = new object();
            this.analysisApplication = null;
            this.hasStartBegun = false;
            this.hasExitBegun = false;
            this.startCommandLine = string.Empty;
        }

        public static AnalysisApplicationController CreateOrGetCurrentController()
        {
            if (currentController == null)
            {
                currentController = new AnalysisApplicationController(null);
            }
            return currentController;
        }

        public static AnalysisApplicationController GetCurrentController()
        {
            return currentController;
        }

        /// <summary>
        /// Exits the application.
        /// </summary>
        public void Exit()
        {
            if (log.IsInfoEnabled)
            {
                log.Info("Exiting.");
            }

            AnalysisApplication application = null;
            lock (startStopLock)
            {
                // Once start has begun, exit waits for SetAnalysisApplication so the running
                // application can be told to exit. If start never began, only the flag is set.
                if (hasStartBegun)
                {
                    while (this.analysisApplication == null)
                    {
                        Monitor.Wait(startStopLock);
                    }
                    application = this.analysisApplication;
                }
                // Setting hasExitBegun and pulsing wakes WaitForStart, which then returns false,
                // and makes any later StartWithCookie throw.
                hasExitBegun = true;
                Monitor.PulseAll(startStopLock);
            }

            if (application != null)
            {
                // Runs outside the lock, so the application's shutdown does not hold
                // startStopLock.
                application.GetService<ApplicationThread>().Invoke(delegate
                {
                    application.Exit();
                });
            }

            if (log.IsInfoEnabled)
            {
                log.Info("Application has been instructed to exit.");
            }
        }

        /// <summary>
        /// Prevents this <see cref="MarshalByRefObject"/> instance's lifetime
        /// from expiring.
        /// </summary>
        /// <returns>
        /// Always returns <see langword="null"/> to prevent lifetime expiry.
        /// </returns>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Dispose()
        {
            // Only a COMException from the Exited callback is logged and swallowed, so the server
            // and domain are still torn down. Any other exception propagates and skips that
            // teardown.
            try
            {
                InvokeExited();
            }
            catch (COMException e)
            {
                log.Error("Failed to call InvokeExited on ApplicationController.", e);
            }

            if (marshalByRefComServer != null)
            {
                marshalByRefComServer.Dispose();
                marshalByRefComServer = null;
            }

            if (comServerAppDomain != null)
            {
                try
                {
                    AppDomain.Unload(comServerAppDomain);
                }
                catch (CannotUnloadAppDomainException)
                {
                }
                // The field is cleared even when the unload fails.
                comServerAppDomain = null;
            }
        }

        internal void StartWithCookie(uint callbackCookie, string commandLine)
        {
            // The COM server registered the callback in the global interface table under this
            // cookie. Revoking it fetches the object here and removes the entry, so the cookie
            // cannot be used again.
            object comCallback = ComHelper.RevokeFromGlobalInterfaceTable(callbackCookie);
            startCommandLine = commandLine ?? string.Empty;

            if (log.IsInfoEnabled)
            {
                if (ComHelper.IsNull(comCallback))
                {
                    log.Info("Starting without callback.");
                }
                else
                {
                    log.Info("Starting with callback.");
                }
            }

            // The callback is replaced before the exit check, so it is kept even when this call
            // then throws.
            callback = new ComCallback(comCallback);

            lock (startStopLock)
            {
                // Checking the exit flag and setting the start flag under one lock means Exit sees
                // either a start or none, never half of one.
                if (hasExitBegun)
                {
                    throw Utility.InvalidOperation("Start() cannot be called after Exit() has been called.");
                }
                hasStartBegun = true;
                Monitor.PulseAll(startStopLock);
            }
        }

        internal void CreateOrConnectComProxyDomain(Dictionary<string, object> state)
        {
            // The presence of the domain key means an earlier DisconnectComProxyDomain saved
            // state, and the proxy and command-line keys are then read without checking. The
            // cookie key exists only if a non-null callback was registered.
            if (state.ContainsKey(ComServerAppDomainStateKey))
            {
                comServerAppDomain = (AppDomain)state[ComServerAppDomainStateKey];
                marshalByRefComServer = (AnalysisApplicationControllerMarshalByRefComServer)state[MarshalByRefComServerStateKey];
                startCommandLine = (string)state[ComStartCommandLineStateKey];

                if (state.ContainsKey(ComCallbackCookieStateKey))
                {
                    object comCallback = ComHelper.RevokeFromGlobalInterfaceTable((uint)state[ComCallbackCookieStateKey]);
                    callback = new ComCallback(comCallback);
                }
                else
                {
                    callback = new ComCallback(null);
                }

                // Restored state stands for a start that already happened, so WaitForStart returns
                // without blocking.
                hasStartBegun = true;
            }
            else
            {
                // First connection: a new domain is created with this domain's setup, and the
                // server is built inside it and unwrapped as a proxy.
                AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
                comServerAppDomain = AppDomain.CreateDomain("COM Server Domain", null, setup);
                marshalByRefComServer = (AnalysisApplicationControllerMarshalByRefComServer)comServerAppDomain.CreateInstanceAndUnwrap(
                    typeof(AnalysisApplicationControllerMarshalByRefComServer).Assembly.FullName,
                    typeof(AnalysisApplicationControllerMarshalByRefComServer).FullName);
            }

            // On both paths the server is pointed at this controller, releasing COM calls that are
            // waiting for a controller.
            marshalByRefComServer.SetController(this);
        }

        internal void DisconnectComProxyDomain(Dictionary<string, object> state)
        {
            ComCallback comCallback = callback as ComCallback;
            // State is saved only when a server exists and the callback is a ComCallback. Clearing
            // the fields afterwards keeps Dispose from unloading the handed-over domain.
            if (marshalByRefComServer != null && comCallback != null)
            {
                marshalByRefComServer.ClearController();

                state[ComServerAppDomainStateKey] = comServerAppDomain;
                state[MarshalByRefComServerStateKey] = marshalByRefComServer;
                state[ComStartCommandLineStateKey] = startCommandLine;

                object wrapped = comCallback.GetWrappedImplementation();
                // A null callback gets no cookie, so on reconnect the callback falls back to
                // ComCallback(null).
                if (!ComHelper.IsNull(wrapped))
                {
                    uint cookie = ComHelper.RegisterInGlobalInterfaceTable(wrapped);
                    state[ComCallbackCookieStateKey] = cookie;
                }

                comServerAppDomain = null;
                marshalByRefComServer = null;
            }
        }

        internal void SetAnalysisApplication(AnalysisApplication analysisApplication)
        {
            lock (startStopLock)
            {
                this.analysisApplication = analysisApplication;
                Monitor.PulseAll(startStopLock);
            }
        }

        /// <summary>
        /// Unlike Exit, this does not wait for the application; calling the LoadViews or Started
        /// callbacks before SetAnalysisApplication throws.
        /// </summary>
        private AnalysisApplication RequireAnalysisApplication()
        {
            lock (startStopLock)
            {
                if (analysisApplication == null)
                {
                    throw new InvalidOperationException("Attempt to invoke callback before the AnalysisApplication has been set.");
                }
                return analysisApplication;
            }
        }

        internal void InvokeLoadViews()
        {
            // The context is disposed whether the callback returns or throws, and the exception is
            // rethrown after logging.
            using (LoadViewsContext context = new LoadViewsContext(RequireAnalysisApplication()))
            {
                log.Debug("Invoking LoadViews on COM callback.");
                try
                {
                    callback.LoadViews(context);
                }
                catch (Exception e)
                {
                    if (log.IsErrorEnabled)
                    {
                        log.Error("Failed to invoke LoadViews on COM callback.", e);
                    }
                    throw;
                }
            }
        }

        internal void InvokeStarted()
        {
            using (StartContext context = new StartContext(RequireAnalysisApplication()))
            {
                log.Debug("Invoking Started on COM callback.");
                try
                {
                    callback.Started(context);
                }
                catch (Exception e)
                {
                    log.Error("Failed to invoke Started on COM callback.", e);
                    throw;
                }
            }
        }

        internal void InvokeExited()
        {
            // The exit context needs no application, so Dispose can fire Exited even if no
            // application was ever set.
            ExitContext context = new ExitContext();
            log.Debug("Invoking Exited on COM callback.");
            try
            {
                callback.Exited(context);
            }
            catch (Exception e)
            {
                if (log.IsErrorEnabled)
                {
                    log.Error("Failed to invoke Exited on COM callback.", e);
                }
                throw;
            }
        }

        /// <summary>
        /// Returns true only if start began without exit. For example, Exit before any start leaves
        /// hasStartBegun false, so this returns false with the empty default command line.
        /// </summary>
        internal bool WaitForStart(out string commandLine)
        {
            lock (startStopLock)
            {
                while (!hasStartBegun && !hasExitBegun)
                {
                    Monitor.Wait(startStopLock);
                }
                commandLine = startCommandLine;
                return hasStartBegun && !hasExitBegun;
            }
        }
    }
}
