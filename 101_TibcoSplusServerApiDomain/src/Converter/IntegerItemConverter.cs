/*
 * Converts each item's content to a nullable int, giving an array as long as Items in which "NA"
 * or unparsable text is null, e.g. ["3","NA","x"] gives [3, null, null].
 */
using System;
using System.Collections.Generic;

namespace Tibco.SplusServer.Api.Domain.Converter
{
    public class IntegerItemConverter : AbstractItemConverter
    {
        public IntegerItemConverter(List<Item> items) : base(items)
        {
        }

        public override Array ToArray
        {
            get
            {
                int?[] ret = new int?[Items.Count];
                for (int i = 0; i < ret.GetLength(0); i++)
                {
                    ret[i] = DataParser.ParseNullableInteger(Items[i].Content);
                }
                return ret;
            }
        }
    }
}
