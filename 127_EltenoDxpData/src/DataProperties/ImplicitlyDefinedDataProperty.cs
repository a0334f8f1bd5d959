using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    /// Represents a data property that is not present in the <see cref="DataPropertyRegistry"/> and
    /// is calculated without any connection to the Dxp framework or data property containers.
    /// </summary>
    internal class ImplicitlyDefinedDataProperty : IDataProperty
    {
        /// <summary>
        /// This set is per thread, so a computation running on another thread is never mistaken for
        /// a cycle. It starts null on each thread and is created on first use.
        /// </summary>
        [ThreadStatic]
        private static HashSet<string> propertiesBeingComputed;

        private readonly DataType dataType;
        private readonly DocumentNode definingNode;
        private readonly string description;
        private readonly bool isListValued;
        private readonly string name;
        private readonly Func<object> valueComputer;
        private readonly Type valueType;

        public ImplicitlyDefinedDataProperty(
            DocumentNode definingNode,
            string name,
            string description,
            Func<object> valueComputer,
            Type valueType,
            DataType dataType = null,
            bool isListValued = false)
        {
            Robustness.ValidateArgumentNotNull("definingNode", definingNode);
            Robustness.ValidateArgumentNotNull("name", name);
            Robustness.ValidateArgumentNotNull("description", description);
            Robustness.ValidateArgumentNotNull("valueComputer", valueComputer);
            Robustness.ValidateArgumentNotNull("valueType", valueType);

            this.definingNode = definingNode;
            this.name = name;
            this.description = description;
            this.valueComputer = valueComputer;
            this.valueType = valueType;
            // With no explicit data type, one is derived from the value type, so the type
            // arguments need not be given twice.
            this.dataType = dataType ?? DataType.FromImportType(this.valueType);
            this.isListValued = isListValued;
        }

        #region IDataProperty Members

        /// <summary>
        /// Gets the data type of this property.
        /// </summary>
        public DataType DataType { get { return this.dataType; } }

        /// <summary>
        /// Gets the <see cref="DocumentNode"/> that defined this property instance.
        /// </summary>
        public DocumentNode DefiningNode { get { return this.definingNode; } }

        /// <summary>
        /// Gets the description of this property.
        /// </summary>
        public string Description { get { return this.description; } }

        /// <summary>
        /// Gets a value indicating whether this property has a default value.
        /// </summary>
        public bool HasDefaultValue { get { return false; } }

        /// <summary>
        /// Gets a value indicating if the property can have an inherited or open type or not.
        /// </summary>
        public bool HasInheritedType { get { return false; } }

        /// <summary>
        /// Gets a value indicating whether this property is calculated from other data properties.
        /// </summary>
        public bool IsCalculated { get { return false; } }

        /// <summary>
        /// Gets a value indicating whether this property holds a list of values or not.
        /// </summary>
        public bool IsListValued { get { return this.isListValued; } }

        /// <summary>
        /// Gets a value indicating whether this property should be stored in the saved document.
        /// </summary>
        public bool IsPersistent { get { return false; } }

        /// <summary>
        /// Gets a value indicating if the value is propagated to other data properties when set or not.
        /// </summary>
        public bool IsPropagated { get { return false; } }

        /// <summary>
        /// Gets a value indicating whether this property was present in the first released version of Dxp or not.
        /// </summary>
        public bool IsStandard { get { return false; } }

        /// <summary>
        /// Gets a value indicating whether the property is user-editable or not.
        /// </summary>
        public bool IsUserEditable { get { return false; } }

        /// <summary>
        /// Gets a value indicating if the property is visible to end-users or not.
        /// </summary>
        public bool IsUserVisible { get { return true; } }

        /// <summary>
        /// Gets a value indicating whether or not the property can be deleted.
        /// </summary>
        public bool IsDeletable
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the full, unique name of this property.
        /// </summary>
        public string Name { get { return this.name; } }

        /// <summary>
        /// Gets the metadata value of this property. A property must have a non-null value
        /// unless the <see cref="IDataProperty.HasDefaultValue">HasDefaultValue</see> property is <c>true</c>.
        /// </summary>
        public object Value
        {
            get
            {
                if (propertiesBeingComputed == null)
                {
                    propertiesBeingComputed = new HashSet<string>();
                }

                if (propertiesBeingComputed.Contains(this.Name))
                {
                    return this.ValueType == typeof(string) ? "#cycle:  " + this.Name + "#" : this.DataType.DefaultValue;
                }

                // Cycles are tracked by name, so two properties that share a name also block each
                // other.
                propertiesBeingComputed.Add(this.Name);
                try
                {
                    return this.valueComputer();
                }
                finally
                {
                    // The name is removed in finally so that an exception thrown by the computer
                    // does not leave the property marked as in progress on this thread.
                    propertiesBeingComputed.Remove(this.Name);
                }
            }
        }

        /// <summary>
        /// Gets the preferred <see cref="Type"/> for values of this property or null if the property is the open type.
        /// </summary>
        /// <remarks>
        /// <para>
        /// All modifications to this property must have a value that is an instance of the property's preferred type,
        /// or a type derived from the property's preferred type.
        /// </para>
        /// <para>
        /// If the property is the open type, the value can be any <see cref="System.Type">type</see> that exists
        /// in the object hierarchy.
        /// </para>
        /// </remarks>
        public Type ValueType { get { return this.valueType; } }

        #endregion
    }
}
