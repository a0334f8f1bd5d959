/*
 * Shows the crash prompt at most once per handler instance, however many threads report a crash.
 * The first caller sets handlingCrash under the lock and runs the dialogs on the application
 * thread. Later callers either return at once, if the crash is already handled, or wait on the
 * monitor until the first caller's finally block marks it handled and pulses. Exceptions from
 * service lookups and dialogs are swallowed.
 */
using System;
using System.Threading;

using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.CrashDump
{
    [DoNotUseOutsideAssembly]
    internal sealed class CrashHandler : ICrashHandler
    {
        private bool handlingCrash;
        private bool hasHandledCrash;

        public CrashHandler()
        {
            this.handlingCrash = false;
            this.hasHandledCrash = false;
        }

        public void HandleCrash(IServiceProvider serviceProvider, Exception exception)
        {
            // With a debugger attached, nothing is shown and no flag changes, so every call
            // returns immediately.
            if (System.Diagnostics.Debugger.IsAttached)
                return;

            lock (this)
            {
                if (this.hasHandledCrash)
                    return;

                if (this.handlingCrash)
                {
                    // Monitor.Wait releases the lock while blocked, which lets the first caller
                    // re-enter it in the finally block to set hasHandledCrash and pulse.
                    Monitor.Wait(this);
                    return;
                }

                this.handlingCrash = true;
            }

            try
            {
                var applicationThread = serviceProvider.GetService<ApplicationThread>();
                if (applicationThread == null)
                    return;

                // Runs the dialogs on the application thread. Answering Yes to the prompt opens
                // the diagnose dialog; any other result ends the handling.
                applicationThread.Invoke(() =>
                {
                    try
                    {
                        var application = serviceProvider.GetService<AnalysisApplication>();
                        if (application == null)
                            return;

                        using (var crashDialog = new CrashDialog())
                        {
                            if (ShowDialog(crashDialog) != System.Windows.Forms.DialogResult.Yes)
                                return;

                            using (var dump = new CrashDiagnoseDialog(application, exception))
                                ShowDialog(dump);
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even if the dialogs threw or no application thread was found, so waiting
                // callers are always released.
                lock (this)
                {
                    this.hasHandledCrash = true;
                    Monitor.PulseAll(this);
                }
            }
        }

        private static System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.Form form)
        {
            // Parents the dialog on the main form while that form is running; otherwise the dialog
            // is shown without an owner.
            if (MainForm.IsRunning)
                return form.ShowDialog(MainForm.Current);
            return form.ShowDialog();
        }
    }
}
