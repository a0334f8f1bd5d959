/*
 * Contract for writing a value's text onto a supplied StringBuilder rather than returning a
 * string.
 */
using System.Text;


namespace Elteno.Dxp.Data.Adapters.Odbc.Formatting {
    internal interface ISimpleFormatter<in TValue> {
        void Format(TValue value, StringBuilder appender);
    }
}
