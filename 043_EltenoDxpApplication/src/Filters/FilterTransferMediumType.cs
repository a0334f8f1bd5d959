/*
 * Serializable internal enumeration with three members, valued 0 to 2 in declaration order.
 */
namespace Elteno.Dxp.Application.Filters
{
    using System;

    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Internal;

    [Serializable]
    internal enum FilterTransferMediumType
    {
        Filters,

        FilterGroups,

        TableGroups
    }
}
