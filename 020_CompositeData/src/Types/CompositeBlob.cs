/*
 * Wraps a byte array as an ICompositeValue of type BLOB. The bytes are copied at construction, so
 * later changes to the caller's array do not affect it. Value and GetValue both return that held
 * copy.
 */
using System;
using System.Data;
using Composite.Data.CompositeClient;

namespace Composite.Data.Types
{
    internal struct CompositeBlob : ICompositeValue
    {
        private readonly bool isNull;
        private readonly CompositeDbType type;
        private readonly byte[] values;

        /// <summary>
        /// A null array maps to length 0, and the other constructor then stores an empty array.
        /// </summary>
        public CompositeBlob(byte[] array) : this(array, 0, array == null ? 0 : array.Length)
        {
        }

        public CompositeBlob(byte[] array, int offset, int length)
        {
            if (array == null)
            {
                values = new byte[0];
            }
            else
            {
                // Clamps the length so the copy stops at the end of the array. For example, a
                // 10-byte array with offset 4 and length 8 gives 6, so 6 bytes are copied.
                if (array.Length < offset + length)
                {
                    length = array.Length - offset;
                }
                values = new byte[length];
                Array.Copy(array, offset, values, 0, length);
            }
            type = CompositeDbType.BLOB;
            // IsNull stays false even when the input is null, because null input is stored as an
            // empty array.
            isNull = false;
        }

        public byte[] GetValue()
        {
            return values;
        }

        #region ICompositeValue Members

        public bool IsNull
        {
            get { return isNull; }
        }

        public CompositeDbType CompositeDbType
        {
            get { return type; }
        }

        public DbType DbType
        {
            get { return DbType.Object; }
        }


        public Object Value
        {
            get { return GetValue(); }
        }

        public Type SystemType
        {
            get { return typeof (CompositeBlob); }
        }

        public string CompositeTypeName
        {
            get { return "CompositeBlob"; }
        }

        #endregion
    }
}
