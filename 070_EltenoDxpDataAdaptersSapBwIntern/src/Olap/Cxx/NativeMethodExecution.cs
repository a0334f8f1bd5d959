/*
 * Runs a delegate and rethrows any exception it raises as a NativeMethodExecutionException. That
 * exception carries the message "SafeExecute failed." and keeps the original as InnerException,
 * giving callers a single exception type to catch. The generic overload passes the delegate's
 * result through unchanged.
 */
using System;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
    class NativeMethodExecution
    {
        [Serializable]
        internal class NativeMethodExecutionException : Exception
        {
            internal NativeMethodExecutionException()
            {
            }

            internal NativeMethodExecutionException(string message, Exception cause)
                : base(message, cause)
            {
            }

            /// <summary>
            /// The serialization constructor lets this Serializable exception be rebuilt when it is
            /// deserialized.
            /// </summary>
            protected NativeMethodExecutionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
            {
            }
        }
        
        public static void SafeExecute(Action nativeDelegate)
        {
            try
            {
                nativeDelegate();
            }
            catch (Exception e)
            {
                throw new NativeMethodExecutionException("SafeExecute failed.", e);
            }
        }

        public static T SafeExecute<T>(Func<T> nativeDelegate)
        {
            try
            {
                return nativeDelegate();
            }
            catch (Exception e)
            {
                throw new NativeMethodExecutionException("SafeExecute failed.", e);
            }
        }
    }
}
