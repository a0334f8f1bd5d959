/*
 * Converts each item's content to a nullable bool, one element per item; "NA" and text other than
 * true or false become null, e.g. ["TRUE","NA"] gives [true, null].
 */
using System;
using System.Collections.Generic;

namespace Tibco.SplusServer.Api.Domain.Converter
{
    public class LogicalItemConverter : AbstractItemConverter
    {
        public LogicalItemConverter(List<Item> items) : base(items)
        {
        }

        public override Array ToArray
        {
            get
            {
                bool?[] ret = new bool?[Items.Count];
                for (int i = 0; i < ret.GetLength(0); i++)
                {
                    ret[i] = DataParser.ParseNullableBoolean(Items[i].Content);
                }
                return ret;
            }
        }
    }
}
