/*
 * Immutable pair of an integer type code and a string: getSqlType returns the code and ToString
 * returns the string exactly as given, without formatting or validation.
 */
namespace Composite.Data.Common
{

    /// <summary> Implementation of the interval type.
    /// 
    /// </summary>
    internal sealed class IntervalImpl
    {
        private readonly int type;
        private readonly System.String val;

        public IntervalImpl(int type, System.String val)
        {
            this.type = type;
            this.val = val;
        }

        public int getSqlType()
        {
            return type;
        }

        override public System.String ToString()
        {
            return val;
        }
    }
}
