using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application.AnalyticItems.Filters
{
    /// <summary>
    /// Class representing a bookmarkable check box filter.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class CheckBoxFilterAnalyticItem : FilterSettingAnalyticItem<ICheckBoxFilter>
    {
        /// <summary>
        /// A missing IncludeEmpty attribute reads as true, matching the writer, which omits it when
        /// true.
        /// </summary>
        private readonly bool includeEmpty;
        private readonly object[] uncheckedValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckBoxFilterAnalyticItem"/> class.
        /// </summary>
        /// <param name="filter">The check box filter to capture.</param>
        public CheckBoxFilterAnalyticItem(ICheckBoxFilter filter)
            : base(filter.DataColumnReference)
        {
            this.includeEmpty = filter.IncludeEmpty;
            // The values are copied into a new array, so later changes to the filter's collection
            // do not alter this snapshot.
            this.uncheckedValues = new List<object>(filter.UncheckedValues).ToArray();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckBoxFilterAnalyticItem"/> class from an XmlElement.
        /// </summary>
        /// <param name="xmlElement">The xml element to initialize from.</param>
        /// <param name="dataTable">The table context for this analytic item.</param>
        public CheckBoxFilterAnalyticItem(XmlElement xmlElement, DataTableContextItem dataTable)
            : base(xmlElement, dataTable)
        {
            this.includeEmpty = xmlElement.ReadAttribute("IncludeEmpty", true);
            this.uncheckedValues = new List<object>(xmlElement.ReadArrayElement("UncheckedValues", GetValueParser())).ToArray();
        }

        /// <summary>
        /// Gets the filter type identifier.
        /// </summary>
        protected override TypeIdentifier TypeId
        {
            get { return FilterTypeIdentifiers.CheckBoxFilter; }
        }

        /// <summary>
        /// Matches only another CheckBoxFilterAnalyticItem with the same IncludeEmpty flag and the
        /// same unchecked values in any order.
        /// </summary>
        internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
        {
            if (otherAnalyticItem == null)
            {
                return false;
            }

            if (this == otherAnalyticItem)
            {
                return true;
            }

            return otherAnalyticItem is CheckBoxFilterAnalyticItem && this.EqualsExcludingUiName((CheckBoxFilterAnalyticItem)otherAnalyticItem);
        }

        /// <summary>
        /// Applies the filter setting.
        /// </summary>
        /// <param name="filter">The filter to apply to.</param>
        protected override void ApplyToCore(ICheckBoxFilter filter)
        {
            filter.IncludeEmpty = this.includeEmpty;
            // The stored array itself is handed to the filter.
            filter.UncheckedValues = uncheckedValues;
        }

        /// <summary>
        /// Writes the data to an XmlWriter. To make sure your data is readable later using the corresponding
        /// constructor, please update the version number. Since this version number belongs to the bookmark
        /// file format, it's important that you remember to update the file format version number as well.
        /// </summary>
        /// <param name="writer">The writer to use.</param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement("CheckBoxFilter");
            {
                writer.WriteAttributeIfNotDefault("IncludeEmpty", this.includeEmpty, true);
                this.WriteContextElement(writer);
                writer.WriteArrayElement("UncheckedValues", this.uncheckedValues, GetValueFormatter());
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Implements the EqualsExcludingUiName method
        /// </summary>
        private bool EqualsExcludingUiName(CheckBoxFilterAnalyticItem other)
        {
            if (!this.includeEmpty.Equals(other.includeEmpty))
            {
                return false;
            }

            if (this.uncheckedValues.Length != other.uncheckedValues.Length)
            {
                return false;
            }

            // Equal lengths plus every value found on the other side counts as a match. Duplicates
            // are not counted, so [a, a] equals [a, b] in this direction only.
            foreach (object thisUncheckedValue in this.uncheckedValues)
            {
                if (!other.uncheckedValues.Any<object>(otherUncheckedValue => otherUncheckedValue.Equals(thisUncheckedValue)))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
