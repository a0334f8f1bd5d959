namespace Elteno.Dxp.Data;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

/// <summary>
/// Represents a data property.
/// </summary>
[Serializable]
[ApiVersion("2.0")]
[PersistenceVersion(11, 10)]
public sealed class DataProperty : DocumentNode, IDataProperty, INamable
{
    private readonly DataPropertyAttributes attributes;

    private readonly UndoableProperty<string> name;
    private readonly UndoableProperty<string> lowerCaseName;
    private readonly UndoableProperty<object> value;
    private readonly Type valueType;

    private readonly DataType dataType;
    private readonly UndoableProperty<string> description;

    internal DataProperty(string name, string description, DataPropertyAttributes attributes, Type valueType)
        : this(name, description, attributes, valueType, null, null)
    {
    }

    internal DataProperty(string name, string description, DataPropertyAttributes attributes, Type valueType, object defaultValue, DataType dataType)
    {
        this.dataType = dataType;
        // Standard properties must always come with a non-empty description. Custom ones may have
        // none.
        if ((attributes & DataPropertyAttributes.IsStandard) != 0)
        {
            Robustness.ValidateArgumentNotNullOrEmptyStringAfterContractBlock("description", description);
        }

        this.CreateProperty(PropertyNames.Name, out this.name, name);
        // The lower-case name is the case-insensitive lookup key. It must be kept equal to
        // name.ToLowerInvariant().
        this.CreateProperty(PropertyNames.LowerCaseName, out this.lowerCaseName, name.ToLowerInvariant());
        this.attributes = attributes;
        this.valueType = valueType;
        this.CreateProperty(PropertyNames.Description, out this.description, description);
        object val = defaultValue;
        // List-valued defaults are stored as given and are not converted. A single default that
        // cannot be converted to the value type makes construction fail. A converted copy replaces
        // the original only when conversion produced a different object.
        if (null != val && !IsListValued)
        {
            object coercedValue;
            if (!this.TryConvertValue(val, out coercedValue))
            {
                throw ExceptionHelper.Argument("Invalid default value for property.");
            }

            if (!ReferenceEquals(coercedValue, val))
            {
                defaultValue = coercedValue;
            }
        }

        this.CreateProperty(PropertyNames.Value, out this.value, defaultValue);
    }

    internal DataProperty(string name, string description, DataPropertyAttributes attributes, DataType dataType)
        : this(name, description, attributes, dataType, null)
    {
    }

    internal DataProperty(string name, string description, DataPropertyAttributes attributes, DataType dataType, object defaultValue)
        : this(name, description, attributes, dataType.RepresentationType, defaultValue, dataType)
    {
    }

    /// <summary>
    /// Reads back the keys written by GetObjectData. The key names must match exactly in both
    /// places.
    /// </summary>
    private DataProperty(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        this.attributes = (DataPropertyAttributes)info.GetValue("Attributes", typeof(DataPropertyAttributes));
        this.valueType = (Type)info.GetValue("ValueType", typeof(Type));
        this.dataType = (DataType)info.GetValue("DataType", typeof(DataType));

        this.DeserializeProperty(info, context, PropertyNames.Name, out this.name);
        this.DeserializeProperty(info, context, PropertyNames.LowerCaseName, out this.lowerCaseName);
        this.DeserializeProperty(info, context, PropertyNames.Value, out this.value);
        this.DeserializeProperty(info, context, PropertyNames.Description, out this.description);
    }

    /// <summary>
    /// A set of default attributes used by property prototypes.
    /// </summary>
    [ApiVersion("2.0")]
    public static DataPropertyAttributes DefaultAttributes
    {
        [ApiVersion("2.0")]
        get
        {
            return DataPropertyAttributes.IsPersistent | DataPropertyAttributes.IsVisible | DataPropertyAttributes.IsEditable;
        }
    }

    /// <summary>
    /// The name of the property
    /// </summary>
    [ApiVersion("2.0")]
    public string Name
    {
        [ApiVersion("2.0")]
        get
        {
            return this.name.Value;
        }

        [ApiVersion("2.0")]
        set
        {
            // Standard property names are fixed. Only custom names can be renamed, and they must
            // pass custom-name validation first.
            if ((Attributes & DataPropertyAttributes.IsStandard) != 0)
            {
                throw new InvalidOperationException("Cannot change the name of a standard property.");
            }

            NameString.ValidateCustomPropertyName(value);

            // Both names change in one transaction, so an undo restores them together and the
            // lookup key never disagrees with the name.
            this.InternalTransaction(
                () =>
                {
                    this.name.Value = value;
                    this.lowerCaseName.Value = value.ToLowerInvariant();
                }
            );
        }
    }

    /// <summary>
    /// A description of this property.
    /// </summary>
    public string Description
    {
        [ApiVersion("3.1.0")]
        get
        {
            return this.description.Value;
        }

        internal set
        {
            this.description.Value = value;
        }
    }

    /// <summary>
    /// Gets the attributes of the property.
    /// </summary>
    [ApiVersion("2.0")]
    public DataPropertyAttributes Attributes
    {
        [ApiVersion("2.0")]
        get
        {
            return this.attributes;
        }
    }

    /// <summary>
    /// Gets or sets the value of this property.
    /// </summary>
    /// <remarks>
    /// This may be <see langword="null"/> if no default value is defined. Otherwise the value must have match
    /// the <see cref="ValueType"/> of this property.
    /// Setting the value is only usable for document properties and not for rows or column properties.
    /// </remarks>
    [ApiVersion("2.0")]
    public object Value
    {
        [ApiVersion("2.0")]
        get
        {
            var value = this.value.Value;

            // the value may temporarily be null or of the wrong type
            // as a result of deserializing a single valued instance to a list valued.
            if ((this.attributes & DataPropertyAttributes.IsListValued) != 0 && !(value is IList))
            {
                return null;
            }

            return value;
        }

        [ApiVersion("2.0")]
        set
        {
            // Null is stored as null and clears the value. For a list-valued property, a single
            // element is stored wrapped in a one-element list.
            object coercedValue = null;
            if (value != null && !this.TryConvertValue(value, out coercedValue))
            {
                throw new ArgumentException("value argument has incompatible value type");
            }

            this.value.Value = coercedValue;
        }
    }

    /// <summary>
    /// Gets whether this is a list-valued property.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A list-valued property may contain more than one value.
    /// </para>
    /// <para>
    /// This property may be read-only depending on implementation.
    /// </para>
    /// </remarks>
    [ApiVersion("2.0")]
    public bool IsListValued
    {
        [ApiVersion("2.0")]
        get
        {
            return this.GetAttribute(DataPropertyAttributes.IsListValued);
        }
    }

    /// <summary>
    /// Gets whether this property is visible to the user.
    /// </summary>
    /// <remarks>
    /// <para>
    /// False if this is a system internal property. For system internal properties, signals from users should be blocked.
    /// </para>
    /// <para>
    /// This property may be read-only depending on implementation.
    /// </para>
    /// </remarks>
    [ApiVersion("2.0")]
    public bool IsUserVisible
    {
        [ApiVersion("2.0")]
        get
        {
            return this.GetAttribute(DataPropertyAttributes.IsVisible);
        }
    }

    /// <summary>
    /// Gets whether this property is user editable.
    /// </summary>
    /// <remarks>
    /// <para>
    /// False if the user can not change this property. Application functionality should block signals from users that would change the property.
    /// </para>
    /// <para>
    /// This property may be read-only depending on implementation.
    /// </para>
    /// </remarks>
    [ApiVersion("2.0")]
    public bool IsUserEditable
    {
        [ApiVersion("2.0")]
        get
        {
            return this.GetAttribute(DataPropertyAttributes.IsEditable);
        }
    }

    /// <summary>
    /// Gets whether this is a standard property.
    /// </summary>
    [ApiVersion("2.0")]
    public bool IsStandard
    {
        [ApiVersion("2.0")]
        get
        {
            return this.GetAttribute(DataPropertyAttributes.IsStandard);
        }
    }

    /// <summary>
    /// Gets whether this property has a default value.
    /// </summary>
    [ApiVersion("2.0")]

    public bool HasDefaultValue
    {
        [ApiVersion("2.0")]
        get
        {
            // This checks the raw stored value, not the filtered Value getter. A list-valued
            // property that holds a stray non-list value still counts as having a default.
            return this.value.Value != null;
        }
    }

    /// <summary>
    /// Gets whether this is a calculated property (a property whose value is determined dynamically by an expression).
    /// </summary>
    /// <Remarks>
    /// A readonly property that returns if the property is a calulated property or not.
    /// </Remarks>
    [ApiVersion("2.0")]
    public bool IsCalculated
    {
        [ApiVersion("2.0")]
        get
        {
            return this.GetAttribute(DataPropertyAttributes.IsCalculated);
        }
    }

    /// <summary>
    /// Gets whether the property value is shared (inherited) from the lower table.
    /// </summary>
    /// <remarks>
    /// <para>
    /// In a two-table data context (<see cref="DataTableType.DataMarkers"/>,
    /// <see cref="DataTableType.Marked"/>, <see cref="DataTableType.Map"/>), properties will
    /// be shared between the tables via inheritance.
    /// </para>
    /// </remarks>
    [ApiVersion("2.0")]
    public bool IsPropagated
    {
        [ApiVersion("2.0")]
        get
        {
            return this.GetAttribute(DataPropertyAttributes.IsPropagated);
        }
    }

    /// <summary>
    /// Gets whether the type of the property is shared (inherited) from the lower table.
    /// </summary>
    /// <remarks>
    /// If this property has an inherited type, it also is marked as propagated.
    /// </remarks>
    [ApiVersion("2.0")]
    public bool HasInheritedType
    {
        [ApiVersion("2.0")]
        get
        {
            return this.GetAttribute(DataPropertyAttributes.HasInheritedType);
        }
    }

    internal bool IsDeletable
    {
        // Only editable custom properties that are not calculated can be deleted.
        get { return this.IsUserEditable && (!this.IsStandard) && (!this.IsCalculated); }
    }

    [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Used in public subinterfaces")]
    bool IDataProperty.IsDeletable
    {
        get { return this.IsDeletable; }
    }

    [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Used in public subinterfaces")]
    DataType IDataProperty.DataType
    {
        get { return this.DataType; }
    }

    [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Used in public subinterfaces")]
    Type IDataProperty.ValueType
    {
        get { return this.ValueType; }
    }

    [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Used in public subinterfaces")]
    bool IDataProperty.IsPersistent
    {
        get { return this.IsPersistent; }
    }

    internal Type ValueType
    {
        get { return this.valueType; }
    }

    internal DataType DataType
    {
        get { return this.dataType; }
    }

    internal bool IsPersistent
    {
        get { return this.GetAttribute(DataPropertyAttributes.IsPersistent); }
    }

    /// <summary>
    /// Creates a new property prototype, given its name, data type, and attributes.
    /// </summary>
    /// <param name="propertyName">The name of the new property.</param>
    /// <param name="dataType">The data type of the new property.</param>
    /// <param name="attributes">The attributes of the new property.</param>
    /// <returns>A new data property.</returns>
    [ApiVersion("3.1.0")]
    public static DataProperty CreateCustomPrototype(string propertyName, DataType dataType, DataPropertyAttributes attributes)
    {
        Robustness.ValidateArgumentNotNull("dataType", dataType);
        // Uses the data type's own default value as the prototype default.
        return CreateCustomPrototype(propertyName, string.Empty, dataType.DefaultValue, dataType, attributes);
    }

    /// <summary>
    /// Creates a new property prototype, given its name, data type, and attributes.
    /// </summary>
    /// <param name="propertyName">The name of the new property.</param>
    /// <param name="defaultValue">Default value for the property.</param>
    /// <param name="dataType">The data type of the new property.</param>
    /// <param name="attributes">The attributes of the new property.</param>
    /// <returns>A new data property.</returns>
    [ApiVersion("2.0")]
    public static DataProperty CreateCustomPrototype(string propertyName, object defaultValue, DataType dataType, DataPropertyAttributes attributes)
    {
        return CreateCustomPrototype(propertyName, string.Empty, defaultValue, dataType, attributes);
    }

    /// <summary>
    /// Creates a new property prototype, given its name, data type, and attributes.
    /// </summary>
    /// <param name="propertyName">The name of the new property.</param>
    /// <param name="description">The description of the new property or null or empty string.</param>
    /// <param name="defaultValue">Default value for the property.</param>
    /// <param name="dataType">The data type of the new property.</param>
    /// <param name="attributes">The attributes of the new property.</param>
    /// <returns>A new data property.</returns>
    [ApiVersion("3.1.0")]
    public static DataProperty CreateCustomPrototype(string propertyName, string description, object defaultValue, DataType dataType, DataPropertyAttributes attributes)
    {
        Robustness.ValidateArgumentNotNull("dataType", dataType);

        NameString.ValidateCustomPropertyNameArgument("propertyName", propertyName);
        // The IsStandard flag is reserved, so custom prototypes may not set it. A null description
        // becomes an empty string.
        if ((attributes & DataPropertyAttributes.IsStandard) != 0)
        {
            throw new ArgumentException("A custom data property cannot be marked standard.");
        }

        return new DataProperty(propertyName, description ?? string.Empty, attributes, dataType, defaultValue);
    }

    [DoNotUseOutsideAssembly]
    internal bool TryConvertValue(object value, out object convertedValue)
    {
        // When no DataType was given, one is derived from the CLR value type so that formatters
        // are available for parsing.
        return TryConvertValue(value, out convertedValue, this.DataType ?? DataType.FromImportType(this.valueType), this.ValueType, this.IsListValued);
    }

    /// <summary>
    /// Repairs the state after loading or merging, using the owning keyed collection to detect name
    /// clashes.
    /// </summary>
    internal void EnsureConsistency(UndoableKeyedCollection<string, DataProperty> owner)
    {
        // Coerces a stored single value to the property's type. A value that no longer converts is
        // dropped to null rather than kept with the wrong type. List values are left as they are,
        // and the Value getter hides a non-list value.
        object value = this.value.Value;
        if (null != value && !IsListValued)
        {
            object coercedValue;
            if (!this.TryConvertValue(value, out coercedValue))
            {
                this.value.Value = null;
            }
            else if (!ReferenceEquals(coercedValue, value))
            {
                this.value.Value = coercedValue;
            }
        }

        // Brings the stored lower-case name back in line with the name, for example after the name
        // changed outside the Name setter. If another entry in the owning collection already uses
        // the new lower-case key, the name is set back to the old lower-case key instead, so the
        // owner's keys stay unique. The displayed case is lost in that case.
        string currentLowerCaseName = this.lowerCaseName.Value;
        string lowerCaseName = this.name.Value.ToLowerInvariant();
        if (currentLowerCaseName != lowerCaseName)
        {
            if (!owner.ContainsKey(lowerCaseName))
            {
                this.lowerCaseName.Value = lowerCaseName;
            }
            else
            {
                this.name.Value = currentLowerCaseName;
            }
        }
    }

    /// <summary>
    /// Implements standard .NET serializing pattern for DataProperty.
    /// </summary>
    /// <param name="info">The serialization data.</param>
    /// <param name="context">The streaming context.</param>
    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);

        // Every key added here must match one read in the deserializing constructor. Renaming a
        // key breaks loading of documents already saved.
        info.AddValue("ValueType", this.valueType, typeof(Type));
        info.AddValue("DataType", this.dataType, typeof(DataType));
        info.AddValue("Attributes", this.attributes, typeof(DataPropertyAttributes));
        this.SerializeProperty(info, context, this.name);
        this.SerializeProperty(info, context, this.lowerCaseName);
        this.SerializeProperty(info, context, this.value);
        this.SerializeProperty(info, context, this.description);
    }

    /// <summary>
    /// Shared conversion rule for one value. A null input always fails with a null result. A value
    /// already assignable to the expected type passes as is, or is wrapped in a one-element list
    /// when list valued. Otherwise, unless the data type is Undefined, it tries list conversion and
    /// then string parsing. Anything else fails.
    /// </summary>
    internal static bool TryConvertValue(object value, out object convertedValue, DataType dataType, Type expectedValueType, bool isListValued)
    {
        if (null == value)
        {
            convertedValue = null;
            return false;
        }

        Type valueType = value.GetType();
        if (expectedValueType.IsAssignableFrom(valueType))
        {
            // we're done; the value is of the correct type.
            if (isListValued)
            {
                List<object> valueList = new List<object>();
                valueList.Add(value);
                convertedValue = valueList;
                return true;
            }
            else
            {
                convertedValue = value;
                return true;
            }
        }

        // Undefined has no formatter to parse with, so a value that is not already the right type
        // is rejected here, before any string parsing is tried.
        if (ReferenceEquals(dataType, DataType.Undefined))
        {
            convertedValue = null;
            return false;
        }

        if (isListValued)
        {
            // A list already typed as IList of the expected element type is returned unchanged,
            // and its elements are not checked one by one.
            if (typeof(IList<>).MakeGenericType(expectedValueType).IsAssignableFrom(valueType))
            {
                // we're done; the value is already of a list type and generic list types are assumed to always
                // contain valid list elements.
                convertedValue = value;
                return true;
            }

            // Other lists of objects are converted element by element, using the single-valued
            // rule for each one. One element that fails makes the whole value fail, so a partly
            // converted list is never returned.
            if (value is IList<object> list)
            {
                var valueList = new List<object>();

                foreach (object element in list)
                {
                    object coercedElement;
                    if (!TryConvertValue(element, out coercedElement, dataType, expectedValueType, false))
                    {
                        convertedValue = null;
                        return false;
                    }

                    valueList.Add(coercedElement);
                }

                convertedValue = valueList;
                return true;
            }
        }

        if (value is string stringValue)
        {
            // Try parsing invariant form first
            if (dataType.InvariantFormatter.TryParse(stringValue, out convertedValue))
            {
                convertedValue = isListValued ? new List<object> { convertedValue } : convertedValue;
                return true;
            }

            if (dataType.Formatter.TryParse(stringValue, out convertedValue))
            {
                convertedValue = isListValued ? new List<object> { convertedValue } : convertedValue;
                return true;
            }

            return false;
        }

        convertedValue = null;
        return false;
    }

    private bool GetAttribute(DataPropertyAttributes attribute)
    {
        return (this.attributes & attribute) != 0;
    }

    /// <summary>
    /// Defines property names for the properties defined in the DataProperty class.
    /// </summary>
    [ApiVersion("2.0")]
    public new abstract class PropertyNames : DocumentNode.PropertyNames
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyNames"/> class.
        /// </summary>
        protected PropertyNames()
        {
        }

        /// <summary>
        /// Gets the property name for the <see cref="DataProperty.Value"/> property.
        /// </summary>
        [ApiVersion("2.0")]
        public new static readonly PropertyName Value = CreatePropertyName("Value");

        /// <summary>
        /// Gets the property name for the <see cref="DataProperty.Name"/> property.
        /// </summary>
        [ApiVersion("2.0")]
        public new static readonly PropertyName Name = CreatePropertyName("Name");

        /// <summary>
        /// Gets the property name for the lower case name of the property.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static readonly PropertyName LowerCaseName = CreatePropertyName("LowerCaseName");

        internal static readonly PropertyName Description = CreatePropertyName("Description");
    }
}
