/*
 * Color lookup by CategoryKey, with indexed access to keys through GetIndexByKey and
 * GetKeyByIndex, plus adding, clearing, listing and a change trigger.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System.Collections.Generic;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals
{
    [DoNotUseOutsideAssembly]
    internal interface IColorMap
    {
        Color this[CategoryKey category] { get; set; }
        /// <summary>
        /// TryGetColor and Contains let callers test for a key before the indexer is used.
        /// </summary>
        bool TryGetColor(CategoryKey category, out Color color);
        bool Contains(CategoryKey category);
        int Count { get; }
        IList<CategoryKey> GetCategories();
        int GetIndexByKey(CategoryKey key);
        CategoryKey GetKeyByIndex(int index);
        void Add(CategoryKey category, Color color);
        void Clear();
        IList<KeyValuePair<CategoryKey, Color>> GetItems();
        Trigger GetChangedTrigger();
    }
}
