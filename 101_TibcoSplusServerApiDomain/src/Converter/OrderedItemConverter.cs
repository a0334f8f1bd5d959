/*
 * Converts items that hold 1-based positions into the labels they point to, using the label vector
 * that AttrFinder finds among the given attributes.
 */
using System;
using System.Collections.Generic;

namespace Tibco.SplusServer.Api.Domain.Converter
{
    public class OrderedItemConverter : AbstractItemConverter
    {
        private readonly List<Attr> _attrs;

        public OrderedItemConverter(List<Item> items, List<Attr> attrs) : base(items)
        {
            _attrs = attrs;
        }

        public override Array ToArray
        {
            get
            {
                String[] ret = new String[Items.Count];
                // Looked up once per access and shared by all items.
                Vector vector = AttrFinder.FindLabelAttrVector(_attrs.AsReadOnly());
                for (int i = 0; i < Items.Count; i++)
                {
                    int? index = DataParser.ParseNullableInteger(Items[i].Content);
                    if (!index.HasValue)
                    {
                        ret[i] = null;
                    }
                    else
                    {
                        // Positions start at 1, so content "2" picks vector.Items[1]; "NA" skips
                        // the lookup and yields null.
                        index = index - 1;
                        ret[i] = vector.Items[index.Value].Content;
                    }
                }
                return ret;
            }
        }
    }
}
