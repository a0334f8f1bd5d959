using System;
using System.ComponentModel;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.UserDirectory;
using Elteno.Dxp.Internal;
using JetBrains.Annotations;


namespace Elteno.Dxp.Forms.Application.Administration
{
    [DoNotUseOutsideAssembly]
    internal class PreferencePropertyDescriptor : PropertyDescriptor
    {
        private bool readOnly;
        private PreferencePropertyBase propertyBase;
        private PreferenceBase preferenceBase;

        ///<summary>
        /// Creates a new instance of <see cref="PreferencePropertyDescriptor"/>.
        ///</summary>
        ///<param name="preferenceBase">The preference base property.</param>
        ///<param name="propertyBase">The base property.</param>
        ///<param name="readOnly">Set to true to enable read-only mode.</param>
        public PreferencePropertyDescriptor([NotNull]PreferenceBase preferenceBase,[NotNull] PreferencePropertyBase propertyBase, bool readOnly)
            : base(propertyBase.Name, null)
        {
            this.preferenceBase = preferenceBase;
            this.propertyBase = propertyBase;
            this.readOnly = readOnly;
        }

        ///<summary>
        /// Returns true.
        ///</summary>
        ///<param name="component">The object to check.</param>
        public override bool CanResetValue(object component)
        {
            // Always true, so the grid always offers Reset; ResetValue decides what reset means.
            return true;
        }

        ///<summary>
        ///The type of the underlaying preference.
        ///</summary>
        public override System.Type ComponentType
        {
            get { return preferenceBase.GetType(); }
        }

        ///<summary>
        ///The property group value.
        ///</summary>
        ///<param name="component">The object.</param>
        public override object GetValue(object component)
        {
            // The component argument is ignored; the value always comes from the property captured
            // at construction.
            return this.propertyBase.GroupValue;
        }

        ///<summary>
        ///True if the declarer set the descriptor to read-only mode.
        ///</summary>
        public override bool IsReadOnly
        {
            get { return readOnly; }
        }

        ///<summary>
        ///The property type.
        ///</summary>
        public override System.Type PropertyType
        {
            get
            {
                Type type;
                // Primitive and enum types are shown as Nullable so the grid can show a group
                // value that is not set; for example int becomes int?.
                if (this.propertyBase.ValueType.IsPrimitive || this.propertyBase.ValueType.IsEnum)
                {
                    type = typeof(Nullable<>).MakeGenericType(this.propertyBase.ValueType);
                }
                else
                {
                    type = this.propertyBase.ValueType;
                }

                return type;
            }
        }

        ///<summary>
        /// Resets the value of the underlying preferece to its default value.
        ///</summary>
        public override void ResetValue(object component)
        {
            this.propertyBase.Reset();
        }

        /// <summary>
        /// Sets the property group value.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            // Empty arrays, cultures with an empty name, empty strings and any value whose IsEmpty
            // property is true are all stored as null, meaning no group value.
            if (value != null)
            {
                if (value.GetType().IsArray)
                {
                    if (((Array)value).Length == 0)
                    {
                        this.propertyBase.SetGroupValue(null);
                        return;
                    }
                }
                else if (value.GetType() == typeof(System.Globalization.CultureInfo))
                {
                    if (string.IsNullOrEmpty((value as System.Globalization.CultureInfo).Name))
                    {
                        this.propertyBase.SetGroupValue(null);
                        return;
                    }
                }
                else if (value.GetType() == typeof(string))
                {
                    if (string.IsNullOrEmpty((string)value))
                    {
                        this.propertyBase.SetGroupValue(null);
                        return;
                    }
                }

                // IsEmpty is found by name; a type whose IsEmpty is not a bool would throw on the
                // cast below.
                System.Reflection.PropertyInfo isEmptyPropertyInfo = value.GetType().GetProperty("IsEmpty");
                if (isEmptyPropertyInfo != null && (bool)(isEmptyPropertyInfo.GetValue(value, new object[] { })))
                {
                    this.propertyBase.SetGroupValue(null);
                    return;
                }
            }


            this.propertyBase.SetGroupValue(value);
        }

        ///<summary>
        /// Returns false.
        ///</summary>
        ///<param name="component">The object.</param>
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }


        ///<summary>
        ///Retrieves an editor for this property.
        ///</summary>
        public override object GetEditor(Type editorBaseType)
        {
            object editor = null;

            // An editor registered for the property type takes precedence; otherwise the default
            // editor lookup applies.
            ViewRegistry registry = AnalysisServices.GetService<ViewRegistry>();
            if (registry != null)
            {
                Type viewType = registry.LookupViewType(editorBaseType, this.PropertyType);

                if (viewType != null)
                {
                    editor = Activator.CreateInstance(viewType);
                }
            }

            if (editor != null)
            {
                return editor;
            }


            return base.GetEditor(editorBaseType);
        }
    }
}
