/*
 * Lists a container's data properties for mods, for a data column, a data table or the document.
 * Each factory pairs the container with a trigger on a Properties property. Read keeps only
 * properties whose type the mod API accepts and formats each one with
 * PropertyQueryContext.ToBundle.
 */
#pragma warning disable
namespace Elteno.Dxp.Web.Mods
{
    using System.Linq;
    using Elteno.Dxp.Application;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Json;

    internal class PropertiesQueryContext : ModQueryContext
    {
        readonly DataPropertyContainer container;
        readonly Trigger contextTrigger;

        /// <summary>
        /// Private, so instances come only from the Create overloads, which pair each container
        /// with its matching trigger.
        /// </summary>
        private PropertiesQueryContext(DataPropertyContainer container, Trigger contextTrigger)
        {
            this.container = container;
            this.contextTrigger = contextTrigger;
        }

        public static PropertiesQueryContext Create(DataColumn dataColumn)
        {
            // The column overload watches the column's own Properties property rather than its
            // container.
            var contextTrigger = Trigger.CreatePropertyTrigger(dataColumn, DataColumn.PropertyNames.Properties);
            return new PropertiesQueryContext(dataColumn.DataPropertyContainer, contextTrigger);
        }

        public static PropertiesQueryContext Create(DataTable dataTable)
        {
            var contextTrigger = Trigger.CreatePropertyTrigger(dataTable, DataTable.PropertyNames.Properties);
            return new PropertiesQueryContext(dataTable.DataPropertyContainer, contextTrigger);
        }

        public static PropertiesQueryContext Create(Document document)
        {
            // Unlike the column and table overloads, the document overload watches the container
            // itself rather than its owner.
            var contextTrigger = Trigger.CreatePropertyTrigger(document.DataPropertyContainer, DataPropertyContainer.PropertyNames.Properties);
            return new PropertiesQueryContext(document.DataPropertyContainer, contextTrigger);
        }

        public override Trigger GetTrigger()
        {
            return contextTrigger;
        }

        public override JsonBundle Read()
        {
            // Properties whose data type the mod API doesn't accept are skipped silently rather
            // than failing the read.
            return new JsonBundle().Add("items", container.Where(prop => prop.IsValidDataPropertyDataTypeForModApi()).Select(p => PropertyQueryContext.ToBundle(p, container)).ToArray());
        }
    }
}
