/*
 * Keeps pinned function definitions keyed by library identifier, and every read and write locks
 * the dictionary itself. Adding keeps whichever definition has the later modified date, and
 * lookups go by identifier or by library path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataFunctions {
    internal class FunctionDefinitionsCache {
        /// <summary>
        /// Holds one entry per library identifier. The dictionary doubles as the lock object.
        /// </summary>
        readonly Dictionary<Guid,PinnedFunctionDefinition> cache=new Dictionary<Guid, PinnedFunctionDefinition>();

        internal void Add(IEnumerable<PinnedFunctionDefinition> definitions) {
            lock (cache) {
                foreach (var def in definitions) {
                    if (cache.TryGetValue(def.LibraryIdentifier, out var existing)) {
                        //Only overwrite new ones
                        if(existing.ModifiedDate>def.ModifiedDate) continue;
                    }
                    cache[def.LibraryIdentifier] = def;
                }
            }
        }

        internal void Add(PinnedFunctionDefinition definition) {
            Add(new[] {definition});
        }

        internal bool TryGet(Guid libraryId, out PinnedFunctionDefinition definition) {
            lock (cache) {
                return cache.TryGetValue(libraryId, out definition);
            }
        }

        internal bool TryGetFromPath(string libraryPath,out PinnedFunctionDefinition definition) {
            lock (cache) {
                // This is a linear scan with ordinal comparison, so if two definitions share a
                // path, the first in dictionary enumeration order wins.
                definition = cache.Values.FirstOrDefault(c => c.LibraryPath.EqualsOrdinal(libraryPath));
                return definition != null;
            }
        }
    }
}
