/*
 * Converts each item's content to a string, giving an array of the same length with "NA" as null,
 * e.g. ["a","NA"] gives ["a", null].
 */
using System;
using System.Collections.Generic;

namespace Tibco.SplusServer.Api.Domain.Converter
{
    public class CharacterItemConverter : AbstractItemConverter
    {
        public CharacterItemConverter(List<Item> items) : base(items)
        {
        }

        /// <summary>
        /// A new array is built on every access.
        /// </summary>
        public override Array ToArray
        {
            get
            {
                String[] ret = new String[Items.Count];
                for (int i = 0; i < ret.GetLength(0); i++)
                {
                    ret[i] = DataParser.ParseNullableString(Items[i].Content);
                }
                return ret;
            }
        }
    }
}
