using System;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    /// Describes a property for data objects
    /// 
    /// Properties are write-once or read-only. The value can be calculated based on data in the object.
    /// </summary>
    internal interface IDataProperty
    {
        /// <summary>
        /// The type of the property or InvalidDataType if HasInheritedType is true
        /// </summary>
        DataType DataType { get; }
        /// <summary>
        /// Text for display only; it has no part in how the property is resolved.
        /// </summary>
        string Description { get; }
        /// <summary>
        /// The type of this property is not explicitly defined by this property, but is taken from the data object
        /// 
        /// Properties with inherited type do not have default values, because both DataType and DefaultValue 
        /// is inherited at the same time.
        /// </summary>
        bool HasInheritedType { get; }
        /// <summary>
        /// Properties without default value behaves differently - calling GetProperty on those will throw the exception
        /// DataPropertyNotPresentException.
        /// </summary>
        bool HasDefaultValue { get; }
        /// <summary>
        /// A calculated property depend on data and the value changes as a result of changed data.
        /// A calculated property should not have a default value or be able to set a value.
        /// </summary>
        bool IsCalculated { get; }
        /// <summary>
        /// If true the GetProperty returns an IList&lt;T&gt; of properties instead of the scalar value. The type of the property is 
        /// IList&lt;T&gt; where DataType describes T and ValueType is T. The values can be individually addressed using standard list
        /// access methods and there is no intrinsic limit to the number of values.
        /// </summary>
        bool IsListValued { get; }
        /// <summary>
        /// A property that is propagated to "new data" but otherwise behaves the same as any other non-persistent property.
        /// </summary>
        bool IsPropagated { get; }
        /// <summary>
        /// If a property is persistent it is stored when saving the analysis file (or other serialized objects that the
        /// DataPropertyContainer is a part of).
        /// 
        /// By default this is set to YES if the property supports set call (that is IsCalculated is NO). Set this to
        /// NO if there is need to explicitly place a property in the non-persistent container. Irrelevant if IsCalculated
        /// is YES.
        /// </summary>
        bool IsPersistent { get; }
        /// <summary>
        /// A standard property is pre-defined by Elteno and cannot be redefined.
        /// The complete list of standard properties for a type of container can be accessed through GetStandardProperties 
        /// on the DataPropertyRegistry.
        /// </summary>
        bool IsStandard { get; }
        /// <summary>
        /// A property is hidden if it is not user editable and not the value returned from the users point of view.
        /// The value returned to the user is derived from the IsUserEditable property.
        /// </summary>
        bool IsUserEditable { get; }
        /// <summary>
        /// IsUserVisible may be an option in certain contexts. The Implicitly defined properties can become visible
        /// through the GUI.
        /// </summary>
        bool IsUserVisible { get; }
        /// <summary>
        /// Whether or not the property can be deleted, either through a GUI or programmatically. Standard properties cannot be deleted.
        /// </summary>
        bool IsDeletable { get; }
        /// <summary>
        /// Name of the property
        /// 
        /// The name of the property may contain a period. A property name is hierarchical in nature, if it contains a
        /// period the search for properties to return the name will operate progressively. This is used mainly in the
        /// context of OverriddenDataProperties since operations on items in a DataColumnContainer needs to override both
        /// prefixed properties and normal properties (prefixed by a specific string in the DataColumnContainer context).
        /// </summary>
        string Name { get; }
        /// <summary>
        /// The default value of the property
        /// 
        /// If IsList is true the returned type is IList&lt;ValueType&gt;, otherwise it is ValueType.
        /// </summary>
        object Value { get; }
        /// <summary>
        /// ValueType is a System.Type because the type is not necessarily one of the DataType defined type - 
        /// for example the Files property may refer to a DataTransformation type
        /// </summary>
        System.Type ValueType { get; }
    }
}
