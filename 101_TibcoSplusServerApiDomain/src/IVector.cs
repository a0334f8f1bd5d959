/*
 * Describes a typed vector of Items with a name, a DataType, attributes and a length. It also
 * offers typed views of the items as integer, numeric or string arrays, as an untyped Array, and
 * as the matching system Type.
 */
using System;
using System.Collections.Generic;

namespace Tibco.SplusServer.Api.Domain
{
    public interface IVector
    {
        new List<Attr> Attrs { get; set; }

        int[] IntegerItems { get; }

        List<Item> Items { get; set; }

        Array ItemsAsArray { get; }

        int Length { get; set; }

        new string Name { get; set; }

        double[] NumericItems { get; }

        string[] StringItems { get; }

        Type SystemType { get; }

        new DataType Type { get; set; }
    }
}
