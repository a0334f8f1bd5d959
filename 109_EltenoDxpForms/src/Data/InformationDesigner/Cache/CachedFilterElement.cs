/*
 * Caches a filter element around one ColumnExpression that holds its condition. Each constructor
 * sets up that expression and subscribes to its column and expression changes, so any edit marks
 * the element dirty. Loading a stored element reinitialises the same expression object, so those
 * subscriptions stay in place. DisposeCore detaches and disposes the expression before the base
 * cleanup runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    /// <summary>
    /// Representation of a FilterElement in the cache.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class CachedFilterElement : CachedModelElement
    {
        /// <summary>
        /// Readonly but assigned through the out parameter of the private Initiate helper, which is
        /// only possible from a constructor.
        /// </summary>
        private readonly ColumnExpression filter;

        internal CachedFilterElement(InformationModelCache cache, FilterElement element) :
            base(cache, element, Resources.FilterElementDisplayName)
        {
            Initiate(out filter, new ColumnExpression(cache, element.Filter));
        }

        /// <summary>
        /// Starts with an empty expression; the Filter getter triggers loading of the element's
        /// content.
        /// </summary>
        internal CachedFilterElement(InformationModelCache cache, LibraryEntry item) :
            base(cache, item, Resources.FilterElementDisplayName)
        {
            Initiate(out filter, new ColumnExpression());
        }

        internal CachedFilterElement(InformationModelCache cache, string name, CachedFolderElement parent) :
            base(cache, name, parent, ElementType.Filter, Resources.FilterElementDisplayName)
        {
            Initiate(out filter, new ColumnExpression());
        }

        /// <summary>
        /// The extra base argument is true when initialColumns has at least one item. The sequence
        /// is enumerated again by the ColumnExpression constructor, so it must be safe to enumerate
        /// twice.
        /// </summary>
        internal CachedFilterElement(InformationModelCache cache, string name, IEnumerable<CachedDataSourceColumn> initialColumns, CachedFolderElement parent) :
            base(cache, name, parent, ElementType.Filter, Resources.FilterElementDisplayName, initialColumns.GetEnumerator().MoveNext())
        {
            Initiate(out filter, new ColumnExpression(initialColumns));
        }

        /// <summary>
        /// Private overload used only by the constructors. It is distinct from the override below
        /// that applies loaded content.
        /// </summary>
        private void Initiate(out ColumnExpression filter, ColumnExpression initialExpression)
        {
            filter = initialExpression;
            filter.Columns.ItemsChanged += filter_sourceColumns_ItemsChanged;
            filter.ExpressionChanged += filter_CalculationChanged;
        }

        /// <summary>
        /// Handlers are removed before disposal so a disposed expression does not raise changes
        /// into this element.
        /// </summary>
        protected override void DisposeCore()
        {
            filter.Columns.ItemsChanged -= filter_sourceColumns_ItemsChanged;
            filter.ExpressionChanged -= filter_CalculationChanged;
            ((IDisposable)filter).Dispose();
            base.DisposeCore();
        }

        private void filter_sourceColumns_ItemsChanged(object sender, EventArgs e)
        {
            SetDirty();
        }

        private void filter_CalculationChanged(object sender, EventArgs e)
        {
            SetDirty();
        }

        /// <summary>
        /// A null or empty expression counts as incomplete; reading it goes through Filter and may
        /// load the element first.
        /// </summary>
        public override bool IsIncomplete
        {
            get
            {
                return string.IsNullOrEmpty(Filter.Expression);
            }
        }

        /// <summary>
        /// Uses the Filter property, so the content is loaded before the element is built.
        /// </summary>
        protected override InformationModelElement BuildCore(Guid id, Guid parentId)
        {
            return new FilterElement(Filter.Build(), id, Name, Description, Properties, parentId);
        }

        /// <summary>
        /// The existing expression is reinitialised instead of being replaced, which keeps the
        /// readonly field and its event handlers valid.
        /// </summary>
        protected override void Initiate(InformationModelElement informationModelElement)
        {
            FilterElement fe = (FilterElement)informationModelElement;
            filter.Reinitiate(Cache, fe.Filter);
            base.Initiate(informationModelElement);
        }

        public override Bitmap Icon
        {
            get { return global::Elteno.Dxp.Forms.Properties.Resources.FilterElement; }
        }

        public ColumnExpression Filter
        {
            get
            {
                LoadIfNecessary();
                return filter;
            }
        }
    }
}
