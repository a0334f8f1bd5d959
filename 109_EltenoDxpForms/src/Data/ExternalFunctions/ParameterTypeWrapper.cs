/*
 * Wraps a ParameterType for the dialog's type combo box. ToString supplies the localized label the
 * box displays, and Equals and GetHashCode depend only on the wrapped type, so two wrappers of the
 * same type are interchangeable when selecting or looking up entries.
 */
namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
    using System;
    using Elteno.Dxp.Data.DataFunctions;
    using Elteno.Dxp.Internal.Utilities;

    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal class ParameterTypeWrapper
    {
        private readonly ParameterType type;

        [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
        internal ParameterTypeWrapper(ParameterType type)
        {
            this.type = type;
        }

        [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
        internal ParameterType Type
        {
            [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
            get { return this.type; }
        }

        [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
        public override string ToString()
        {
            return GetLocalizedName(this.type);
        }

        [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
        public override int GetHashCode()
        {
            return this.type.GetHashCode();
        }

        [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
        public override bool Equals(object obj)
        {
            // Any object that is not a wrapper, including null, compares unequal.
            ParameterTypeWrapper other = obj as ParameterTypeWrapper;
            if (other == null)
            {
                return false;
            }
            return this.type.Equals(other.Type);
        }

        [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
        internal static string GetLocalizedName(ParameterType parameterType)
        {
            // Only Column, Table and Value have labels; any other value throws, which also makes
            // ToString throw for a wrapper holding it.
            switch (parameterType)
            {
                case ParameterType.Column:
                    return Elteno.Dxp.Forms.Properties.Resources.ParameterTypeValue_Column;
                case ParameterType.Table:
                    return Elteno.Dxp.Forms.Properties.Resources.ParameterTypeValue_Table;
                case ParameterType.Value:
                    return Elteno.Dxp.Forms.Properties.Resources.ParameterTypeValue_Value;
                default:
                    throw new EnumNotImplementedException<ParameterType>(parameterType);
            }
        }
    }
}
