/*
 * Collects named load timings: BeginLoadBlock returns a stopwatch started at creation, and
 * disposing it appends the elapsed milliseconds, as in '42 ms', to LoadEntries under the block
 * name. NameValueCollection.Add keeps earlier values, so repeated blocks with one name accumulate
 * rather than overwrite.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;

using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.Persistence
{
	internal sealed class DocumentLoadInfo
	{
		private readonly NameValueCollection loadEntries = new NameValueCollection();

		internal NameValueCollection LoadEntries { get { return loadEntries; } }

		internal IDisposable BeginLoadBlock(InfoType entryName)
		{
			return this.BeginLoadBlock(entryName.ToString());
		}

		internal IDisposable BeginLoadBlock(string entryName)
		{ 
			return new DisposableStopwatch(this, entryName);
		}

		internal enum InfoType
		{
			DocumentLoadTime = 0, // processing xml as strings and doing document clone
		}

		internal class DisposableStopwatch : IDisposable
		{
			private readonly DocumentLoadInfo parent;

			internal DisposableStopwatch(DocumentLoadInfo parent, string name)
			{
				this.parent = parent;

				this.Name = name;
				this.Start();
			}

			protected DisposableStopwatch() { }

			~DisposableStopwatch()
			{
				CorePerformanceCounters.DocumentModelFramework.FinalizerCalledFramework();
				Dispose(false);
			}

			protected string Name { get; set; }
			protected Stopwatch Stopwatch { get; set; }

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			protected void Start()
			{
				this.Stopwatch = new Stopwatch();
				this.Stopwatch.Start();
			}

			/// <summary>
			/// Only an explicit Dispose records the time; the finalizer passes false, so an
			/// undisposed block adds no entry.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					this.Stopwatch.Stop();
					this.parent.loadEntries.Add(this.Name, this.Stopwatch.ElapsedMilliseconds.ToString() + " ms");
				}
			}
		}
	}
}
