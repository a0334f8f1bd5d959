using DraraNor.SB.Lite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace DraraNor.SB
{
    /**
     * Internal DraraNor Utilities 
     */    
    [ManualPort]
    class SBUtil
    {
        #region Public Enviroment API

        public const string DRARANOR_TUPLE_CHARSET = "DRARANOR_TUPLE_CHARSET";
        private static int s_encoding_set = 0;
        private static Encoding s_encoding = Encoding.UTF8;
        private static readonly object s_encoding_lock = new object();
        
        public static Encoding Encoding
        {
            get
            {
                // Only the first caller reads the environment. Callers that race with it wait on
                // the lock until the assignment below is done.
                lock (s_encoding_lock)
                {
                    if (Interlocked.CompareExchange(ref s_encoding_set,1, 0) == 0)
                    {
                        String env = Environment.GetEnvironmentVariable(DRARANOR_TUPLE_CHARSET);
                        if (!String.IsNullOrWhiteSpace(env))
                        {
                            // An unknown charset name makes GetEncoding throw. The flag is already 1,
                            // so later calls skip the lookup and return UTF8 without throwing.
                            s_encoding = Encoding.GetEncoding(env);
                        }
                    }
                    return s_encoding;
                }
            }
        }

        #endregion Public Enviroment API        
        #region Other API

        public static int GetJavaHashCode(String s)
        {
            int hash = 0;
            if (s == null)
                return hash;

            int length = s.Length;

            if (length > 0)
            {
                // this replicates java.lang.String.hashCode(), since the hash values need to 
                // be the same for our dotnet and java code.
                int offset = 0;
                for (int i = 0; i < length; i++)
                {
                    // Arithmetic is unchecked by default, so the result wraps on overflow the same
                    // way Java's int does. "ab" gives 31*97 + 98 = 3105.
                    hash = 31 * hash + s[offset++];
                }
            }
            return hash;
        }

        /// <summary>
        /// Compares byte arrays for equality.
        /// </summary>
        public static bool CompareByteArrays(byte[] first, byte[] second)
        {
            // Throws ArgumentNullException if either array is null; two nulls do not compare
            // equal.
            return first.SequenceEqual(second);
        }
        /// <summary>
        /// Checks to see if provided object is a list
        /// </summary>
        public static bool IsList(object obj)
        {
            System.Type type = obj.GetType();
            // Only types that implement IList<object> match, so List<int> and int[] return false
            // while string[] returns true through array covariance. Throws NullReferenceException
            // for null.
            return typeof(IList<object>).IsAssignableFrom(type);
        }
        /// <summary>
        /// Checks to see if provided object is a byte array
        /// </summary>
        public static bool IsByteArray(object obj)
        {
            System.Type type = obj.GetType();
            return typeof(byte[]).IsAssignableFrom(type);
        }

        /// <summary> 
        /// Compute the Java hash of a byte[].
        /// </summary>
        /// @exclude
        internal static int NotMD5HashCode(byte[] bytes)
        {
            if (bytes == null)
                return 0;

            if (bytes.Length == 0)
                return 0;

            int hash = 0;
            int offset = bytes.Length - 1;
            while (offset >= 0)
            {
                // Walks from the last byte to the first and sign-extends each byte as Java's byte
                // does, so 0xFF adds -1. The result therefore differs from Arrays.hashCode on the
                // same array unless it is a palindrome.
                hash = 31 * hash + (sbyte)(bytes[offset--]);
            }

            return hash;
        }
        #endregion Other API        
    }
}
