using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.Utilities
{
    /// <summary>
    /// A simple mechanism for keeping track of and executing callbacks.
    /// </summary>
    /// <remarks>
    /// There is no strict thread safety (the registry might not change while an invoker runs), yet mistakes are easy to spot during testing.
    /// </remarks>
    internal class CallbackRegistry
    {
        /// <summary>
        /// Guards only the list; callbacks are invoked outside the lock.
        /// </summary>
        private readonly object syncLock = new object();
        private readonly List<CallbackRegistrationToken> callbacks = new List<CallbackRegistrationToken>();

        /// <summary>
        /// Registers a callback and returns an <see cref="IDisposable"/> for removing it again.
        /// </summary>
        public IDisposable Register(Action action)
        {
            var token = new CallbackRegistrationToken(this, action);
            lock (syncLock)
            {
                callbacks.Add(token);
            }
            return token;
        }

        public void Clear()
        {
            lock (syncLock)
            {
                callbacks.Clear();
            }
        }

        /// <summary>
        /// Returns an <see cref="Action"/> that when invoked will invoke all registered callbacks and then unregister them.
        /// </summary>
        public Action GetCallbackInvoker()
        {
            // The list is snapshotted and cleared together, so each registered callback goes to at
            // most one invoker, and callbacks registered afterwards wait for the next one.
            var tokens = new List<CallbackRegistrationToken>();
            lock (syncLock)
            {
                tokens.AddRange(callbacks);
                callbacks.Clear();
            }
            return delegate ()
            {
                // Runs in registration order; an exception stops the remaining callbacks, and
                // those are already unregistered, so they are lost.
                tokens.ForEach(delegate (CallbackRegistrationToken token)
                {
                    token.InvokeCallback();
                });
            };
        }

        /// <summary>
        /// Removes by reference; removing a token that was already taken by an invoker or cleared
        /// does nothing.
        /// </summary>
        private void Unregister(CallbackRegistrationToken token)
        {
            lock (syncLock)
            {
                callbacks.Remove(token);
            }
        }

        private class CallbackRegistrationToken : IDisposable
        {
            private readonly CallbackRegistry registry;
            private readonly Action callback;

            public CallbackRegistrationToken(CallbackRegistry registry, Action callback)
            {
                this.registry = registry;
                this.callback = callback;
            }

            public void InvokeCallback()
            {
                callback();
            }

            /// <summary>
            /// Disposing after the invoker took a snapshot does not stop that snapshot from calling
            /// the callback.
            /// </summary>
            public void Dispose()
            {
                registry.Unregister(this);
            }
        }
    }
}
