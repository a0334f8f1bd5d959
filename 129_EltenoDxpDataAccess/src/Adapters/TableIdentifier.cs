using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters;

/// <summary>
/// The table identifier defines a data adapter table's name and display name. It is used when adding a table
/// to a EltenoAnalysisData object.
/// </summary>
[DataAccessApi]
[System.ComponentModel.ImmutableObject(true)]
public sealed class TableIdentifier
{
    /// <summary>
    /// The name of the attribute which controls whether or not a table's user interface allows the user to create or edit
    /// a custom table (e.g. using SQL).
    /// <para/>
    /// Note that this is a low-level API; all existing client UIs will respect this attribute, but the client-side
    /// capability to create custom tables may still be present via other UIs (e.g. the Web UI). Hence you may not
    /// be able to block any type of custom table from being created.
    /// </summary>
    public const string SupportsCustomDefinitionAttributeName = "SupportsCustomDefinition";
    /// <summary>
    /// The name of the attribute which controls whether or not a table's user interface allows the user to create or
    /// edit custom relations for the table. The default value is true.
    /// </summary>
    public const string SupportsCustomRelationsAttributeName = "SupportsCustomRelations";

    /// <summary>
    /// JSON keys used by the bundle methods below; changing them changes the saved format.
    /// </summary>
    private const string AttributesJsonKey = "Attributes";
    private const string NameJsonKey = "Name";
    private const string DisplayNameJsonKey = "DisplayName";
    private const string DisplayGroupJsonKey = "DisplayGroup";

    private readonly string name;
    private readonly string displayName;
    private readonly string displayGroup;
    private readonly IReadOnlyDictionary<string, string> attributes;

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="displayName">The display name.</param>
    /// <param name="displayGroup">The display group.</param>
    public TableIdentifier(string name, string displayName, string displayGroup)
        : this(name, displayName, displayGroup, null)
    {
    }

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="displayName">The display name.</param>
    /// <param name="displayGroup">The display group.</param>
    /// <param name="attributes">Custom attributes.</param>
    /// <remarks>
    /// Custom attributes stored in this class do not affect behaviors in the Elteno Platform, except those defined
    /// by the following keys:
    /// <list type="bullet">
    /// <item> <see cref="SupportsCustomRelationsAttributeName"/> </item>
    /// <item> <see cref="SupportsCustomDefinitionAttributeName"/> </item>
    /// </list>
    /// </remarks>
    public TableIdentifier(string name, string displayName, string displayGroup, IReadOnlyDictionary<string, string>? attributes)
    {
        Robustness.ValidateArgumentNotNull(nameof(name), name);
        Robustness.ValidateArgumentNotNull(nameof(displayName), displayName);

        this.name = name;
        this.displayName = displayName;
        // The display group is not checked for null; QualifiedDisplayName treats null and empty
        // alike.
        this.displayGroup = displayGroup;
        // The attributes are copied, so later changes to the caller's dictionary do not reach this
        // instance.
        this.attributes = new ReadOnlyDictionary<string, string>(attributes.ToDictionaryEx());
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    public string Name => this.name;

    /// <summary>
    /// Gets the display name.
    /// </summary>
    public string DisplayName => this.displayName;

    /// <summary>
    /// Gets the display group.
    /// </summary>
    public string? DisplayGroup => this.displayGroup;

    internal string QualifiedDisplayName
    {
        get
        {
            // For example, group "Sales" and display name "Orders" give "Sales.Orders"; without a
            // group only "Orders" is returned.
            return !string.IsNullOrEmpty(this.displayGroup) ? Localization.FormatInvariant("{0}.{1}", this.displayGroup, this.displayName) : this.displayName;
        }
    }

    /// <summary>
    /// Return a value indicating whether or not a table's user interface allows the user to create or edit a custom
    /// table (e.g. using SQL).
    /// </summary>
    public bool SupportsCustomDefinition => this.GetBoolAttributeValue(SupportsCustomDefinitionAttributeName, false);

    /// <summary>
    /// Return a value indicating whether or not a table's user interface allows the user to create or edit custom
    /// relations for the table.
    /// </summary>
    public bool SupportsCustomRelations => this.GetBoolAttributeValue(SupportsCustomRelationsAttributeName, true);

    /// <summary>
    /// Gets a collection of custom attributes.
    /// </summary>
    /// <remarks>
    /// Custom attributes stored in this class do not affect behaviors in the Elteno Platform, except for those
    /// defined by the following keys:
    /// <list type="bullet">
    /// <item> <see cref="SupportsCustomRelationsAttributeName"/> </item>
    /// <item> <see cref="SupportsCustomDefinitionAttributeName"/> </item>
    /// </list>
    /// </remarks>
    public IReadOnlyDictionary<string, string> Attributes => this.attributes;

    /// <summary>
    /// Gets a property for a search expression: "Name" is matched against the display name.
    /// </summary>
    internal bool TryGetProperty(string propertyName, out object? value)
    {
        if (propertyName == nameof(this.Name))
        {
            value = this.DisplayName;
            return true;
        }

        value = null;
        return false;
    }

    /// <inheritdoc/>
    public override bool Equals(object? obj) => obj is TableIdentifier other && this.Name.EqualsOrdinal(other.Name);

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Must use the same ordinal name as Equals so that equal instances hash alike.
        return this.Name.GetHashCodeOrdinal();
    }

    /// <summary>
    /// Reads a table identifier written by <see cref="ToJsonBundle"/>; a bundle without attributes gives none.
    /// </summary>
    internal TableIdentifier(JsonBundle bundle)
        : this(bundle.GetString(NameJsonKey), bundle.GetString(DisplayNameJsonKey), bundle.GetString(DisplayGroupJsonKey, null), ReadAttributes(bundle.GetBundle(AttributesJsonKey)))
    {
    }

    private static IReadOnlyDictionary<string, string>? ReadAttributes(JsonBundle? attributes)
    {
        return attributes?.GetKeys().ToDictionary(key => key, key => attributes.GetString(key, null));
    }

    internal JsonBundle ToJsonBundle()
    {
        var jsonBundle = this.ToJsonBundleWithoutAttributes();
        // Attributes are added after the base fields, so the two bundle forms differ only in this
        // key.
        jsonBundle[AttributesJsonKey] = this.Attributes;
        return jsonBundle;
    }

    internal JsonBundle ToJsonBundleWithoutAttributes()
    {
        return new JsonBundle
        {
            [NameJsonKey] = this.Name,
            [DisplayNameJsonKey] = this.DisplayName,
            [DisplayGroupJsonKey] = this.DisplayGroup,
        };
    }

    private bool GetBoolAttributeValue(string attributeName, bool defaultValue)
    {
        if (!this.Attributes.TryGetValue(attributeName, out var attributeValueAsString))
        {
            return defaultValue;
        }

        // Only the text "true", in any casing, counts as true; any other value present, including
        // "1", gives false rather than the default.
        return string.Equals(attributeValueAsString, bool.TrueString, StringComparison.OrdinalIgnoreCase);
    }
}
