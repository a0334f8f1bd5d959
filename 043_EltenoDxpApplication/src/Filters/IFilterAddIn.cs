/*
 * Describes a filter kind by its display texts, icon, model type and type identifier, and lets
 * callers ask whether it can model a given column list.
 */
namespace Elteno.Dxp.Application.Filters
{
    using System;
    using System.Collections.Generic;

    using Elteno.Dxp.Data;
    using Elteno.Dxp.Framework.DocumentModel;

    internal interface IFilterAddIn
    {
        string ContextMenuName { get; }

        string DisplayName { get; }

        string IconUrl { get; }

        Type ModelType { get; }

        TypeIdentifier TypeId { get; }

        bool CanBeModelFor(IList<DataColumn> columns);

        string ToString();
    }
}
