/*
 * Formats and parses prompt values in an invariant form, always as the DateTime value type,
 * through the invariant prompt value visitors. It is a single shared instance that GetFormatter
 * returns for every time type.
 */
using System;
using Elteno.Dxp.Data.Formatters;

namespace Elteno.Dxp.Data.Access.Modeling.Prompting
{
    sealed class InvariantDateTimeDataFormatter : IDataFormatter
    {
        public static readonly IDataFormatter Instance = new InvariantDateTimeDataFormatter();

        private InvariantDateTimeDataFormatter()
        {
        }

        public string Format(object obj)
        {
            var visitor = new InvariantPromptValueFormatter(obj);
            return DataValueType.DateTime.Accept(visitor);
        }

        /// <summary>
        /// Invalid values have no invariant text; null is returned for any error.
        /// </summary>
        public string FormatInvalid(string error)
        {
            return null;
        }

        public object Parse(string str)
        {
            return DataValueType.DateTime.Accept(new InvariantPromptValueParser(str));
        }

        /// <summary>
        /// On failure the result is null rather than a default DateTime.
        /// </summary>
        public bool TryParse(string str, out object result)
        {
            DateTime dateTime;
            if (InvariantPromptValueParser.TryParseDateTime(str, out dateTime))
            {
                result = dateTime;
                return true;
            }
            result = null;
            return false;
        }
    }
}
