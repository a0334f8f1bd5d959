/*
 * Saves and restores the values of a set of data properties as a flat array of per-property items.
 * CreateFromPage walks every node under the page's visuals to collect the properties in use. It
 * takes them from valid property references on name mappers, or directly from property controls.
 * It then passes that set to the constructor, which keeps only properties whose metadata has a
 * data type. The XML constructor turns each child element into a property item, and Apply and the
 * visitor go through the items in array order.
 */
#region Using Directives

using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Xml;

#endregion

namespace Elteno.Dxp.Application.AnalyticItems
{
    /// <summary>
    /// Represents the state of data properties.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class DataPropertiesAnalyticItem : AnalyticItem
    {
        /// <summary>
        /// Per-property items in the order they were collected or read.
        /// </summary>
        private readonly DataPropertyAnalyticItem[] properties;

        /// <summary>
        /// Constructs data properties analytic item from the specified data properties.
        /// </summary>
        public DataPropertiesAnalyticItem(IEnumerable<ManagedDataProperty> properties)
        {
            var states = new List<DataPropertyAnalyticItem>();

            foreach (ManagedDataProperty property in properties)
            {
                // Properties whose metadata has no data type are dropped here, so they are neither
                // written nor applied.
                if (property.Metadata.DataType != null)
                {
                    states.Add(new DataPropertyAnalyticItem(property));
                }
            }

            this.properties = states.ToArray();
        }

        /// <summary>
        /// Creates a new state object from XML data.
        /// </summary>
        /// <param name="xmlElement">The XML to parse.</param>
        /// <param name="context">The serialization context.</param>
        public DataPropertiesAnalyticItem(XmlElement xmlElement, AnalyticItemSerializationContext context)
        {
            var states = new List<DataPropertyAnalyticItem>();
            // Every child element is read as a property whatever its name; text, comments and
            // other non-element nodes are skipped.
            foreach (object obj in xmlElement.ChildNodes)
            {
                var propertyElement = obj as XmlElement;
                if (propertyElement != null)
                {
                    states.Add(new DataPropertyAnalyticItem(propertyElement, context));
                }
            }

            this.properties = states.ToArray();
        }

        /// <summary>
        /// Constructs a DataPropertiesAnalyticItem from a page
        /// </summary>
        public static DataPropertiesAnalyticItem CreateFromPage(Page page)
        {
            // A set, so a property used by several visuals is stored only once.
            Set<ManagedDataProperty> usedProperties = new Set<ManagedDataProperty>();

            page.Visuals.ForEachNodeInSubTree(node =>
                {
                    var nameMapper = node as NameMapper;
                    if (nameMapper != null)
                    {
                        foreach (PropertyReference reference in nameMapper.GetAllPropertyReferences())
                        {
                            // Invalid references are skipped, so a mapper that refers to a
                            // property that cannot be resolved adds nothing.
                            if (reference.IsValid)
                            {
                                usedProperties.Add(reference.ManagedDataProperty);
                            }
                        }
                        // A name mapper is handled only through its references and is never also
                        // checked as a property control.
                        return;
                    }

                    var control = (node as PropertyControl);
                    // Controls with no data property bound are skipped.
                    if (control != null && control.DataProperty != null)
                    {
                        usedProperties.Add(control.DataProperty);
                    }
                });

            return new DataPropertiesAnalyticItem(usedProperties);
        }

        /// <summary>
        /// Accepts the visitor.
        /// </summary>
        /// <param name="visitor">The visitor which will visit this analytic item.</param>
        public override void Accept(AnalyticItemVisitor visitor)
        {
            visitor.Visit(this);
            foreach (DataPropertyAnalyticItem property in this.properties)
            {
                property.Accept(visitor);
            }
        }

        public void Apply(Document document, BookmarkApplyContext context)
        {
            foreach (DataPropertyAnalyticItem state in this.properties)
            {
                state.Apply(document, context);
            }
        }

        /// <summary>
        /// Containment is one-way: every property in other must equal some property here, ignoring
        /// UI names, while extra properties here are allowed. An other with no properties is
        /// therefore always contained.
        /// </summary>
        internal bool Contains(DataPropertiesAnalyticItem otherDataPropertiesAnalyticItem)
        {
            foreach (DataPropertyAnalyticItem otherProperty in otherDataPropertiesAnalyticItem.properties)
            {
                if (!this.properties.Any(thisProperty => thisProperty.EqualsExcludingUiName(otherProperty)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes this analytic item to XML.
        /// </summary>
        /// <param name="writer">Store.</param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteElement("DataProperties", this.properties);
        }
    }
}
