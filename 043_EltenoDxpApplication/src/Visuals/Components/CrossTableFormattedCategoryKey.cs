namespace Elteno.Dxp.Application.Visuals.Components;

/// <summary>
/// An using and wrapping of CategoryKey to maintain formatted representation while retaining key structure..
/// </summary>
internal sealed class CrossTableFormattedCategoryKey
{
    /// <summary>
    /// Only the key takes part in equality and hashing; the formatted text does not.
    /// </summary>
    private readonly CategoryKey key;
    private readonly string formattedValue;

    /// <summary>
    /// Constructs a new cross table key.
    /// </summary>
    /// <param name="key">The internal processing key to be used, holds the internal data structure.</param>
    /// <param name="formattedValue">The formatted representation to be used for headers and tooltips.</param>
    public CrossTableFormattedCategoryKey(CategoryKey key, string formattedValue)
    {
        this.key = key;
        this.formattedValue = formattedValue;
    }

    /// <summary>
    /// The internal processing key.
    /// </summary>
    public CategoryKey Key => key;

    /// <summary>
    /// The value to present for the user.
    /// </summary>
    /// <returns>The string representation of the key.</returns>
    public override string ToString()
    {
        // Gives the display text, not the key, so lists and tooltips that call ToString show the
        // formatted value.
        return formattedValue;
    }


    /// <summary>
    /// Tests the CategoryKey for equality.
    /// </summary>
    /// <param name="obj">The object to be tested.</param>
    /// <returns>True if the objects are the same, false if it is another class.</returns>
    public override bool Equals(object obj)
    {
        // Compares against another wrapper, matching it on the wrapped key alone.
        if (obj is CrossTableFormattedCategoryKey other)
            return key.Equals(other.key);

        return false;
    }

    /// <summary>
    /// Determines the hash code for the CategoryKey.
    /// </summary>
    /// <returns>The hash code for the category.</returns>
    public override int GetHashCode()
    {
        // Taken from the key alone, so two wrappers with the same key and different text hash the
        // same.
        return key.GetHashCode();
    }
}
