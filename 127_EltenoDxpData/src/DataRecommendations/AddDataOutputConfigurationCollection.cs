/*
 * Wraps a fixed list of output configurations copied from the given sequence and exposes
 * enumeration, count and index access. It can produce a mutable copy, and it disposes every
 * configuration it holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.DataRecommendations;

/// <summary>
/// Class used to encapsulate a collection of <see cref="AddDataOutputConfiguration"/>.
/// </summary>
internal class AddDataOutputConfigurationCollection : IEnumerable<AddDataOutputConfiguration>, IDisposable {
    private readonly List<AddDataOutputConfiguration> outputConfigurations;

    public AddDataOutputConfigurationCollection(IEnumerable<AddDataOutputConfiguration> configurations) {
        outputConfigurations = new(configurations);
    }

    public IEnumerator<AddDataOutputConfiguration> GetEnumerator() => outputConfigurations.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public int Count => outputConfigurations.Count;

    public AddDataOutputConfiguration this[int index] => outputConfigurations[index];

    /// <summary>
    /// Each configuration makes its own mutable clone, added in the same order, so indexes match
    /// between the two collections.
    /// </summary>
    public MutableAddDataOutputConfigurationCollection CreateMutableClone() {
        var result = new MutableAddDataOutputConfigurationCollection();
        foreach (var outputConfiguration in outputConfigurations) {
            result.Add(outputConfiguration.CreateMutableClone());
        }
        return result;
    }

    /// <summary>
    /// Disposing the collection disposes every configuration in it.
    /// </summary>
    public void Dispose() {
        foreach (var outputConfiguration in outputConfigurations) {
            outputConfiguration.Dispose();
        }
    }
}
