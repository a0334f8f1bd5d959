/*
 * Converts each item's content to a nullable double under invariant culture, one element per item,
 * with "NA" or unparsable text as null, e.g. ["1.5","NA"] gives [1.5, null].
 */
using System;
using System.Collections.Generic;

namespace Tibco.SplusServer.Api.Domain.Converter
{
    public class NumericItemConverter : AbstractItemConverter
    {
        public NumericItemConverter(List<Item> items) : base(items)
        {
        }

        public override Array ToArray
        {
            get
            {
                double?[] ret = new double?[Items.Count];
                for (int i = 0; i < ret.GetLength(0); i++)
                {
                    ret[i] = DataParser.ParseNullableDouble(Items[i].Content);
                }
                return ret;
            }
        }
    }
}
