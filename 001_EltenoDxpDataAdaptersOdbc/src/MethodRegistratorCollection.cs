/*
 * Registrar that hands the registrar to each contained registrator in turn, in the collection's
 * enumeration order. The + operator copies the left collection into a new list, appends the right
 * item and returns a new instance, so the left operand is left unchanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal class MethodRegistratorCollection : IMethodRegistrator
    {
        private readonly IReadOnlyCollection<IMethodRegistrator> collection;

        public MethodRegistratorCollection()
        {
            collection = new Collection<IMethodRegistrator>();
        }

        public MethodRegistratorCollection(IReadOnlyCollection<IMethodRegistrator> collection)
        {
            // Stores the given collection reference as it is, without copying it.
            this.collection = collection;
        }

        public static MethodRegistratorCollection operator +(MethodRegistratorCollection left, IMethodRegistrator right)
        {
            var newCollection = left.collection.ToList();
            newCollection.Add(right);
            return new MethodRegistratorCollection(newCollection);
        }

        public void RegisterMethods(DataAdapterMethodRegistrar registrar)
        {
            foreach (var element in collection)
            {
                element.RegisterMethods(registrar);
            }
        }
    }
}
