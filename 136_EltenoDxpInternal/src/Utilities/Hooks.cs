using System;
using System.Diagnostics;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Bundles a bunch of Hooks for unit test.
	///
	/// These hooks are meant to be used in unit tests where there are no
	/// side effects internally in the product, or where the side effects
	/// don't cause any problems in the unit test.
	///
	/// If you need to add a check in the product, for scenarios that don't
	/// work in unit tests, you should use the internal Action UnitTest.ClassInit.
	/// </summary>
	internal static class Hooks
	{
		internal static class ScheduledUpdates
		{
			#region member fields
			public static readonly Hook BeforeLoadingDocument = new Hook();
			public static readonly Hook AnalysisIsLoading = new Hook();
			public static readonly Hook CancelCanBeTriggered = new Hook();
			public static readonly Hook TryRemovePerformed = new Hook();
			#endregion
		}

		public class Hook
		{
			public event Action Called;
			/// <summary>
			/// Without UNIT_TEST defined, the compiler removes calls to this method entirely,
			/// arguments included.
			/// </summary>
			[Conditional("UNIT_TEST")]
			public void Call()
			{
				if (Called != null)
				{
					Called();
				}
			}

			/// <summary>
			/// Disposing the returned object unsubscribes the action, so a using block scopes the
			/// hook to one test.
			/// </summary>
			public IDisposable OnCalled(Action action)
			{
				Called += action;
				return new Cleanup(this, action);
			}

			private class Cleanup : IDisposable
			{
				private readonly Hook hook;
				private readonly Action action;

				public Cleanup(Hook hook, Action action)
				{
					this.hook = hook;
					this.action = action;
				}

				public void Dispose()
				{
					hook.Called -= action;
				}
			}

		}

		public class Hook<T>
		{
			public event Action<T> Called;

			public void OnCalledWith<TValue>(Action<TValue> action)
			{
				Called += delegate(T value)
				{
					// This assumes T is an ITable at run time, and any other type throws
					// InvalidCastException when the hook fires. The subscription cannot be
					// removed.
					action(((ITable) (object) value).Property<TValue>());
				};
			}

			[Conditional("UNIT_TEST")]
			public void Call(T value)
			{
				if (Called != null)
				{
					Called(value);
				}
			}
		}

		public static readonly Hook ExportSheetRendering = new Hook();
		public static readonly Hook PlotDataEvaluation = new Hook();
		public static readonly Hook PlotRendering = new Hook();
		public static readonly Hook GetLegend = new Hook();
		public static readonly Hook ColumnValuesMaterialization = new Hook();
		public static readonly Hook<System.Net.HttpListenerContext> WebViewReadRequest = new Hook<System.Net.HttpListenerContext>();
		public static readonly Hook<System.Net.HttpListenerContext> WebViewReadRequestResponded = new Hook<System.Net.HttpListenerContext>();
		public static readonly Hook<object> WebViewCancelAllReadOperations = new Hook<object>();
		public static readonly Hook ComputeSnapshotDataView = new Hook();
		public static readonly Hook TableColumnCollectionPresentGuidsCompute = new Hook();
		public static readonly Hook MruListItemEvaluation = new Hook();
		public static readonly Hook WebAnalysisRootCreated = new Hook();
	}
}
