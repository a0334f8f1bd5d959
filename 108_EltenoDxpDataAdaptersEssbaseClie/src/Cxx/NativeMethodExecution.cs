using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx
{
    /// <summary>
    /// Funnels every failure of a native call into NativeMethodExecutionException, so callers need
    /// to catch only one exception type.
    /// </summary>
    internal class NativeMethodExecution
    {
        /// <summary>
        /// Wrapper around native method execution. Catches any exception happening due to an invalid state of
        /// the execution environment, such as a failing access to shared memory.
        /// </summary>
        /// <param name="nativeDelegate">The native method invocation to attempt</param>
        /// <exception cref="NativeMethodExecutionException">An invalid state was detected in the execution environment</exception>
        public static void SafeExecute(Action nativeDelegate)
        {
            try
            {
                nativeDelegate();
            }
            catch (Exception e)
            {
                // The original exception is kept as the inner exception for diagnosis.
                throw new NativeMethodExecutionException("SafeExecute failed.", e);
            }
        }

        /// <summary>
        /// Serializable, with the protected constructor that runtime serialization of exceptions
        /// needs.
        /// </summary>
        [Serializable]
        internal class NativeMethodExecutionException : Exception
        {
            internal NativeMethodExecutionException()
            {
            }

            internal NativeMethodExecutionException(string message, Exception cause) : base(message, cause)
            {
            }

            protected NativeMethodExecutionException(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }

        /// <summary>
        /// Value-returning form of the wrapper above, with the same wrapping of any thrown
        /// exception.
        /// </summary>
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
