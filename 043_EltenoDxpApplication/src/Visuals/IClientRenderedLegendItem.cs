/*
 * Legend item that yields sub-item group boxes for a section box; categoryKeyMapper turns category
 * keys into long values, and createAxisTray fills a container for a document node.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals
{
    internal interface IClientRenderedLegendItem
    {
        IEnumerable<Box> GetSubItemGroups(
            Box subItemSectionBox,
            Func<CategoryKey, long> categoryKeyMapper,
            bool renderValues,
            bool renderAxisTrays,
            Action<DocumentNode, SequenceContainerBox> createAxisTray,
            LegendViewContext viewContext);
    }
}
