/*
 * Answers info queries by asking a fixed list of providers in order and returning the first
 * defined answer, so earlier providers take priority.
 */
namespace Elteno.Dxp.Data.Access.Odbc
{
    using System.Collections.Generic;
    using System.Linq;
    using Elteno.Dxp.Data.Access.Odbc.Info;

    internal class PriorityInfoProvider : IInfoProvider
    {
        private readonly IReadOnlyList<IInfoProvider> providers;

        public PriorityInfoProvider(params IInfoProvider[] providers)
        {
            // Null entries are dropped here and the sequence is copied, so later changes to the
            // caller's array do not affect lookups.
            this.providers = providers.Where(p => p != null).ToArray();
        }

        public PriorityInfoProvider(IEnumerable<IInfoProvider> providers)
        {
            this.providers = providers.Where(p => p != null).ToArray();
        }

        public Optional<bool> GetInfoBool(InfoType infotype)
        {
            // Example: with providers A and B, if A returns undefined and B returns 5, then 5 is
            // returned and no later provider is asked. With no providers, Undefined is returned.
            var result = Optional<bool>.Undefined;

            foreach (var provider in this.providers)
            {
                result = provider.GetInfoBool(infotype);

                if (result.IsDefined)
                {
                    return result;
                }
            }

            // Reached only when every provider is undefined, and returns the last provider's
            // undefined result.
            return result;
        }

        public Optional<int> GetInfoInt(InfoType infotype)
        {
            var result = Optional<int>.Undefined;

            foreach (var provider in this.providers)
            {
                result = provider.GetInfoInt(infotype);

                if (result.IsDefined)
                {
                    return result;
                }
            }

            return result;
        }

        public Optional<string> GetInfoString(InfoType infotype)
        {
            var result = Optional<string>.Undefined;

            foreach (var provider in this.providers)
            {
                result = provider.GetInfoString(infotype);

                if (result.IsDefined)
                {
                    return result;
                }
            }

            return result;
        }
    }
}
