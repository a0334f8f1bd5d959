/*
 * Wraps System.Diagnostics.Process behind the Subprocess base class. SetStartInfo creates the
 * process, so it must run before Start, Id, HasExited, ExitCode, WaitForExit, Kill or Dispose,
 * which all dereference it. Environment variables set before SetStartInfo go into a local buffer
 * that SetStartInfo copies into the start info. The process's Exited event is forwarded to the
 * base OnExited.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal class NormalSubprocess : Subprocess
    {
        private Process implementation;
        private StringDictionary environmentVariables;

        public override int Id
        {
            get
            {
                return this.implementation.Id;
            }
        }

        public override bool HasExited
        {
            get
            {
                return this.implementation.HasExited;
            }
        }

        public override int ExitCode
        {
            get
            {
                return this.implementation.ExitCode;
            }
        }

        public override StringDictionary EnvironmentVariables
        {
            get
            {
                // Once the process exists, its own dictionary is returned so edits reach the child
                // process. Before that, a buffer is created lazily to hold them.
                if (this.implementation != null)
                {
                    return this.implementation.StartInfo.EnvironmentVariables;
                }
                else
                {
                    if (this.environmentVariables == null)
                    {
                        this.environmentVariables = new StringDictionary();
                    }

                    return this.environmentVariables;
                }
            }
        }

        public override void SetStartInfo(string applicationFileName, string commandLineArguments)
        {
            this.implementation = new Process();
            // Shell execution is off, which redirecting the standard streams requires. All three
            // streams are redirected and no console window is shown.
            this.implementation.StartInfo = new ProcessStartInfo()
            {
                FileName = applicationFileName,
                Arguments = commandLineArguments,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            if (this.environmentVariables != null)
            {
                // Buffered entries are written over the environment the start info inherits from
                // the current process, so a buffered key replaces an inherited one.
                foreach (DictionaryEntry entry in this.environmentVariables)
                {
                    this.implementation.StartInfo.EnvironmentVariables[(string)entry.Key] = (string)entry.Value;
                }
            }

            this.implementation.Exited += HandleExitedProcess;
            // Without EnableRaisingEvents the Exited event is never raised, and
            // HandleExitedProcess would not run.
            this.implementation.EnableRaisingEvents = true;
        }

        public override bool Start()
        {
            return this.implementation.Start();
        }

        public override void WaitForExit()
        {
            this.implementation.WaitForExit();
        }

        public override void Kill()
        {
            this.implementation.Kill();
        }

        public override void Dispose()
        {
            implementation.Dispose();
        }

        private void HandleExitedProcess(object sender, EventArgs e)
        {
            base.OnExited();
        }
    }
}
