/*
 * Immutable record of a driver's name, version and attribute map, whose constructor throws
 * ArgumentNullException when any of the three is null.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal sealed class DriverDetails
    {
        public DriverDetails(string name, string version, IReadOnlyDictionary<string, string> attributes)
        {
            Name = name ?? throw new ArgumentNullException("name");
            Attributes = attributes ?? throw new ArgumentNullException("attributes");
            Version = version ?? throw new ArgumentNullException("version");
        }

        public string Name { get; }

        public string Version { get; }

        public IReadOnlyDictionary<string, string> Attributes { get; }
    }
}
