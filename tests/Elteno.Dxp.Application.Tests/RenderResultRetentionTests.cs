using System;
using System.Threading;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The render results a web view keeps for the client's reads: results the view froze
	/// (still being read) outlive the cleanup of expired results.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class RenderResultRetentionTests
	{
		private sealed class Result : IDisposable
		{
			public string Name;
			public bool Disposed;
			public void Dispose() => Disposed = true;
		}

		/// <summary>A clock the test moves, whose one-shot timer the test fires.</summary>
		private sealed class ManualTime : ITimeProvider
		{
			public DateTime Now { get; set; } = new DateTime(2024, 1, 1);
			public TimerCallback Pending;

			public IDisposable Timer(TimerCallback onTimer, int dueTime)
			{
				Pending = onTimer;
				return new Timer(_ => { }, null, Timeout.Infinite, Timeout.Infinite);
			}
		}

		[Fact]
		public void Cleanup_OfExpiredResults_KeepsEveryFrozenOne()
		{
			AnalysisHost.Run(application =>
			{
				var time = new ManualTime();
				var first = new Result { Name = "first" };
				var second = new Result { Name = "second" };
				using (var buffer = new RenderResultBuffer<Result>(ApplicationThread.ApplicationThreadOfCurrentThread, 5, 1000, time))
				{
					buffer.Add(first);
					buffer.Add(second);
					buffer.Add(new Result { Name = "latest" });
					buffer.FreezeItem(r => r.Name != "latest");

					time.Now = time.Now.AddSeconds(10);
					time.Pending(null);

					Assert.Equal(3, buffer.Length);
					Assert.False(first.Disposed);
					Assert.False(second.Disposed);
				}
			});
		}
	}
}
