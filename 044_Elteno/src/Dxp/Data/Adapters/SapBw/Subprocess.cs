/*
 * Abstract handle on an external process. Subclasses set the executable and arguments, start it,
 * and wait for or kill it. They also expose its id, exit state and environment, and call OnExited
 * to raise Exited.
 */
using System;
using System.Collections.Specialized;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
	internal abstract class Subprocess : IDisposable
	{
		public event EventHandler Exited;

		public abstract int Id { get; }

		public abstract bool HasExited { get; }

		public abstract int ExitCode { get; }

		public abstract StringDictionary EnvironmentVariables { get; }

		public abstract void SetStartInfo(string applicationFileName, string commandLineArguments);

		public abstract bool Start();

		public abstract void WaitForExit();

		public abstract void Kill();

		public abstract void Dispose();

		protected void OnExited()
		{
			if (this.Exited != null)
			{
				this.Exited(this, EventArgs.Empty);
			}
		}
	}
}
