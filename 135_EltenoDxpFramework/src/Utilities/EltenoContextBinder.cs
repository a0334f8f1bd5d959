/*
 * Two disposable scopes, each of which sets a per-thread flag when it is created and puts the
 * earlier value back when it is disposed. Disposing nested scopes in reverse order of creation
 * restores each outer value. Both must be disposed on the thread that created them.
 */
using System;

namespace Elteno.Dxp.Framework.Utilities
{
    internal sealed class DataViewEvaluationCheck : IDisposable
    {
        /// <summary>
        /// ThreadStatic gives every thread its own copy, which starts as false.
        /// </summary>
        [ThreadStatic]
        private static bool enabled;

        public static bool Enabled => enabled;

        private readonly bool previousValue;
        private readonly int threadId;

        private bool isDisposed = false;

        /// <summary>
        /// The default argument of false means that a scope created without an argument turns the
        /// flag off for its lifetime.
        /// </summary>
        public DataViewEvaluationCheck(bool enabled = false)
        {
            previousValue = DataViewEvaluationCheck.enabled;
            threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            DataViewEvaluationCheck.enabled = enabled;
        }

        public void Dispose()
        {
            // The thread check runs before the isDisposed test, so even a repeated Dispose from
            // another thread throws.
            if (System.Threading.Thread.CurrentThread.ManagedThreadId != threadId)
                throw new InvalidOperationException($"{nameof(DataViewEvaluationCheck)} must be disposed on the same thread that created it.");

            // A second Dispose does nothing, so it cannot restore the saved value again after a
            // later scope has changed it.
            if (isDisposed)
                return;

            isDisposed = true;
            enabled = previousValue;
        }
    }

    internal sealed class DataViewEvaluationOnApplicationThreadSuppression : IDisposable
    {
        [ThreadStatic]
        private static bool isSupressed;

        public static bool IsSuppressed => isSupressed;

        private readonly bool previousValue;
        private readonly int threadId;

        private bool isDisposed = false;

        public DataViewEvaluationOnApplicationThreadSuppression()
        {
            previousValue = isSupressed;
            threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            isSupressed = true;
        }

        public void Dispose()
        {
            if (System.Threading.Thread.CurrentThread.ManagedThreadId != threadId)
                throw new InvalidOperationException($"{nameof(DataViewEvaluationOnApplicationThreadSuppression)} must be disposed on the same thread that created it.");

            if (isDisposed)
                return;

            isDisposed = true;
            isSupressed = previousValue;
        }
    }
}
