using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// Stand-in of enums are used to preserve origin type information.
    /// <para>
    /// Special care must be taken to ensure that instances of this type will always exist in one single instance per unique value. Reference comparison will be done to determine equality.
    /// </para>
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class UnknownEnum
    {
        /// <summary>
        /// Holds the enum member as stored text together with its stored type, because the enum
        /// type itself cannot be resolved.
        /// </summary>
        private readonly string value;
        private readonly SerializedTypeInfo typeInfo;

        #region Constructor
        internal UnknownEnum(string value, SerializedTypeInfo typeInfo)
        {
            this.value = value;
            this.typeInfo = typeInfo;
        }
        #endregion

        #region Properties
        internal string Value { get { return this.value; } }

        internal SerializedTypeInfo TypeInfo { get { return this.typeInfo; } }
        #endregion
    }
}
