/*
 * Holds text as an ICompositeValue of type CLOB, built from either a string or a char array. Null
 * input and empty input both become the empty string. IsNull is true exactly when the stored text
 * is empty.
 */
using System;
using System.Data;
using System.Text;
using Composite.Data.CompositeClient;

namespace Composite.Data.Types
{
    internal struct CompositeClob : ICompositeValue
    {
        private readonly bool isNull;
        private readonly CompositeDbType type;
        private readonly string value;

        public CompositeClob(string str)
        {
            // Null is normalised to empty here, so GetValue on an instance built by these
            // constructors never returns null.
            if (str == null || str == string.Empty)
            {
                value = string.Empty;
            }
            else
            {
                value = str;
            }
            type = CompositeDbType.CLOB;
            // For example, an empty string and a null string both give IsNull true, while a single
            // space gives false.
            isNull = value == string.Empty;
        }

        public CompositeClob(char[] array)
        {
            if (array == null || array.Length == 0)
            {
                value = string.Empty;
            }
            else
            {
                // Builds the string from every character of the array, in order.
                StringBuilder sb = new StringBuilder();
                sb.Append(array);
                value = sb.ToString();
            }
            type = CompositeDbType.CLOB;
            isNull = value == string.Empty;
        }

        public string GetValue()
        {
            return value;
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
            get { return typeof (CompositeClob); }
        }

        public string CompositeTypeName
        {
            get { return "CompositeClob"; }
        }

        #endregion
    }
}
