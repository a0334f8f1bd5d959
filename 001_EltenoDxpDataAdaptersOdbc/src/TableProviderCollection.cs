/*
 * Combines several table providers into one and returns their tables concatenated in provider
 * order, keeping any duplicates. Each provider is queried through a DisplayGroupSelector. The
 * first error stops the walk and is returned with no tables, and cancellation is checked before
 * each provider. The + operator builds a new collection and leaves the left operand unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal class TableProviderCollection : ITableProvider
    {
        private readonly IReadOnlyCollection<ITableProvider> providers;

        public TableProviderCollection(ITableProvider provider)
        {
            providers = new[] { provider };
        }
        public TableProviderCollection(params ITableProvider[] providers) : this(new List<ITableProvider>(providers))
        {
        }

        public TableProviderCollection(ICollection<ITableProvider> providers)
        {
            // The given collection is kept as is only when it reports itself read-only and is also
            // an IReadOnlyCollection; anything else is copied, so later changes to the caller's
            // collection do not show here.
            this.providers = providers.IsReadOnly && providers is IReadOnlyCollection<ITableProvider> readOnlyProviders
                ? readOnlyProviders
                : new List<ITableProvider>(providers);
        }

        public static TableProviderCollection operator +(TableProviderCollection left, ITableProvider right)
        {
            var result = left.providers.ToList();
            result.Add(right);
            return new TableProviderCollection(result);
        }

        public Access.Adapters.DataAdapterMethodError GetTables(CancellationToken cancellationToken,
            out IReadOnlyList<Access.Adapters.TableIdentifier> tables)
        {
            List<Access.Adapters.TableIdentifier> result = new List<Access.Adapters.TableIdentifier>();

            foreach (var provider in providers)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var error = new DisplayGroupSelector(provider).GetTables(cancellationToken, out var currentTables);
                if (error != null)
                {
                    // Tables gathered from earlier providers are discarded when a later one fails.
                    tables = null;
                    return error;
                }

                result.AddRange(currentTables);
            }

            // With no providers the result is an empty list and no error.
            tables = result;
            return null;
        }
    }
}
