/*
 * Creates property query contexts for mods. Document properties get PropertyQueryContext through a
 * static method. Table and column properties go to ReadonlyPropertyQueryContext and share one
 * cache kept on the factory instance.
 */
#pragma warning disable
namespace Elteno.Dxp.Web.Mods
{
    using System.Collections.Concurrent;
    using Elteno.Dxp.Application;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal sealed class PropertyQueryContextFactory
    {
        /// <summary>
        /// Shared by every table and column context this factory creates; QueryResolver creates one
        /// factory in its constructor, so the cache lasts as long as the resolver.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> propertyCache = new ConcurrentDictionary<string, object>();

        public static ModQueryContext CreatePropertyQueryContext(Document document, string propertyName)
        {
            return PropertyQueryContext.Create(document.DataPropertyContainer, propertyName);
        }

        public ModQueryContext CreatePropertyQueryContext(DataTable table, string propertyName)
        {
            return ReadonlyPropertyQueryContext.Create(table.DataPropertyContainer, propertyName, propertyCache);
        }

        public ModQueryContext CreatePropertyQueryContext(DataColumn column, string propertyName)
        {
            return ReadonlyPropertyQueryContext.Create(column.DataPropertyContainer, propertyName, propertyCache);
        }
    }
}
