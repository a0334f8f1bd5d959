/*
 * Presents one preference to a property grid as an object whose rows are its visible single-user
 * properties. Type-level queries such as attributes, class name, converter, editor and events are
 * passed on to TypeDescriptor for the wrapped preference. GetProperties builds a fresh set of
 * PreferencePropertyDescriptor objects on each call and hands each of them the wrapper's read-only
 * flag. GetPropertyOwner points the grid back at the preference, so the wrapper holds no values of
 * its own.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Preferences;
using System.ComponentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Administration
{
    [DoNotUseOutsideAssembly]
    internal class PreferenceWrapper : ICustomTypeDescriptor
    {
        /// <summary>
        /// Fixed at construction and copied into every descriptor that GetProperties creates, where
        /// it is reported through IsReadOnly.
        /// </summary>
        bool readOnly = false;
        PreferenceBase preference;

        /// <summary>
        /// GetProperties reads this field on every call, so after the setter swaps the preference,
        /// the next listing shows the new preference's properties with the same read-only flag.
        /// </summary>
        public PreferenceBase Preference
        {
            get { return this.preference; }
            set { this.preference = value; }
        }

        public PreferenceWrapper(PreferenceBase preference, bool readOnly)
        {
            this.preference = preference;
            this.readOnly = readOnly;
        }

        /// <summary>
        /// The subcategory name is the text this object gives wherever it is turned into a string.
        /// </summary>
        public override string ToString()
        {
            return this.preference.SubCategory;
        }

		/// <summary>
		/// Passing false lets a custom type descriptor of the preference itself take part in these
		/// lookups.
		/// </summary>
		public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this.preference, false);
        }

		public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this.preference, false);
        }

		public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this.preference, false);
        }

		public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this.preference, false);
        }

		public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this.preference, false);
        }

		public PropertyDescriptor GetDefaultProperty()
        {
            // Returning null marks no row as the default one.
            return null;
        }

		public object GetEditor(System.Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this.preference, editorBaseType, false);
        }

		public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this.preference, attributes, false);
        }

		public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this.preference, false);
        }

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            List<PropertyDescriptor> properties = new List<PropertyDescriptor>();

            // A property is listed only when its usage is SingleUser and its Visible flag is set;
            // attribute filters passed in are ignored.
            foreach (PreferencePropertyBase property in this.Preference.AllProperties)
            {
                if (property.Usage != PreferenceUsage.SingleUser || !property.Visible)
                {
                    continue;
                }

                properties.Add(new PreferencePropertyDescriptor(this.preference, property, this.readOnly));
            }

            return new PropertyDescriptorCollection(properties.ToArray());
        }

		/// <summary>
		/// Passes an empty filter to the overload above, which ignores filters anyway, so both
		/// overloads return the same rows.
		/// </summary>
		public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(new Attribute[0]);
        }

		/// <summary>
		/// The owner is the wrapped preference, not this wrapper.
		/// </summary>
		public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this.preference;
        }
    }
}
