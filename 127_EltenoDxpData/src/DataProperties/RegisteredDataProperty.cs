/*
 * Immutable description of a registered data property: its name, description, class, default
 * value, data type, value type and a set of attribute flags. Most boolean members each test one
 * flag in the attributes. HasDefaultValue depends only on whether the default value is non-null,
 * and IsDeletable combines three flags. Create copies a DataProperty's metadata into a new
 * instance. CreateProperty goes the other way and builds a custom prototype DataProperty from the
 * stored fields.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    /// Registration of data properties bundled with Elteno 1.1
    /// </summary>
    [DoNotUseOutsideAssembly]
    [Immutable]
    internal sealed class RegisteredDataProperty : IDataProperty
    {
        private readonly string name;

        private readonly string description;

        private readonly DataPropertyClass propertyClass;

        private readonly object defaultValue;

        private readonly DataType dataType;

        private readonly Type valueType;

        private readonly DataPropertyAttributes attributes;

        /// <summary>
        /// The value type is taken from the data type's RepresentationType, so dataType must not be
        /// null here.
        /// </summary>
        public RegisteredDataProperty(string name,
            string description,
            DataPropertyClass propertyClass,
            object defaultValue,
            DataType dataType,
            DataPropertyAttributes attributes)
            : this(name,
                   description,
                   propertyClass,
                   defaultValue,
                   dataType,
                   dataType.RepresentationType,
                   attributes)
        {
        }

        /// <summary>
        /// Takes an explicit value type, which lets Create keep the DataProperty's own ValueType
        /// instead of deriving it.
        /// </summary>
        private RegisteredDataProperty(string name,
            string description,
            DataPropertyClass propertyClass,
            object defaultValue,
            DataType dataType,
            Type valueType,
            DataPropertyAttributes attributes)
        {
            this.name = name;
            this.description = description;
            this.propertyClass = propertyClass;
            this.defaultValue = defaultValue;
            this.dataType = dataType;
            this.valueType = valueType;
            this.attributes = attributes;
        }

        public string Name
        {
            get { return this.name; }
        }

        public string Description
        {
            get { return this.description; }
        }

        public DataPropertyClass PropertyClass
        {
            get { return this.propertyClass; }
        }

        public DataType DataType
        {
            get { return this.dataType; }
        }

        public bool IsListValued
        {
            get { return GetAttribute(DataPropertyAttributes.IsListValued); }
        }

        public bool IsPersistent
        {
            get { return GetAttribute(DataPropertyAttributes.IsPersistent); }
        }

        public bool HasInheritedType
        {
            get { return GetAttribute(DataPropertyAttributes.HasInheritedType); }
        }

        /// <summary>
        /// A null default counts as having no default value. In that case Value also returns null.
        /// </summary>
        public bool HasDefaultValue
        {
            get { return (this.defaultValue != null); }
        }

        public bool IsCalculated
        {
            get { return GetAttribute(DataPropertyAttributes.IsCalculated); }
        }

        public bool IsPropagated
        {
            get { return GetAttribute(DataPropertyAttributes.IsPropagated); }
        }

        public bool IsStandard
        {
            get { return GetAttribute(DataPropertyAttributes.IsStandard); }
        }

        public bool IsUserEditable
        {
            get { return GetAttribute(DataPropertyAttributes.IsEditable); }
        }

        public bool IsUserVisible
        {
            get { return GetAttribute(DataPropertyAttributes.IsVisible); }
        }

        public bool IsDeletable
        {
            // For example, an editable, non-standard, non-calculated property is deletable. The
            // same property marked standard is not.
            get { return IsUserEditable && !IsStandard && !IsCalculated; }
        }

        public Type ValueType
        {
            get { return this.valueType; }
        }

        public object Value
        {
            // The registered default value is also the value this metadata reports.
            get { return this.defaultValue; }
        }

        /// <summary>
        /// The property class comes from the caller, while every other field is copied from the
        /// DataProperty.
        /// </summary>
        public static RegisteredDataProperty Create(DataPropertyClass dataPropertyClass, DataProperty dataProperty)
        {
            return new RegisteredDataProperty(dataProperty.Name,
                dataProperty.Description,
                dataPropertyClass,
                dataProperty.Value,
                dataProperty.DataType,
                dataProperty.ValueType,
                dataProperty.Attributes);
        }

        public DataProperty CreateProperty()
        {
            // Only the name, description, default, data type and attributes are passed on. The
            // property class and stored value type are not.
            return DataProperty.CreateCustomPrototype(this.name, this.description, this.defaultValue, this.dataType, this.attributes);
        }

        private bool GetAttribute(DataPropertyAttributes attribute)
        {
            // The result is true when any bit of the given mask is set. For a single flag, that
            // means the flag itself is set.
            return ((this.attributes & attribute) != 0);
        }
    }
}
