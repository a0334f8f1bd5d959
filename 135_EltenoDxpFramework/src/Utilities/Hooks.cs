/*
 * Provides named static hooks: code under test invokes Call at points of interest, and tests
 * attach handlers with OnCalled or OnCalledWith to observe them. Because Call is conditional on
 * UNIT_TEST, the call sites are compiled away in other builds, so handlers only run when that
 * symbol is defined.
 */
using System;
using System.Diagnostics;

namespace Elteno.Dxp.Framework.Utilities
{
    /// <summary/>
	internal static class Hooks
	{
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

        public class Hook
        {
            public event Action Called;

            [Conditional("UNIT_TEST")]
            public void Call()
            {
                // With no subscribers the event is null and the call does nothing.
                this.Called?.Invoke();
            }

            public IDisposable OnCalled(Action action)
            {

                this.Called += action;
                // Disposing the returned object removes this handler, so a test can scope its
                // subscription with a using block.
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
                    this.hook.Called -= this.action;
                }
            }
        }
        public class Hook<T>
        {
            public event Action<T> Called;

            public void OnCalledWith<TValue>(Action<TValue> action)
            {
                // The argument is cast through object to TValue, so a value that is not a TValue
                // throws InvalidCastException when the hook is called.
                this.Called += arg => action((TValue)(object)arg);
            }

            /// <summary>
            /// As with Hook.Call, both the call and the evaluation of its argument are dropped when
            /// UNIT_TEST is not defined.
            /// </summary>
            [Conditional("UNIT_TEST")]
            public void Call(T value)
            {
                this.Called?.Invoke(value);
            }
        }
    }
}
